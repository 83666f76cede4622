using System.Security.Cryptography;
using GallaRio.App;
using GallaRio.App.Services;
using GallaRio.App.ViewModels;
using GallaRio.Core.Settings;
using GallaRio.Core.Storage;
using GallaRio.Licensing;
using GallaRio.Photoshop;
using GallaRio.Stubs;
using GallaRio.Tests.Licensing;
using Microsoft.Extensions.DependencyInjection;

namespace GallaRio.Tests.App;

public sealed class CompositionTests : IDisposable
{
    private readonly string _root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
    private readonly ECDsa _key = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    private readonly RefusingActivationServer _server = new();

    /// <summary>No Photoshop registered on this machine.</summary>
    private sealed class NoPhotoshop : IPhotoshopRegistry
    {
        public IReadOnlyList<PhotoshopCandidate> RegisteredApplications() => [];
    }

    public void Dispose()
    {
        _server.Dispose();
        _key.Dispose();
        if (Directory.Exists(_root))
            Directory.Delete(_root, recursive: true);
    }

    [Fact]
    public void The_test_graph_builds_the_main_window_with_processing_blocked_until_activation()
    {
        var paths = new StoragePaths(_root);
        // Preview panes hold WPF bitmaps, which cannot load here.
        new SettingsStore(paths).Save(AppSettings.Default with
        {
            Preview = AppSettings.Default.Preview with { VisiblePanes = [] },
        });
        var licence = new ActivationLicenceService(
            new LicenceFileStore(paths, _key, () => "this-machine", new MemoryMarker()),
            new HttpActivationClient(new HttpClient { BaseAddress = _server.BaseAddress }),
            () => "this-machine");

        using var provider = Composition.BuildForTests(paths, licence,
            new PhotoshopLocator(new NoPhotoshop(), new FileSystemProbe()));
        var main = provider.GetRequiredService<MainViewModel>();

        Assert.True(main.Licence.ShowsProblem);
        Assert.False(provider.GetRequiredService<IJobProcessor>().CanProcess);
        Assert.False(main.ProcessCommand.CanExecute(null));
    }
}
