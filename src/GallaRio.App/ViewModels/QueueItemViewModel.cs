using CommunityToolkit.Mvvm.ComponentModel;
using GallaRio.Core.Devices;
using GallaRio.Core.Jobs;
using GallaRio.Imaging;

namespace GallaRio.App.ViewModels;

/// <summary>
/// One queue row: a PrintJob plus its live status. Job edits (device switched → AssignDevice)
/// are immediately persisted via AutoSave, so a job added now survives a crash mid-run.
/// </summary>
public sealed partial class QueueItemViewModel : ObservableObject
{
    /// <summary>
    /// Always holds AutoSave = true, because both the constructor and the Job setter force it.
    /// </summary>
    private PrintJob _job;

    public QueueItemViewModel(PrintJob job)
    {
        // AutoSave arms the queue's safety net: a job added now persists immediately and keeps
        // persisting every edit, so a crash mid-run can resume it.
        _job = job with { AutoSave = true };
    }

    public PrintJob Job
    {
        get => _job;
        private set
        {
            // Re-applies AutoSave on every replacement, so no job assigned here can drop it. When
            // the new record equals the current one, SetProperty returns false and no dependent
            // notifications are raised.
            if (!SetProperty(ref _job, value with { AutoSave = true })) return;
            // Everything derived from the job moves with it (the DataGrid's WPF bindings re-read on
            // PropertyChanged).
            OnPropertyChanged(nameof(DeviceName));
            OnPropertyChanged(nameof(SourceName));
            OnPropertyChanged(nameof(SoftAreaNote));
            OnPropertyChanged(nameof(HasSoftAreaNote));
        }
    }

    /// <summary>The queue's Notes cell hint. Only for a job whose transparency removal is off.</summary>
    public string? SoftAreaNote =>
        !Job.RemoveTransparentPixels && ArtworkAlpha is { HasSoftPixels: true } census
            ? SoftAreaMessages.QueueNote(census)
            : null;

    /// <summary>
    /// Derived from SoftAreaNote, so it is always raised together with it.
    /// </summary>
    public bool HasSoftAreaNote => SoftAreaNote is not null;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SoftAreaNote), nameof(HasSoftAreaNote))]
    private AlphaCensus? _artworkAlpha;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText), nameof(IsFailed))]
    private QueueItemState _state = QueueItemState.Queued;

    /// <summary>Which job-operation stage failed (e.g. "Transparency"), null when no stage failed.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private string? _failingStage;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private string? _error;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(StatusText))]
    private string? _outputPath;

    /// <summary>
    /// For example, "C:\jobs\a.pdf" gives "a.pdf".
    /// </summary>
    public string SourceName => Path.GetFileName(Job.SourcePdfPath);

    public string DeviceName => Job.Device.Name;

    public bool IsFailed => State == QueueItemState.Failed;

    /// The grid's single status column.
    public string StatusText => State switch
    {
        QueueItemState.Queued => "Queued",
        QueueItemState.Running => "Running...",
        QueueItemState.Succeeded => OutputPath is null ? "Succeeded" : $"Saved to {OutputPath}",
        QueueItemState.Failed when FailingStage is not null => $"Failed at '{FailingStage}': {Error}",
        _ => $"Failed: {Error}",
    };

    /// <summary>
    /// Reassigns the job to another device. Every device-derived value moves with it, including
    /// any per-job setting the old device had raised and the new one doesn't offer.
    /// </summary>
    public void AssignDevice(DeviceProfile device) => Job = Job with
    {
        Device = device,
        Dpi = DeviceDefaults.CoerceDpi(device.Defaults.Dpi),
        AntiAlias = device.Defaults.AntiAlias,
        RemoveTransparentPixels = device.Defaults.RemoveTransparentPixels,
        TransparencyThreshold = DeviceDefaults.ClampTransparencyThreshold(device.Defaults.TransparencyThreshold),
    };

    internal void MarkRunning()
    {
        FailingStage = null;
        Error = null;
        OutputPath = null;
        // State goes last so StatusText is re-read with the cleared fields.
        State = QueueItemState.Running;
    }

    internal void Complete(JobOutcome outcome)
    {
        // OutputPath is taken from the outcome whether or not it succeeded, but StatusText shows
        // it only for Succeeded.
        OutputPath = outcome.OutputPath;
        // On success, any stage or error carried by the outcome is dropped.
        FailingStage = outcome.Succeeded ? null : outcome.FailingStage;
        Error = outcome.Succeeded ? null : outcome.Error;
        // State is set last so the final StatusText notification sees the other fields already
        // updated.
        State = outcome.Succeeded ? QueueItemState.Succeeded : QueueItemState.Failed;
    }

    /// <summary>
    /// OutputPath is left as it was.
    /// </summary>
    internal void Fail(string stage, string error)
    {
        FailingStage = stage;
        Error = error;
        State = QueueItemState.Failed;
    }

    /// <summary>Clears a previous result before a re-run.</summary>
    internal void Requeue()
    {
        FailingStage = null;
        Error = null;
        OutputPath = null;
        State = QueueItemState.Queued;
    }
}
