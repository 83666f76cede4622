using GallaRio.App.Services;
using GallaRio.App.ViewModels;

namespace GallaRio.Tests.App;

public sealed class CompositionTests
{
    [Fact]
    public void The_test_graph_builds_the_main_window_with_processing_blocked_until_activation()
    {
        // A fresh graph has no activated licence, so the problem shows and both processing gates
        // stay shut.
        using var graph = new AppGraph();
        var main = graph.Get<MainViewModel>();

        Assert.True(main.Licence.ShowsProblem);
        Assert.False(graph.Get<IJobProcessor>().CanProcess);
        Assert.False(main.ProcessCommand.CanExecute(null));
    }
}
