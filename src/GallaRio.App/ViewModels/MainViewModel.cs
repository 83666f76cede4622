/*
 * Coordinates the main window and the view models it holds. The constructor joins them: the queue
 * reads the selected device and the preview's alpha census through delegates, and changes to job
 * settings and the preview are passed on to the preview, layout and job settings. Layout edits are
 * saved back to the selected device, and licence changes refresh the processing commands. The
 * constructor then loads the device list, selects the remembered device, prunes history and starts
 * the first history search. A device choice reaches the other view models through ApplyDevice,
 * with _applyingDevice set so the values it pushes are not taken as user edits.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data.Common;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.App.Services;
using GallaRio.Core.Devices;
using GallaRio.Core.History;
using GallaRio.Core.Jobs;
using GallaRio.Core.Settings;
using GallaRio.Core.Storage;
using GallaRio.Imaging;
using GallaRio.Licensing;
using GallaRio.Photoshop;
using Serilog;

namespace GallaRio.App.ViewModels;

/// <summary>
/// The main window: the device list, the open PDF and the commands on them. It is where the other view
/// models are joined — a device choice reaches the job values, the preview, the layout and the queue here.
/// </summary>
public sealed partial class MainViewModel : ObservableObject
{
    private readonly SettingsStore _settings;
    private readonly DeviceRepository _devices;
    private readonly JobHistoryStore _history;
    private readonly IJobProcessor _processor;
    private readonly ILicenceService _licence;
    private readonly IPdfOpenDialog _pdfOpenDialog;
    private readonly IDeviceEditorWindowLauncher _editorLauncher;
    private readonly IFolderBrowseDialog _folderBrowseDialog;
    private readonly IWarningPrompt _warningPrompt;
    private readonly IDeviceFileDialog _deviceFileDialog;
    private readonly IImportCollisionPrompt _importCollisionPrompt;
    private readonly IShellLauncher _shell;
    private readonly ISettingsWindowLauncher _settingsWindows;

    /// <summary>
    /// Set while a device is being applied or the list rebuilt: the layout values a device brings in are not
    /// saved back to it, and the list's transient selections do not count as choices.
    /// </summary>
    private bool _applyingDevice;

    public MainViewModel(
        SettingsStore settings,
        DeviceRepository devices,
        JobHistoryStore history,
        IJobProcessor processor,
        ILicenceService licence,
        PreviewViewModel preview,
        JobSettingsViewModel jobSettings,
        LayoutCalculatorViewModel layout,
        QueueViewModel queue,
        HistoryViewModel historyViewModel,
        LicenceViewModel licenceViewModel,
        PhotoshopSettingsViewModel photoshop,
        UpdateViewModel update,
        IPdfOpenDialog pdfOpenDialog,
        IDeviceEditorWindowLauncher editorLauncher,
        IFolderBrowseDialog folderBrowseDialog,
        IWarningPrompt warningPrompt,
        IDeviceFileDialog deviceFileDialog,
        IImportCollisionPrompt importCollisionPrompt,
        IShellLauncher shell,
        ISettingsWindowLauncher settingsWindows)
    {
        _settings = settings;
        _devices = devices;
        _history = history;
        _processor = processor;
        _licence = licence;
        _pdfOpenDialog = pdfOpenDialog;
        _editorLauncher = editorLauncher;
        _folderBrowseDialog = folderBrowseDialog;
        _warningPrompt = warningPrompt;
        _deviceFileDialog = deviceFileDialog;
        _importCollisionPrompt = importCollisionPrompt;
        _shell = shell;
        _settingsWindows = settingsWindows;
        Preview = preview;
        JobSettings = jobSettings;
        Layout = layout;
        Queue = queue;
        History = historyViewModel;
        Licence = licenceViewModel;
        Photoshop = photoshop;
        Update = update;

        // The load warning, or null, becomes the first status message.
        var loaded = settings.Load(out var warning);
        StatusMessage = warning;
        // Set on the field so that starting up does not run OnIsNavRailCollapsedChanged and
        // rewrite the settings.
        _isNavRailCollapsed = loaded.Layout.NavRailCollapsed;

        // A delegate, so the queue reads the selection at the moment it needs it rather than the
        // one at construction.
        Queue.DeviceSource = () => SelectedDevice;
        Queue.AlphaCensusSource = Preview.CensusOfAsync;
        Queue.PropertyChanged += OnQueuePropertyChanged;
        // The preview's underbase spots are recalculated from the produced spots and the DPI each
        // time job settings raise this event.
        JobSettings.UnderbaseRelevantSettingsChanged += (_, _) =>
            Preview.SetUnderbaseSpots(JobSettings.ProducedSpots, JobSettings.Dpi);
        JobSettings.PropertyChanged += OnJobSettingsPropertyChanged;
        Preview.PropertyChanged += OnPreviewPropertyChanged;
        Layout.SettingsChanged += (_, _) => SaveLayoutToDevice();
        Licence.PropertyChanged += OnLicencePropertyChanged;

        // All handlers are attached first, so selecting the remembered device here reaches job
        // settings, preview and layout like any later choice.
        ReloadDevices(loaded.LastDeviceId);
        // Pruned before the first search starts, so that search does not list rows about to be
        // deleted.
        PruneHistory(loaded.History.RetentionMonths);
        // Starts the asynchronous search without waiting for it to finish.
        History.SearchCommand.Execute(null);
    }

    public PreviewViewModel Preview { get; }
    public JobSettingsViewModel JobSettings { get; }
    public LayoutCalculatorViewModel Layout { get; }
    public QueueViewModel Queue { get; }
    public HistoryViewModel History { get; }
    public LicenceViewModel Licence { get; }
    public PhotoshopSettingsViewModel Photoshop { get; }
    public UpdateViewModel Update { get; }

    public ObservableCollection<DeviceProfile> Devices { get; } = new();

    /// <summary>Why device profiles are missing or were repaired, one line each; null when there is nothing to say.</summary>
    [ObservableProperty]
    private string? _deviceWarnings;

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ProcessCommand), nameof(AddToQueueCommand), nameof(EditDeviceCommand),
        nameof(DeleteDeviceCommand), nameof(ExportDeviceCommand), nameof(OpenOutputFolderCommand))]
    private DeviceProfile? _selectedDevice;

    /// <summary>The open PDF, or null before one is opened.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ProcessCommand), nameof(AddToQueueCommand))]
    private string? _sourcePath;

    /// <summary>What the history knows of this very file (by its contents), or null when it never ran.</summary>
    [ObservableProperty]
    private string? _processedBefore;

    [ObservableProperty]
    private string? _statusMessage;

    /// <summary>True while a single job or the queue runs.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ProcessCommand))]
    private bool _isJobInFlight;

    [ObservableProperty]
    private bool _isNavRailCollapsed;

    /// <summary>
    /// Assignments made while _applyingDevice is set, by list rebuilds and layout saves, are not
    /// device choices.
    /// </summary>
    partial void OnSelectedDeviceChanged(DeviceProfile? value)
    {
        if (!_applyingDevice)
            ApplyDevice(value);
    }

    partial void OnIsNavRailCollapsedChanged(bool value)
    {
        var loaded = _settings.Load();
        // Save returns an error text or null; on null the current status message is kept.
        StatusMessage = _settings.Save(loaded with { Layout = loaded.Layout with { NavRailCollapsed = value } }) ?? StatusMessage;
    }

    /// <summary>
    /// The Photoshop selection cannot be changed while a single job or the queue is running.
    /// </summary>
    partial void OnIsJobInFlightChanged(bool value) => Photoshop.IsSelectionLocked = value;

    /// <summary>Brings the device's values into every view model that depends on it, and remembers the choice.</summary>
    private void ApplyDevice(DeviceProfile? device)
    {
        _applyingDevice = true;
        try
        {
            if (device is null)
            {
                JobSettings.Clear();
                Preview.ClearDevice();
            }
            else
            {
                JobSettings.LoadFrom(device);
                Preview.SetDevice(device);
                // These assignments raise Layout.SettingsChanged. With the flag set,
                // SaveLayoutToDevice returns early instead of writing the device's own values back
                // to it.
                Layout.PaperWidthMm = device.Media.PaperWidthMm;
                Layout.DesignDistanceMm = device.Media.DesignDistanceMm;
            }
        }
        finally
        {
            // Reset in finally, so an exception while loading a device does not leave later
            // selections ignored.
            _applyingDevice = false;
        }

        // Whether processing is available depends on the selected device, so the queue is told to
        // re-evaluate after each application.
        Queue.NotifyProcessingAvailabilityChanged();

        // Written only when it differs, so starting up does not rewrite the settings file.
        var loaded = _settings.Load();
        // A null device stores a null LastDeviceId, so clearing the selection is remembered too.
        if (loaded.LastDeviceId != device?.Id)
            StatusMessage = _settings.Save(loaded with { LastDeviceId = device?.Id }) ?? StatusMessage;
    }

    /// <summary>Reads the device list again and selects the device with <paramref name="selectId"/>, when it is still there.</summary>
    private void ReloadDevices(Guid? selectId)
    {
        var list = _devices.List(out var warnings);
        _applyingDevice = true;
        try
        {
            // Cleared under the flag first, so the selection never points at a profile that has
            // left the list, and the interim null does not reset job settings.
            SelectedDevice = null;
            Devices.Clear();
            foreach (var device in list)
                Devices.Add(device);
        }
        finally
        {
            _applyingDevice = false;
        }

        DeviceWarnings = warnings.Count == 0 ? null : string.Join(Environment.NewLine, warnings);
        // Set outside the flag, so a found device goes through OnSelectedDeviceChanged and
        // ApplyDevice.
        SelectedDevice = Devices.FirstOrDefault(d => d.Id == selectId);
        // When nothing matches, SelectedDevice was already null from the rebuild, so assigning
        // null raises no change. ApplyDevice is therefore called directly to clear job settings
        // and preview and to store the empty choice.
        if (SelectedDevice is null)
            ApplyDevice(null);
    }

    /// <summary>The layout's paper width and design distance are the selected device's media: saved to it.</summary>
    private void SaveLayoutToDevice()
    {
        // Layout changes caused by applying a device are not saved, and neither is anything when
        // no device is selected.
        if (_applyingDevice || SelectedDevice is not { } device)
            return;

        // Layout values are rounded to whole millimetres with Math.Round's default round-to-even
        // rule: 210.4 gives 210, 210.5 gives 210 and 211.5 gives 212.
        var updated = device with
        {
            Media = new DeviceMedia((int)Math.Round(Layout.PaperWidthMm), (int)Math.Round(Layout.DesignDistanceMm)),
        };
        try
        {
            _devices.Save(updated);
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            // Only file errors become a status message. The list and the selection then stay on
            // the profile as it was.
            StatusMessage = $"The layout could not be saved to the device '{device.Name}': {ex.Message}";
            return;
        }

        // The list holds the saved profile from now on, without re-applying it (that would reset the job values).
        _applyingDevice = true;
        try
        {
            // When the old profile is not found in the list, only the selection is replaced.
            var index = Devices.IndexOf(device);
            if (index >= 0)
                Devices[index] = updated;
            SelectedDevice = updated;
        }
        finally
        {
            _applyingDevice = false;
        }
    }

    private void PruneHistory(int? retentionMonths)
    {
        // Pruning runs only for a positive month count and a usable store; a null or 0 setting
        // leaves the records in place.
        if (retentionMonths is not > 0 || _history.Unavailable is not null)
            return;

        try
        {
            _history.Prune(retentionMonths.Value);
        }
        catch (DbException ex)
        {
            // A database error here is only logged, and startup goes on.
            Log.Warning(ex, "The job history could not be pruned.");
        }
    }

    private void OnJobSettingsPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(JobSettingsViewModel.PageNumber):
                Preview.GoToPage(JobSettings.PageNumber);
                break;
            case nameof(JobSettingsViewModel.RemovalThreshold):
                Preview.SetTransparencyRemoval(JobSettings.RemovalThreshold);
                break;
            // CanProcess reads DpiValidationError, so the Process command is re-evaluated whenever
            // it changes.
            case nameof(JobSettingsViewModel.DpiValidationError):
                ProcessCommand.NotifyCanExecuteChanged();
                break;
        }
    }

    private void OnPreviewPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        switch (e.PropertyName)
        {
            case nameof(PreviewViewModel.CurrentPageSize):
                Layout.SetPageSize(Preview.CurrentPageSize);
                break;
            // The preview's alpha census of the artwork is handed to job settings.
            case nameof(PreviewViewModel.AlphaCensus):
                JobSettings.ArtworkAlpha = Preview.AlphaCensus;
                break;
        }
    }

    private void OnQueuePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A running queue counts as a job in flight, which also locks the Photoshop selection.
        if (e.PropertyName == nameof(QueueViewModel.IsRunning))
            IsJobInFlight = Queue.IsRunning;
    }

    private void OnLicencePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName != nameof(LicenceViewModel.Status))
            return;

        ProcessCommand.NotifyCanExecuteChanged();
        AddToQueueCommand.NotifyCanExecuteChanged();
        Queue.NotifyProcessingAvailabilityChanged();
    }

    [RelayCommand]
    private async Task OpenPdf()
    {
        var path = _pdfOpenDialog.PickPdf();
        if (path is null)
            return;

        try
        {
            // The preview loads first; SourcePath and the page change only after that succeeds.
            await Preview.LoadAsync(path);
            // A successful load removes any earlier load-failure message.
            Preview.LoadFailureMessage = null;
            SourcePath = path;
            Preview.GoToPage(JobSettings.PageNumber);

            // Cleared before the lookup so the previous file's text is not shown while the new one
            // is hashed.
            ProcessedBefore = null;
            if (_history.Unavailable is null)
            {
                // Hashing and the history lookups block, so they run off the UI thread.
                ProcessedBefore = await Task.Run(() =>
                {
                    // The match is by content hash, so a renamed or moved copy of a processed file
                    // is still recognised. The two lookups give the last successful run and the
                    // last run of any status.
                    var hash = JobHistoryStore.HashFile(path);
                    return JobHistoryText.ProcessedBefore(
                        _history.MostRecentForHash(hash, JobHistoryText.SucceededStatus),
                        _history.MostRecentForHash(hash),
                        DateTimeOffset.Now);
                });
            }
        }
        catch (Exception ex) when (ex is PdfLoadException or IOException)
        {
            // The preview has dropped the old document too, so nothing is left to process.
            SourcePath = null;
            ProcessedBefore = null;
            Preview.LoadFailureMessage = ex.Message;
        }
    }

    /// <summary>
    /// Builds a copy of the device whose spots are replaced by the job settings' spots, so the job
    /// uses the edited spots while the saved profile stays unchanged. SourcePath must already be
    /// set.
    /// </summary>
    private PrintJob CurrentJob(DeviceProfile device) => new(
        SourcePath!,
        JobSettings.PageNumber,
        JobSettings.Dpi,
        JobSettings.AntiAlias,
        JobSettings.AutoSave,
        device with { Spots = JobSettings.Spots.Select(spot => spot.ToDefinition()).ToList() },
        JobSettings.RemoveTransparentPixels,
        JobSettings.TransparencyThreshold);

    /// <summary>
    /// Processing needs an open PDF, a device with a usable output folder, no single job or queue
    /// running, the licence allowing it and a valid DPI.
    /// </summary>
    private bool CanProcess =>
        SourcePath is not null
        && SelectedDevice is { } device && PrintJobMapper.Problem(device) is null
        && !IsJobInFlight && !Queue.IsRunning
        && _processor.CanProcess
        && JobSettings.DpiValidationError is null;

    /// <summary>Processes the open PDF with the job values on the selected device.</summary>
    [RelayCommand(CanExecute = nameof(CanProcess))]
    private async Task Process()
    {
        // The job is built before the flags change, so its values are fixed for the whole run.
        var job = CurrentJob(SelectedDevice!);
        IsJobInFlight = true;
        // Lets the queue know that a single job is running.
        Queue.OtherJobInFlight = true;
        StatusMessage = $"Processing {Path.GetFileName(job.SourcePdfPath)}…";
        try
        {
            // A job started here cannot be cancelled from this view model.
            var outcome = await _processor.ProcessAsync(job, CancellationToken.None);
            // The order of the arms matters. A success with no output path is reported as a
            // document left open in Photoshop, so that arm must come before the general success
            // arm.
            StatusMessage = outcome switch
            {
                { Succeeded: true, OutputPath: null } => "Processed. The document is left open in Photoshop.",
                { Succeeded: true } => $"Saved to {outcome.OutputPath}",
                { FailingStage: not null } => $"Failed at '{outcome.FailingStage}': {outcome.Error}",
                _ => $"Failed: {outcome.Error}",
            };
        }
        catch (PhotoshopUnavailableException ex)
        {
            // ProcessAsync has already recorded this failure in the history, so only the message
            // is shown here.
            StatusMessage = ex.Message;
        }
        finally
        {
            // Reset in finally, so a thrown exception still frees the Process command and the
            // queue.
            IsJobInFlight = false;
            Queue.OtherJobInFlight = false;
        }
    }

    /// <summary>
    /// A queued job needs only a PDF, a device and the licence. TryEnqueue returns a message when
    /// it refuses the job and null when it takes it.
    /// </summary>
    private bool CanAddToQueue => SourcePath is not null && SelectedDevice is not null && _processor.CanProcess;

    [RelayCommand(CanExecute = nameof(CanAddToQueue))]
    private void AddToQueue()
        => StatusMessage = Queue.TryEnqueue(CurrentJob(SelectedDevice!))
            ?? $"{Path.GetFileName(SourcePath)} was added to the queue.";

    /// <summary>
    /// Nothing is stored here; the profile is written only if the editor saves it.
    /// </summary>
    [RelayCommand]
    private void NewDevice() => EditInWindow(DeviceProfile.CreateNew("New device"));

    private bool HasSelectedDevice => SelectedDevice is not null;

    [RelayCommand(CanExecute = nameof(HasSelectedDevice))]
    private void EditDevice() => EditInWindow(SelectedDevice!);

    private void EditInWindow(DeviceProfile device)
    {
        _editorLauncher.Open(new DeviceEditorViewModel(device, _devices, _folderBrowseDialog, _warningPrompt));
        // The edited device is selected when it was saved; otherwise the selection stays as it was.
        ReloadDevices(_devices.Exists(device.Id) ? device.Id : SelectedDevice?.Id);
    }

    [RelayCommand(CanExecute = nameof(HasSelectedDevice))]
    private void DeleteDevice()
    {
        var device = SelectedDevice!;
        if (!_warningPrompt.Confirm($"Delete the device '{device.Name}'? This cannot be undone."))
            return;

        _devices.Delete(device.Id);
        // Reloading with null selects nothing, which clears job settings and preview through
        // ApplyDevice.
        ReloadDevices(null);
    }

    [RelayCommand]
    private void ImportDevice()
    {
        var path = _deviceFileDialog.PickImportPath();
        if (path is null)
            return;

        try
        {
            var (result, incoming) = DeviceImportValidator.ValidateJson(File.ReadAllText(path));
            if (!result.IsValid || incoming is null)
            {
                StatusMessage = $"'{Path.GetFileName(path)}' was not imported: {string.Join(" ", result.Problems)}";
                return;
            }

            // With no stored profile under the same Id, the import is saved as it is.
            var decision = ImportCollisionDecision.Replace;
            // Find returns a readable stored profile. If Exists is true but Find returns nothing,
            // a profile under that Id could not be read, and that case gets its own prompt.
            if (_devices.Find(incoming.Id) is { } existing)
                decision = _importCollisionPrompt.Resolve(existing, incoming);
            else if (_devices.Exists(incoming.Id))
                decision = _importCollisionPrompt.ResolveUnreadableExisting(incoming.Id, incoming);

            if (decision == ImportCollisionDecision.Cancel)
                return;
            // Kept as a separate device with a fresh Id and a name no listed device uses, so
            // neither profile overwrites the other.
            if (decision == ImportCollisionDecision.KeepBoth)
                incoming = incoming with { Id = Guid.NewGuid(), Name = UnusedName(incoming.Name) };

            _devices.Save(incoming);
            ReloadDevices(incoming.Id);
            StatusMessage = $"Imported the device '{incoming.Name}'.";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"'{Path.GetFileName(path)}' could not be imported: {ex.Message}";
        }
    }

    /// <summary>The name with " (2)", " (3)"… added, the first that no listed device has.</summary>
    private string UnusedName(string name)
    {
        // Names compare case-insensitively in the current culture. For example, with "Epson" and
        // "epson (2)" listed, importing "Epson" gives "Epson (3)".
        var taken = Devices.Select(d => d.Name).ToHashSet(StringComparer.CurrentCultureIgnoreCase);
        var candidate = name;
        for (var n = 2; taken.Contains(candidate); n++)
            candidate = $"{name} ({n})";
        return candidate;
    }

    [RelayCommand(CanExecute = nameof(HasSelectedDevice))]
    private void ExportDevice()
    {
        var device = SelectedDevice!;
        // Suggests the device name plus ".json" as the file name.
        var path = _deviceFileDialog.PickExportPath(device.Name + ".json");
        if (path is null)
            return;

        try
        {
            JsonStore.Write(path, device);
            StatusMessage = $"Exported the device '{device.Name}' to {path}";
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            StatusMessage = $"The device '{device.Name}' could not be exported: {ex.Message}";
        }
    }

    /// <summary>
    /// The output folder must be set and must exist before the shell is asked to open it.
    /// </summary>
    private bool CanOpenOutputFolder => SelectedDevice is { } device && PrintJobMapper.Problem(device) is null;

    [RelayCommand(CanExecute = nameof(CanOpenOutputFolder))]
    private void OpenOutputFolder() => _shell.Open(SelectedDevice!.Output.Folder);

    [RelayCommand]
    private void OpenPhotoshopSettings() => _settingsWindows.OpenPhotoshopSettings(Photoshop);

    [RelayCommand]
    private void OpenLicence()
    {
        _settingsWindows.OpenLicence(Licence);
        // The window may have activated or released: what is on disk now is what counts.
        Licence.Status = _licence.Current;
    }

    /// <summary>
    /// Toggling runs OnIsNavRailCollapsedChanged, which saves the new state.
    /// </summary>
    [RelayCommand]
    private void ToggleNavRail() => IsNavRailCollapsed = !IsNavRailCollapsed;
}
