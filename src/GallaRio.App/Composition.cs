using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using GallaRio.App.Services;
using GallaRio.App.Shells;
using GallaRio.App.ViewModels;
using GallaRio.Core.Devices;
using GallaRio.Core.History;
using GallaRio.Core.Settings;
using GallaRio.Core.Storage;
using GallaRio.Licensing;
using GallaRio.Photoshop;
using Serilog;

namespace GallaRio.App;

/// <summary>
/// Composition root: the one place services are wired together. No singletons constructed anywhere
/// else, no <c>new ViewModel</c> in a constructor body, no parameterless constructor that quietly
/// builds its own graph.
/// </summary>
public static class Composition
{
    /// <summary>
    /// The vendor licence public key (SubjectPublicKeyInfo, Base64) that licence files are verified
    /// against. It is compared with the known placeholder key at startup; see
    /// <see cref="WarnIfShippingPlaceholderLicensing"/>.
    /// </summary>
    private const string PlaceholderVendorPublicKeyBase64 =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAE/zCwKLEO+bXTxigkO08WWTOPLiqpQUZ7j8YgdD9tu4eke5Y+EANTIGjDatxE+W02/FnJRTw1ut23Eecj0d4WCQ==";

    /// <summary>The activation server's base URL. Compared with the known placeholder URL at
    /// startup alongside <see cref="PlaceholderVendorPublicKeyBase64"/>.</summary>
    private const string PlaceholderActivationServerBaseUrl = "https://activate.gallario.example/";

    /// <summary>The update feed URL the Velopack update source checks. Compared with the known
    /// placeholder feed URL at startup; see <see cref="WarnIfShippingPlaceholderUpdateFeedUrl"/>.</summary>
    private const string PlaceholderUpdateFeedUrl = "https://updates.gallario.example/";

    /// <summary>
    /// The per-user (HKCU) registry key under which <c>RegistryActivationMarker</c> records that
    /// this machine has reached activation before. Changing this constant would orphan every marker
    /// already written on a machine that has run this build before.
    /// </summary>
    private const string ActivationMarkerRegistryKey = @"Software\GallaRio";

    /// <summary>Builds the production container: the desktop presentation services and the real
    /// activation licence stack, or the fake licence service when asked for.</summary>
    public static ServiceProvider Build(StoragePaths paths, bool useFakeLicence)
    {
        // Shared services first, then desktop ones; Replace below depends on ILicenceService
        // already being registered by RegisterDesktop, otherwise it would just add it.
        var services = RegisterShared(paths);
        RegisterDesktop(services);

        // The fake licence replaces the activation licence service only when asked for; otherwise
        // the build warns if placeholder licensing is still wired in.
        if (useFakeLicence)
            services.Replace(ServiceDescriptor.Singleton<ILicenceService>(
                new FakeLicenceService(LicenceState.Valid)));
        else
            WarnIfShippingPlaceholderLicensing();

        // Runs in both licence modes, since the update source is registered by RegisterDesktop
        // regardless of the fake licence.
        WarnIfShippingPlaceholderUpdateFeedUrl();

        // ValidateOnBuild makes a missing or unresolvable registration fail here at startup rather
        // than at the first GetRequiredService, so registration order within this method does not
        // matter, but every dependency must be present before this call.
        return services.BuildServiceProvider(ValidatedProvider);
    }

    /// <summary>
    /// The WPF-backed presentation services — real dialogs, folder browsers, warning and
    /// import-collision prompts, the device editor and settings window launchers, shell launching,
    /// the Photoshop engine factory — plus the activation licence service and the Velopack update
    /// source. Kept apart so the test composition (<see cref="BuildForTests"/>,
    /// <c>RegisterForTests</c>) registers non-interactive equivalents instead and never touches
    /// this at all.
    /// </summary>
    internal static void RegisterDesktop(IServiceCollection services)
    {
        services.AddSingleton<IPdfOpenDialog, PdfOpenDialog>();
        // The interactive presentation services: queue source, folder browse, device file and
        // Photoshop browse dialogs, the modal warning and collision prompts, the device editor and
        // settings window launchers, and the shell open.
        services.AddSingleton<IQueueSourceDialog, QueueSourceDialog>();
        services.AddSingleton<IFolderBrowseDialog, FolderBrowseDialog>();
        services.AddSingleton<IDeviceFileDialog, DeviceFileDialog>();
        services.AddSingleton<IPhotoshopBrowseDialog, PhotoshopBrowseDialog>();
        services.AddSingleton<IWarningPrompt, WarningPrompt>();
        services.AddSingleton<IImportCollisionPrompt, ImportCollisionPrompt>();
        services.AddSingleton<IDeviceEditorWindowLauncher, DeviceEditorWindowLauncher>();
        services.AddSingleton<ISettingsWindowLauncher, SettingsWindowLauncher>();
        services.AddSingleton<IShellLauncher, ShellLauncher>();
        // Builds the engine the SwitchablePhotoshopEngine runs for a given selection.
        // Swapped non-interactively by BuildForTests.
        services.AddSingleton<IPhotoshopEngineFactory, PhotoshopComEngineFactory>();
        // The real activation licence service, built once from the vendor key and
        // activation server above.
        services.AddSingleton<ILicenceService>(provider => BuildActivationLicenceService(
            provider.GetRequiredService<StoragePaths>()));
        // Update source: the Velopack-backed source pointed at the feed URL above. Tests
        // never construct VelopackUpdateSource; a non-interactive stand-in takes its place
        // (RegisterForTests).
        services.AddSingleton<IUpdateSource>(_ => new VelopackUpdateSource(PlaceholderUpdateFeedUrl));
    }

    /// <summary>Builds the test container: the given licence service and a non-interactive
    /// presentation graph — real Photoshop is never required. The optional dialog/browse/
    /// warning/collision/engine-factory/queue-source/update-source arguments only override that
    /// graph's non-interactive defaults for a test that needs a specific scripted answer.</summary>
    public static ServiceProvider BuildForTests(StoragePaths paths,
        ILicenceService licence, PhotoshopLocator? locator = null,
        IPdfOpenDialog? pdfOpenDialog = null,
        IFolderBrowseDialog? folderBrowseDialog = null,
        IWarningPrompt? warningPrompt = null,
        IDeviceEditorWindowLauncher? deviceEditorWindowLauncher = null,
        ISettingsWindowLauncher? settingsWindowLauncher = null,
        IDeviceFileDialog? deviceFileDialog = null,
        IImportCollisionPrompt? importCollisionPrompt = null,
        IPhotoshopBrowseDialog? photoshopBrowseDialog = null,
        IShellLauncher? shellLauncher = null,
        IPhotoshopEngineFactory? photoshopEngineFactory = null,
        IQueueSourceDialog? queueSourceDialog = null,
        IUpdateSource? updateSource = null)
        => RegisterForTests(paths, licence, locator, pdfOpenDialog, folderBrowseDialog,
            warningPrompt, deviceEditorWindowLauncher, settingsWindowLauncher,
            deviceFileDialog, importCollisionPrompt, photoshopBrowseDialog, shellLauncher,
            photoshopEngineFactory, queueSourceDialog, updateSource)
            .BuildServiceProvider(ValidatedProvider);

    internal static ServiceCollection RegisterForTests(StoragePaths paths,
        ILicenceService licence, PhotoshopLocator? locator = null,
        IPdfOpenDialog? pdfOpenDialog = null,
        IFolderBrowseDialog? folderBrowseDialog = null,
        IWarningPrompt? warningPrompt = null,
        IDeviceEditorWindowLauncher? deviceEditorWindowLauncher = null,
        ISettingsWindowLauncher? settingsWindowLauncher = null,
        IDeviceFileDialog? deviceFileDialog = null,
        IImportCollisionPrompt? importCollisionPrompt = null,
        IPhotoshopBrowseDialog? photoshopBrowseDialog = null,
        IShellLauncher? shellLauncher = null,
        IPhotoshopEngineFactory? photoshopEngineFactory = null,
        IQueueSourceDialog? queueSourceDialog = null,
        IUpdateSource? updateSource = null)
    {
        // Unlike Build, this never calls RegisterDesktop, so the licence service, update source
        // and every presentation service must be registered below or ValidateOnBuild rejects the
        // graph.
        var services = RegisterShared(paths, locator);
        // The caller's instance is registered as is, and the container will dispose it with the
        // provider if it is disposable.
        services.AddSingleton(licence);
        // Each null argument falls back to a non-interactive default; a supplied instance replaces
        // it, so only one registration exists per service type.
        services.AddSingleton(pdfOpenDialog ?? new NonInteractive.PdfOpenDialog());
        services.AddSingleton(folderBrowseDialog ?? new NonInteractive.FolderBrowseDialog());
        services.AddSingleton(deviceFileDialog ?? new NonInteractive.DeviceFileDialog());
        services.AddSingleton(photoshopBrowseDialog ?? new NonInteractive.PhotoshopBrowseDialog());
        services.AddSingleton(warningPrompt ?? new NonInteractive.WarningPrompt());
        services.AddSingleton(importCollisionPrompt ?? new NonInteractive.ImportCollisionPrompt());
        services.AddSingleton(
            deviceEditorWindowLauncher ?? new NonInteractive.DeviceEditorWindowLauncher());
        services.AddSingleton(
            settingsWindowLauncher ?? new NonInteractive.SettingsWindowLauncher());
        services.AddSingleton(shellLauncher ?? new NonInteractive.ShellLauncher());
        services.AddSingleton(
            photoshopEngineFactory ?? new NonInteractive.PhotoshopEngineFactory());
        services.AddSingleton(queueSourceDialog ?? new NonInteractive.QueueSourceDialog());
        services.AddSingleton(
            updateSource ?? new NonInteractive.UpdateSource());
        return services;
    }

    /// <summary>
    /// Builds the activation licence service: a <see cref="LicenceFileStore"/> over the vendor
    /// public key, the machine fingerprint and a <see cref="RegistryActivationMarker"/>, and an
    /// <see cref="HttpActivationClient"/> against <see cref="PlaceholderActivationServerBaseUrl"/>.
    /// </summary>
    private static ActivationLicenceService BuildActivationLicenceService(StoragePaths paths)
    {
        // ECDsa.Create picks the platform implementation; ImportSubjectPublicKeyInfo throws on a
        // malformed key, which surfaces on the first resolution of ILicenceService.
        var vendorPublicKey = ECDsa.Create();
        vendorPublicKey.ImportSubjectPublicKeyInfo(
            Convert.FromBase64String(PlaceholderVendorPublicKeyBase64), out _);

        // The same fingerprint delegate is passed to the store and to the service, so both compare
        // against one machine identity.
        var store = new LicenceFileStore(paths, vendorPublicKey,
            MachineFingerprint.Compute,
            new RegistryActivationMarker(ActivationMarkerRegistryKey));
        // BaseAddress needs the trailing slash so relative request paths are appended to it rather
        // than replacing its last segment.
        var activationClient = new HttpActivationClient(
            new HttpClient { BaseAddress = new Uri(PlaceholderActivationServerBaseUrl) });

        return new ActivationLicenceService(store, activationClient, MachineFingerprint.Compute);
    }

    /// <summary>
    /// Logs a clearly-worded warning — not a refusal — when the vendor key or the activation
    /// server URL still equals its known placeholder, so such a build visibly says on its own that
    /// it is not fit for release.
    /// </summary>
    private static void WarnIfShippingPlaceholderLicensing()
    {
        // Compared by ordinal string equality; a build that only differs in whitespace or Base64
        // padding would not match and so would not warn.
        if (PlaceholderVendorPublicKeyBase64 == KnownPlaceholderVendorPublicKeyBase64)
            Log.Warning(
                "GallaRio is running with the PLACEHOLDER vendor licence public key "
                + "(Composition.PlaceholderVendorPublicKeyBase64). No real licence can ever verify against it, so every "
                + "paying customer would be blocked from Process. THIS BUILD IS NOT FIT FOR RELEASE.");
        // Only a warning is logged; startup continues either way, so a release check has to look
        // for this log line.
        if (PlaceholderActivationServerBaseUrl == KnownPlaceholderActivationServerBaseUrl)
            Log.Warning(
                "GallaRio is running with the PLACEHOLDER activation server URL {Url} "
                + "(Composition.PlaceholderActivationServerBaseUrl). THIS BUILD IS NOT FIT FOR RELEASE.",
                PlaceholderActivationServerBaseUrl);
    }

    /// <summary>
    /// Logs the same kind of "not fit for release" warning as
    /// <see cref="WarnIfShippingPlaceholderLicensing"/> when the update feed URL
    /// (<see cref="PlaceholderUpdateFeedUrl"/>) still equals its known placeholder.
    /// </summary>
    private static void WarnIfShippingPlaceholderUpdateFeedUrl()
    {
        // Checked on every Build, including with the fake licence, because the update source is
        // always the Velopack one in production.
        if (PlaceholderUpdateFeedUrl == KnownPlaceholderUpdateFeedUrl)
            Log.Warning(
                "GallaRio is running with the PLACEHOLDER update feed URL {Url} "
                + "(Composition.PlaceholderUpdateFeedUrl). No real update manifest lives there, so the update "
                + "check will never find anything to offer. THIS BUILD IS NOT FIT FOR RELEASE.",
                PlaceholderUpdateFeedUrl);
    }

    /// <summary>
    /// Everything both graphs share — paths, settings, devices, the shell catalog, job history,
    /// Photoshop location, selection and engine, the job processor, the update settings store and
    /// every ViewModel — but no licence service, no interactive presentation service and no
    /// update source: those are registered per graph.
    /// </summary>
    private static ServiceCollection RegisterShared(StoragePaths paths,
        PhotoshopLocator? locatorOverride = null)
    {
        // Directories are created before any store is constructed, since the stores below read and
        // write under these paths.
        paths.EnsureCreated();

        var services = new ServiceCollection();

        services.AddSingleton(paths);
        services.AddSingleton<SettingsStore>();
        services.AddSingleton<DeviceRepository>();
        // The WPF-free shell catalog.
        services.AddSingleton<ShellCatalog>();
        // A factory rather than a type registration so EnsureCreated runs exactly once, when the
        // store is first resolved.
        services.AddSingleton<JobHistoryStore>(provider =>
        {
            var store = new JobHistoryStore(paths);
            // A non-null result is a problem description that is logged, not thrown, so history
            // trouble never stops the app from starting.
            var historyProblem = store.EnsureCreated();
            if (historyProblem is not null)
                Log.Warning("{Problem}", historyProblem);
            return store;
        });
        // A test can pass its own locator; otherwise the real one probes the Windows registry and
        // the file system.
        services.AddSingleton(locatorOverride ?? new PhotoshopLocator(
            new WindowsPhotoshopRegistry(), new FileSystemProbe()));
        // PhotoshopSelection is resolved once, from the settings as loaded when first requested; a
        // later settings change does not re-resolve this singleton, and changes go through the
        // engine instead.
        services.AddSingleton(provider =>
        {
            // Photoshop may be null in loaded settings; the null-conditional passes null for both
            // manual overrides so Resolve falls back to what the locator finds.
            var settings = provider.GetRequiredService<SettingsStore>().Load();
            return PhotoshopSelection.Resolve(
                provider.GetRequiredService<PhotoshopLocator>(),
                settings.Photoshop?.ManualProgId,
                settings.Photoshop?.ManualExecutablePath);
        });
        // The one engine instance the whole process shares — fronts whichever
        // Photoshop PhotoshopSelection resolved at startup, built through the registered
        // IPhotoshopEngineFactory. Registered under both its own concrete type and
        // IPhotoshopEngine (one instance, two service types) so every constructor that takes
        // IPhotoshopEngine gets the same engine.
        services.AddSingleton(provider => new SwitchablePhotoshopEngine(
            provider.GetRequiredService<PhotoshopSelection>(),
            provider.GetRequiredService<IPhotoshopEngineFactory>().Create));
        // A second registration that forwards to the concrete singleton rather than a second
        // AddSingleton<IPhotoshopEngine, SwitchablePhotoshopEngine>; that form would build a
        // separate instance, and a switch made through the settings view model would not reach
        // consumers holding IPhotoshopEngine.
        services.AddSingleton<IPhotoshopEngine>(
            provider => provider.GetRequiredService<SwitchablePhotoshopEngine>());
        services.AddSingleton<IJobProcessor, JobProcessor>();
        // FindAllCandidates runs once when this view model is first resolved; the candidate list
        // it receives does not refresh by itself.
        services.AddSingleton(provider => new PhotoshopSettingsViewModel(
            provider.GetRequiredService<PhotoshopSelection>(),
            provider.GetRequiredService<PhotoshopLocator>().FindAllCandidates(),
            provider.GetRequiredService<SettingsStore>(),
            provider.GetRequiredService<PhotoshopLocator>(),
            provider.GetRequiredService<IPhotoshopBrowseDialog>(),
            provider.GetRequiredService<SwitchablePhotoshopEngine>()));
        services.AddSingleton<LicenceViewModel>();
        services.AddSingleton<MainViewModel>();
        // Preview settings are read once at construction; later changes saved through
        // SettingsStore are not seen by this instance.
        services.AddSingleton(provider => new PreviewViewModel(
            provider.GetRequiredService<SettingsStore>().Load().Preview));
        services.AddSingleton<JobSettingsViewModel>();
        services.AddSingleton<LayoutCalculatorViewModel>();
        services.AddSingleton<QueueViewModel>();
        services.AddSingleton<HistoryViewModel>();

        // The update ViewModel reads the graph's update source and update settings, and asks the
        // main ViewModel whether a job is in flight.
        services.AddSingleton<IUpdateSettingsStore, SettingsStoreUpdateSettings>();
        services.AddSingleton<UpdateViewModel>(provider => new UpdateViewModel(
            provider.GetRequiredService<IUpdateSource>(),
            provider.GetRequiredService<IUpdateSettingsStore>(),
            () => provider.GetRequiredService<MainViewModel>().IsJobInFlight));
        return services;
    }

    /// <summary>
    /// Held as static readonly rather than const, so the comparisons above are made at run time
    /// instead of being folded into constants.
    /// </summary>
    private static readonly string KnownPlaceholderVendorPublicKeyBase64 =
        "MFkwEwYHKoZIzj0CAQYIKoZIzj0DAQcDQgAEpBSGomBiIpzbthumw2ll3SIznm3+2aqaVx20mgNQo5YClIQ7WbRzow8ffidstRrGIL3GF6101zQFlt7NCztgFw==";

    private static readonly string KnownPlaceholderActivationServerBaseUrl =
        "https://activate.gallario.invalid/";

    private static readonly string KnownPlaceholderUpdateFeedUrl =
        "https://updates.gallario.invalid/";

    /// <summary>Shared by both <c>BuildServiceProvider</c> calls: validates on build that every
    /// registration's dependencies can be resolved.</summary>
    private static readonly ServiceProviderOptions ValidatedProvider = new()
    {
        ValidateOnBuild = true,
    };

    /// <summary>Non-interactive presentation-service stubs for <c>RegisterForTests</c>: none of
    /// them ever shows a dialog, a folder browser, a message box or a window.</summary>
    private static class NonInteractive
    {
        public sealed class WarningPrompt : IWarningPrompt
        {
            /// <summary>
            /// Always confirms, so tests pass through warning prompts without extra setup.
            /// </summary>
            public bool Confirm(string message) => true;
        }

        public sealed class ImportCollisionPrompt : IImportCollisionPrompt
        {
            /// <summary>
            /// Cancel keeps the existing profile untouched when a test imports a colliding device
            /// without scripting an answer.
            /// </summary>
            public ImportCollisionDecision Resolve(DeviceProfile existing, DeviceProfile incoming)
                => ImportCollisionDecision.Cancel;

            /// <summary>
            /// Also Cancel when the existing profile cannot be read, matching Resolve.
            /// </summary>
            public ImportCollisionDecision ResolveUnreadableExisting(Guid existingId, DeviceProfile incoming) => ImportCollisionDecision.Cancel;
        }

        /// <summary>Never actually opens anything — a test that needs to observe an open supplies
        /// its own recording stand-in as <c>RegisterForTests</c>'s argument instead.</summary>
        public sealed class ShellLauncher : IShellLauncher
        {
            /// <summary>
            /// Does nothing, so nothing is launched from a test run.
            /// </summary>
            public void Open(string path) { }
        }

        public sealed class PhotoshopEngineFactory : IPhotoshopEngineFactory
        {
            /// <summary>
            /// Called each time the switchable engine needs an engine for a selection; each call
            /// gives a fresh inert engine.
            /// </summary>
            public IPhotoshopEngine Create(PhotoshopSelection selection)
                => new InertPhotoshopEngine(selection);
        }

        /// <summary>Stand-in: real Photoshop is never required in tests, and a test that drives
        /// the engine path supplies its own <see cref="IPhotoshopEngineFactory"/> as
        /// <c>RegisterForTests</c>'s argument instead. <see cref="Installation"/> is the
        /// selection's own.</summary>
        public sealed class InertPhotoshopEngine(PhotoshopSelection selection) : IPhotoshopEngine
        {
            public PhotoshopInstallation Installation => selection.Installation;

            /// <summary>
            /// Throws rather than returning an empty response, so any test that reaches processing
            /// without scripting an engine fails loudly.
            /// </summary>
            public Task<PhotoshopResponse> ProcessAsync(PhotoshopRequest request,
                CancellationToken ct)
                => throw new PhotoshopUnavailableException(
                    "This is the test graph's Photoshop stand-in: no test ever drives a real "
                    + "Photoshop. Pass a photoshopEngineFactory to BuildForTests to script a response.");
        }

        /// <summary>Never shows an actual dialog — a test that needs a picked file supplies its
        /// own stand-in as <c>BuildForTests</c>'s argument instead.</summary>
        public sealed class PdfOpenDialog : IPdfOpenDialog
        {
            /// <summary>
            /// Null means the user cancelled, so callers take their no-file path.
            /// </summary>
            public string? PickPdf() => null;
        }

        /// <summary>Never shows an actual folder browser — a test that needs a picked folder
        /// supplies its own stand-in as <c>BuildForTests</c>'s argument instead.</summary>
        public sealed class FolderBrowseDialog : IFolderBrowseDialog
        {
            public string? PickFolder() => null;
        }

        /// <summary>Never shows the real PDF-or-folder chooser — a test that needs queue sources
        /// supplies its own stand-in instead.</summary>
        public sealed class QueueSourceDialog : IQueueSourceDialog
        {
            /// <summary>
            /// An empty list, not null, is the cancelled result for the multi-file picker.
            /// </summary>
            public IReadOnlyList<string> PickPdfFiles() => [];

            public string? PickFolder() => null;
        }

        /// <summary>Never finds an update — a test that needs an available update supplies its
        /// own stand-in as <c>BuildForTests</c>'s argument instead.</summary>
        public sealed class UpdateSource : IUpdateSource
        {
            /// <summary>
            /// Null means no update is available, which keeps download and apply unreachable.
            /// </summary>
            public Task<AvailableUpdate?> CheckAsync(CancellationToken ct)
                => Task.FromResult<AvailableUpdate?>(null);

            /// <summary>
            /// Throws because CheckAsync never returns an update to download.
            /// </summary>
            public Task DownloadAsync(AvailableUpdate update, IProgress<int> progress,
                CancellationToken ct)
                => throw new InvalidOperationException(
                    "This is the test graph's update-source stand-in: CheckAsync always reports no "
                    + "update, so nothing should ever call DownloadAsync on it. Pass an updateSource "
                    + "to BuildForTests to script an available update.");

            /// <summary>
            /// Throws for the same reason as DownloadAsync, and because restarting would end the
            /// test process.
            /// </summary>
            public void ApplyAndRestart(AvailableUpdate update)
                => throw new InvalidOperationException(
                    "This is the test graph's update-source stand-in — see DownloadAsync.");
        }

        /// <summary>The device file import/export pickers never really open anything here —
        /// a test that drives Import/Export supplies its own stand-ins instead.</summary>
        public sealed class DeviceFileDialog : IDeviceFileDialog
        {
            public string? PickImportPath() => null;

            public string? PickExportPath(string suggestedName) => null;
        }

        /// <summary>The manual Photoshop path picker never really shows a file-browse
        /// dialog here — a test that drives it supplies its own stand-in instead.</summary>
        public sealed class PhotoshopBrowseDialog : IPhotoshopBrowseDialog
        {
            public string? PickExecutable() => null;
        }

        /// <summary>Never opens a real device editor window.</summary>
        public sealed class DeviceEditorWindowLauncher : IDeviceEditorWindowLauncher
        {
            public void Open(DeviceEditorViewModel viewModel) { }
        }

        /// <summary>Never opens a real settings window.</summary>
        public sealed class SettingsWindowLauncher : ISettingsWindowLauncher
        {
            public void OpenPhotoshopSettings(PhotoshopSettingsViewModel viewModel) { }

            public void OpenLicence(LicenceViewModel viewModel) { }
        }
    }
}
