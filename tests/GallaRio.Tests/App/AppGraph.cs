using System.Security.Cryptography;
using GallaRio.App;
using GallaRio.App.Services;
using GallaRio.App.ViewModels;
using GallaRio.Core.Devices;
using GallaRio.Core.Settings;
using GallaRio.Core.Storage;
using GallaRio.Licensing;
using GallaRio.Photoshop;
using GallaRio.Stubs;
using GallaRio.Tests.Licensing;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;

namespace GallaRio.Tests.App;

/// <summary>
/// The app's test graph (<see cref="Composition.BuildForTests"/>) over a temporary data folder: the real activation
/// licence service with no licence file (so it reports None) against the refusing licence-server stand-in, a
/// Photoshop locator over an in-test registry, and the stand-in Photoshop engine unless a test passes its own.
/// </summary>
internal sealed class AppGraph : IDisposable
{
    public const string Ps2024 = @"C:\Adobe\Photoshop 2024\Photoshop.exe";
    public const string Cs6 = @"C:\Adobe\Photoshop CS6\Photoshop.exe";
    public const string Portable = @"D:\Portable\Photoshop.exe";

    private readonly RefusingActivationServer _server = new();
    // Only its public half is used, to verify a licence file that never exists; nothing is signed with it.
    private readonly ECDsa _vendorKey = ECDsa.Create(ECCurve.NamedCurves.nistP256);
    // The history searches the program starts without awaiting them (at start, on a retention change), and any a test
    // starts: Dispose waits for every one, since a search still running would open history.db in a folder being deleted.
    private readonly List<Task> _searches = [];

    public AppGraph(IPhotoshopEngineFactory? engines = null, IQueueSourceDialog? sources = null,
        IPhotoshopBrowseDialog? browse = null, IUpdateSource? updates = null, IPdfOpenDialog? pdf = null,
        IDeviceEditorWindowLauncher? editor = null, IDeviceFileDialog? deviceFiles = null,
        IImportCollisionPrompt? collisions = null, IWarningPrompt? warnings = null)
    {
        Paths = new StoragePaths(Root);
        Paths.EnsureCreated();
        // Preview panes need WPF bitmaps, which cannot run here.
        var settings = AppSettings.Default;
        new SettingsStore(Paths).Save(settings with { Preview = settings.Preview with { VisiblePanes = [] } });

        var licence = new ActivationLicenceService(
            new LicenceFileStore(Paths, _vendorKey, () => "test-machine", new MemoryMarker()),
            new HttpActivationClient(new HttpClient { BaseAddress = _server.BaseAddress }),
            () => "test-machine");
        Services = Composition.BuildForTests(Paths, licence,
            new PhotoshopLocator(Registry, new Files()),
            pdfOpenDialog: pdf,
            warningPrompt: warnings,
            deviceEditorWindowLauncher: editor,
            deviceFileDialog: deviceFiles,
            importCollisionPrompt: collisions,
            photoshopBrowseDialog: browse,
            photoshopEngineFactory: engines ?? new StandInPhotoshopEngineFactory(),
            queueSourceDialog: sources,
            updateSource: updates);

        var history = Get<HistoryViewModel>();
        foreach (var command in new IAsyncRelayCommand[] { history.SearchCommand, history.LoadMoreCommand })
            command.PropertyChanged += (_, e) =>
            {
                if (e.PropertyName == nameof(IAsyncRelayCommand.ExecutionTask) && command.ExecutionTask is { } search)
                    lock (_searches)
                        _searches.Add(search);
            };
    }

    public string Root { get; } = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public StoragePaths Paths { get; }

    public ServiceProvider Services { get; }

    public PhotoshopRegistry Registry { get; } = new(
        new PhotoshopCandidate("Photoshop.Application.180", "Photoshop 2024", Ps2024),
        new PhotoshopCandidate("Photoshop.Application.60", "Photoshop CS6", Cs6));

    public T Get<T>() where T : notnull => Services.GetRequiredService<T>();

    public AppSettings Settings => new SettingsStore(Paths).Load();

    /// <summary>A device with one produced spot whose output folder is <paramref name="folder"/>, created when asked.</summary>
    public DeviceProfile Device(string folder, bool createFolder = true)
    {
        if (createFolder)
            Directory.CreateDirectory(folder);
        return DeviceProfile.CreateNew("Epson F2100") with
        {
            Output = new DeviceOutput(folder, OutputFormat.Tiff, DeviceProfile.DefaultFileNameTemplate),
            Spots = [new SpotDefinition(Guid.NewGuid(), "White", true, true, SpotModification.None, 0, 60, 40, 15)],
        };
    }

    public void Dispose()
    {
        Task[] searches;
        lock (_searches)
            searches = [.. _searches];
        // A search that failed has already reported it through its command; here it only has to have ended.
        Task.WhenAll(searches).ContinueWith(_ => { }).Wait();
        Services.Dispose();
        _server.Dispose();
        _vendorKey.Dispose();
        if (Directory.Exists(Root))
            Directory.Delete(Root, recursive: true);
    }

    public sealed class PhotoshopRegistry(params PhotoshopCandidate[] registered) : IPhotoshopRegistry
    {
        public List<PhotoshopCandidate> Registered { get; } = [.. registered];

        public IReadOnlyList<PhotoshopCandidate> RegisteredApplications() => Registered;
    }

    /// <summary>Every executable exists except the ones under "Gone".</summary>
    private sealed class Files : IFileSystemProbe
    {
        public bool FileExists(string path) => !path.Contains(@"\Gone\", StringComparison.OrdinalIgnoreCase);
    }
}
