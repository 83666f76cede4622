using GallaRio.Core.Jobs;

namespace GallaRio.App.Services;

public interface IJobProcessor
{
    /// <summary>
    /// Callers check this before calling ProcessAsync.
    /// </summary>
    bool CanProcess { get; }

    /// <summary>
    /// <paramref name="started"/> is invoked when this job enters processing.
    /// </summary>
    Task<JobOutcome> ProcessAsync(PrintJob job, CancellationToken ct, Action? started = null);
}
