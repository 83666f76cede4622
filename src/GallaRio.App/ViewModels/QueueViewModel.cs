using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.App.Services;
using GallaRio.Core.Devices;
using GallaRio.Core.Jobs;
using GallaRio.Imaging;
using GallaRio.Photoshop;
using Serilog;

namespace GallaRio.App.ViewModels;

/// <summary>
/// The print queue: an ordered list of jobs, each with its own device, that Run processes one at a time. The
/// files are picked on this page, one by one or a whole folder at once.
/// </summary>
/// <remarks>
/// Everything runs on the UI thread: the processor calls mutate observable rows directly. Rows that are
/// running or in flight cannot be removed or re-assigned.
/// </remarks>
public sealed partial class QueueViewModel : ObservableObject
{
    /// <summary>
    /// Shown when no usable device is selected, so nothing is added without a device.
    /// </summary>
    private const string NoDeviceMessage =
        "Select or create a device first — new queue jobs use the selected device.";

    private readonly IJobProcessor _processor;
    private readonly IQueueSourceDialog _sourceDialog;
    /// <summary>
    /// The row whose job the processor is handling right now; null between jobs and outside a run.
    /// Assign and Remove check against it because the row still reads Queued until MarkRunning is
    /// called.
    /// </summary>
    private QueueItemViewModel? _inFlight;

    public ObservableCollection<QueueItemViewModel> Items { get; } = new();

    /// <summary>
    /// The last run's result: how many jobs succeeded and failed, and how many are still queued when the run
    /// stopped early.
    /// </summary>
    [ObservableProperty] private string _summary = string.Empty;

    /// <summary>The selected device, used when nothing names one; may be null while none is selected.</summary>
    public Func<DeviceProfile?> DeviceSource { get; set; } = () => null;

    /// <summary>
    /// The artwork's semi-transparent area, or null when it cannot be measured (unreadable PDF, bad page).
    /// </summary>
    public Func<string, int, Task<AlphaCensus?>> AlphaCensusSource { get; set; } = (_, _) => Task.FromResult<AlphaCensus?>(null);

    public QueueViewModel(IJobProcessor processor, IQueueSourceDialog sourceDialog)
    {
        _processor = processor;
        _sourceDialog = sourceDialog;
        // CanRun and the row actions depend on what the list holds, so every add or remove
        // re-evaluates them.
        Items.CollectionChanged += (_, _) => RefreshCommands();
    }

    /// <summary>
    /// Tells the user what queued jobs will really do: they always auto-save to their device's output folder,
    /// whatever the Auto-save setting says.
    /// </summary>
    public string AutoSaveNotice =>
        "Queued jobs always auto-save to their device's output folder, whatever the Auto-save setting says: "
            + "without it Photoshop keeps every finished document open until it runs out of memory.";

    private QueueItemViewModel Enqueue(PrintJob job)
    {
        var item = new QueueItemViewModel(job);
        Items.Add(item);
        // Deliberately not awaited, so the row shows up at once and its artwork note fills in
        // later. CheckArtworkAlphaAsync catches its own failures, so nothing from it goes
        // unobserved.
        _ = CheckArtworkAlphaAsync(item);
        return item;
    }

    /// <summary>
    /// The artwork note arrives after the rows do.
    /// </summary>
    /// <remarks>
    /// One unreadable source must not be able to take the queue down, so failures leave the row without a note.
    /// </remarks>
    private async Task CheckArtworkAlphaAsync(QueueItemViewModel item)
    {
        try
        {
            // ConfigureAwait(true) resumes on the UI thread, where the observable row may be
            // changed.
            item.ArtworkAlpha = await AlphaCensusSource(item.Job.SourcePdfPath, item.Job.PageNumber).ConfigureAwait(true);
        }
        catch (Exception ex) when (ex is not OutOfMemoryException)
        {
        }
    }

    /// <summary>Queues one job using the job's own device.</summary>
    /// <returns>Null on success, otherwise why the job could not be queued.</returns>
    public string? TryEnqueue(PrintJob job)
    {
        // A job with an unusable device is refused before it becomes a row, so the queue never
        // holds a job that cannot run.
        var problem = PrintJobMapper.Problem(job.Device);
        if (problem is not null) return problem;
        Enqueue(job);
        return null;
    }

    /// <summary>How many queued jobs have not started yet (the one in flight excluded).</summary>
    public int NotStartedCount => Items.Count(i => i.State == QueueItemState.Queued && i != _inFlight);

    /// <summary>Refreshes command availability after selection or queue-access changes.</summary>
    public void NotifyProcessingAvailabilityChanged() => RefreshCommands();

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RunCommand))]
    private bool _isRunning;

    /// <summary>Another page is processing a job, so the queue cannot run.</summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RunCommand))]
    private bool _otherJobInFlight;

    /// <summary>
    /// Run also needs at least one Queued row, so an empty or fully finished queue disables it.
    /// </summary>
    private bool CanRun => !IsRunning && !OtherJobInFlight && _processor.CanProcess
                           && Items.Any(i => i.State == QueueItemState.Queued);

    /// <summary>Why the last run stopped early; a next Run clears it.</summary>
    [ObservableProperty] private string? _stoppedMessage;

    /// <summary>A problem with adding or assigning, shown on the page.</summary>
    [ObservableProperty] private string? _message;

    /// <remarks>
    /// Failures are recorded on the row and never thrown; an unreachable Photoshop stops the queue and leaves
    /// the later jobs queued.
    /// </remarks>
    [RelayCommand(CanExecute = nameof(CanRun))]
    private async Task Run()
    {
        // Set first so Run stays disabled while the loop awaits and a second run cannot start.
        IsRunning = true;
        StoppedMessage = null;
        int succeeded = 0, failed = 0;
        bool stopped = false;
        try
        {
            // The loop looks for the first Queued row again on every pass, so rows added or
            // retried during a run are picked up in list order.
            while (Items.FirstOrDefault(i => i.State == QueueItemState.Queued) is { } item)
            {
                // Set before notifying, so Assign and Remove disable for this row before its job
                // starts.
                _inFlight = item;
                NotifyRowCommands();
                try
                {
                    // MarkRunning lets the row stop presenting as Queued while its job is in flight.
                    var outcome = await _processor.ProcessAsync(item.Job, CancellationToken.None, item.MarkRunning).ConfigureAwait(true);
                    item.Complete(outcome);
                    if (outcome.Succeeded) succeeded++; else failed++;
                }
                catch (PhotoshopUnavailableException ex)
                {
                    // Not the job's fault: every later job would fail with this same reason. Stop the queue here
                    // and let the user start it again once Photoshop is back.
                    Log.Warning(ex, "Photoshop could not be reached; stopping the queue at {Source}.", item.Job.SourcePdfPath);
                    item.Fail("unavailable", ex.Message);
                    failed++;
                    stopped = true;
                    StoppedMessage = "The queue stopped because Photoshop could not be reached. " + ex.Message
                        + " The jobs after it are still queued: press Run again once Photoshop is available.";
                    // Leaves the later rows Queued. Summary reports them as still queued.
                    break;
                }
                catch (Exception ex)
                {
                    Log.Warning(ex, "Queued job {Source} failed.", item.Job.SourcePdfPath);
                    item.Fail(null, ex.Message);
                    failed++;
                }
                finally
                {
                    // Cleared in finally so the row's actions come back on success, failure and
                    // the stop break alike.
                    _inFlight = null;
                    NotifyRowCommands();
                }
            }
        }
        finally
        {
            // Cleared even if something outside the per-job catches throws, so Run can enable
            // again.
            IsRunning = false;
            RefreshCommands();
        }

        // Counted after the loop. This number appears only when the run stopped early.
        int remaining = Items.Count(i => i.State == QueueItemState.Queued);
        Summary = stopped
            ? $"{succeeded} succeeded, {failed} failed, {remaining} still queued"
            : $"{succeeded} succeeded, {failed} failed";
    }

    private bool CanAdd => _processor.CanProcess;

    private DeviceProfile? UsableDevice()
    {
        var device = DeviceSource();
        if (device is null)
        {
            Message = NoDeviceMessage;
            return null;
        }
        var problem = PrintJobMapper.Problem(device);
        if (problem is not null)
        {
            Message = problem;
            return null;
        }
        return device;
    }

    [RelayCommand(CanExecute = nameof(CanAdd))]
    private void AddFiles()
    {
        // The device is checked before the file dialog opens, so the user is not asked for files
        // that could not be queued anyway.
        var device = UsableDevice();
        if (device is null) return;
        var files = _sourceDialog.PickPdfFiles();
        if (files.Count == 0) return;
        EnqueueAll(files, device);
    }

    [RelayCommand(CanExecute = nameof(CanAdd))]
    private void AddFolder()
    {
        var device = UsableDevice();
        if (device is null) return;
        var folder = _sourceDialog.PickFolder();
        if (folder is null) return;

        List<string> files;
        try
        {
            // The extension check repeats the pattern because on Windows a three-letter pattern
            // like "*.pdf" can also match longer extensions that start with it. Sorting without
            // regard to case gives a predictable queue order.
            files = Directory
                .EnumerateFiles(folder, "*.pdf", SearchOption.TopDirectoryOnly)
                .Where(f => Path.GetExtension(f).Equals(".pdf", StringComparison.OrdinalIgnoreCase))
                .Order(StringComparer.OrdinalIgnoreCase)
                .ToList();
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            Log.Warning(ex, "Could not list {Folder} for the queue.", folder);
            Message = $"Could not read '{folder}': {ex.Message}";
            return;
        }
        if (files.Count == 0)
        {
            Message = $"There are no PDF files in '{folder}'.";
            return;
        }
        EnqueueAll(files, device);
    }

    /// <summary>Queues one job per file (the device's defaults, the selected device on every one); stops with the
    /// message of the first file the queue refuses.</summary>
    private void EnqueueAll(IEnumerable<string> files, DeviceProfile device)
    {
        foreach (var file in files)
        {
            // Stops at the first refused file. The files before it stay queued, and the ones after
            // it are not added.
            var failure = TryEnqueue(NewJob(file, device));
            if (failure is not null) { Message = failure; return; }
        }
        // Clears an earlier problem message only when every file was queued.
        Message = null;
    }

    /// <summary>Re-targets every queued job that is not in flight to the selected device.</summary>
    [RelayCommand]
    private void AssignDeviceToAll()
    {
        var device = UsableDevice();
        if (device is null) return;
        // The row in flight still reads Queued, so it is excluded here to keep its running job
        // unchanged.
        foreach (var item in Items.Where(i => i.State == QueueItemState.Queued && i != _inFlight))
            item.AssignDevice(device);
        Message = null;
    }

    private bool CanAssignDevice(QueueItemViewModel? item) => item is not null && item.State == QueueItemState.Queued && item != _inFlight;

    /// <summary>Re-targets one queued job to the selected device.</summary>
    [RelayCommand(CanExecute = nameof(CanAssignDevice))]
    private void AssignDevice(QueueItemViewModel item)
    {
        // Checked again because the command can run on a CanExecute result that is no longer
        // current.
        if (!CanAssignDevice(item)) return;
        var device = UsableDevice();
        if (device is null) return;
        item.AssignDevice(device);
        Message = null;
    }

    private bool CanRemove(QueueItemViewModel? item) => item is not null && item.State != QueueItemState.Running && item != _inFlight;

    [RelayCommand(CanExecute = nameof(CanRemove))]
    private void Remove(QueueItemViewModel item)
    {
        // Checked again for the same reason. A row in flight must stay in the list.
        if (CanRemove(item)) Items.Remove(item);
    }

    [RelayCommand]
    private void ClearFinished()
    {
        // ToList takes a snapshot first, because removing from Items while enumerating it would
        // throw.
        foreach (var done in Items.Where(i => i.State is QueueItemState.Succeeded or QueueItemState.Failed).ToList())
            Items.Remove(done);
    }

    /// <remarks>Requeues every failed row, then refreshes Run's CanExecute so it re-enables on the spot.</remarks>
    [RelayCommand]
    private void RetryFailed()
    {
        foreach (var failed in Items.Where(i => i.State == QueueItemState.Failed))
            failed.Requeue();
        // Requeue changes a row's state without changing the collection, so CollectionChanged does
        // not fire. Run has to be refreshed here.
        RefreshCommands();
    }

    /// <summary>
    /// The DPI is coerced and the threshold clamped, so out-of-range device defaults never reach a
    /// job.
    /// </summary>
    private static PrintJob NewJob(string path, DeviceProfile device) => new(
        path,
        device.Defaults.PageNumber,
        DeviceDefaults.CoerceDpi(device.Defaults.Dpi),
        device.Defaults.AntiAlias,
        true,
        device,
        device.Defaults.RemoveTransparentPixels,
        DeviceDefaults.ClampTransparencyThreshold(device.Defaults.TransparencyThreshold));

    /// <summary>Re-evaluates every row action after an assignment, removal or run state change.</summary>
    private void NotifyRowCommands()
    {
        // These depend on each row's state and on _inFlight, so they must be re-evaluated whenever
        // either one changes.
        AssignDeviceCommand.NotifyCanExecuteChanged();
        RemoveCommand.NotifyCanExecuteChanged();
    }

    private void RefreshCommands()
    {
        // Run and both Add commands depend on the collection, IsRunning and the processor's
        // availability.
        RunCommand.NotifyCanExecuteChanged();
        AddFilesCommand.NotifyCanExecuteChanged();
        AddFolderCommand.NotifyCanExecuteChanged();
        NotifyRowCommands();
    }
}
