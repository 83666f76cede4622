/*
 * Activation is tried with a key too short to send and with a full-format key the server does not
 * recognise. Either way the machine stays unlicensed, the typed key is kept as entered, a problem
 * is shown, Release stays disabled, and no licence file is written.
 */
using GallaRio.App.ViewModels;
using GallaRio.Licensing;

namespace GallaRio.Tests.App;

public sealed class LicenceTests : IDisposable
{
    private readonly AppGraph _graph = new();

    public void Dispose() => _graph.Dispose();

    [Theory]
    [InlineData("ABCDE-12345", "nothing was sent")]
    [InlineData(" abcde-12345-fghij-67890-klmno ", "not recognised")]
    public async Task Activation_without_a_licence_from_the_server_leaves_the_machine_unlicensed(string key, string message)
    {
        var licence = _graph.Get<LicenceViewModel>();
        Assert.False(licence.ReleaseCommand.CanExecute(null));
        licence.KeyInput = key;

        await licence.ActivateCommand.ExecuteAsync(null);

        Assert.Contains(message, licence.Message);
        Assert.Equal(LicenceState.None, licence.Status.State);
        Assert.Equal(key, licence.KeyInput);
        Assert.True(licence.ShowsProblem);
        Assert.Contains("blocked until GallaRio is activated", licence.ProblemText);
        Assert.False(licence.ReleaseCommand.CanExecute(null));
        Assert.False(File.Exists(_graph.Paths.LicenceFile));
    }
}
