/*
 * Runs one print job through the Photoshop engine and writes a history row for its result.
 * ProcessAsync maps the job to a request, times the engine call, turns the response into a
 * JobOutcome and passes the same figures to RecordAsync. When the engine throws
 * PhotoshopUnavailableException, a failed row at stage "unavailable" is written first and the
 * exception then reaches the caller. RecordAsync builds the row, including the source file's size
 * and hash, on a thread-pool thread and only logs its own errors, so a history problem does not
 * change the outcome returned.
 */
using System.Diagnostics;
using System.Text.Json;
using GallaRio.App.ViewModels;
using GallaRio.Core.History;
using GallaRio.Core.Jobs;
using GallaRio.Core.Storage;
using GallaRio.Licensing;
using GallaRio.Photoshop;
using Serilog;

namespace GallaRio.App.Services;

/// <summary>
/// Runs one job through Photoshop and records it in the history.
/// </summary>
public sealed class JobProcessor : IJobProcessor
{
    private const string FailedStatus = "failed";
    private const string UnavailableStage = "unavailable";

    private readonly ILicenceService _licence;
    private readonly IPhotoshopEngine _engine;
    private readonly JobHistoryStore _history;

    public JobProcessor(ILicenceService licence, IPhotoshopEngine engine, JobHistoryStore history)
    {
        _licence = licence;
        _engine = engine;
        _history = history;
    }

    /// <summary>The licence gate. ProcessAsync does not check it again.</summary>
    public bool CanProcess => _licence.Current.CanProcess;

    /// <summary>
    /// A <see cref="PhotoshopUnavailableException"/> is recorded as failed at stage "unavailable" and rethrown.
    /// </summary>
    public async Task<JobOutcome> ProcessAsync(PrintJob job, CancellationToken ct, Action? started = null)
    {
        // Raised before the request is built, so the caller can update its display before any file
        // or engine work starts.
        started?.Invoke();
        var startedUtc = DateTimeOffset.UtcNow;
        // The stopwatch gives the duration, while startedUtc is only the wall-clock start written
        // to the row.
        var clock = Stopwatch.StartNew();
        // Local time, because the mapper uses it to name the output file from the device's
        // template.
        var request = PrintJobMapper.ToRequest(job, DateTime.Now);

        PhotoshopResponse response;
        try
        {
            response = await _engine.ProcessAsync(request, ct);
        }
        catch (PhotoshopUnavailableException ex)
        {
            // No output path for this row, and the duration runs up to the moment the engine gave
            // up.
            await RecordAsync(job, request, startedUtc, clock.Elapsed, null, FailedStatus, UnavailableStage, ex.Message);
            // Rethrown as is, so the caller still sees the unavailable case and its message.
            throw;
        }

        var outcome = new JobOutcome(
            response.Succeeded,
            response.OutputPath,
            response.Channels,
            response.FailingStage,
            response.Error,
            clock.Elapsed);
        await RecordAsync(job, request, startedUtc, outcome.Duration, response.OutputPath,
            response.Succeeded ? JobHistoryText.SucceededStatus : FailedStatus,
            response.FailingStage, response.Error);
        return outcome;
    }

    /// <summary>
    /// Writes the history row off the UI thread (hashing a large PDF takes a while); a failure is only logged.
    /// </summary>
    private async Task RecordAsync(PrintJob job, PhotoshopRequest request, DateTimeOffset startedUtc,
        TimeSpan duration, string? outputPath, string status, string? stage, string? error)
    {
        // With history unavailable, nothing is written and the source file is neither read nor
        // hashed.
        if (_history.Unavailable is not null)
            return;

        try
        {
            // The whole row is built inside Task.Run, so reading the file size and hashing the PDF
            // happen there. An error from either, such as a moved source file, ends in the warning
            // below.
            await Task.Run(() => _history.Record(new JobHistoryEntry(
                Id: 0,
                StartedUtc: startedUtc,
                FinishedUtc: DateTimeOffset.UtcNow,
                SourcePath: job.SourcePdfPath,
                SourceName: Path.GetFileName(job.SourcePdfPath),
                SourceBytes: new FileInfo(job.SourcePdfPath).Length,
                SourceSha256: JobHistoryStore.HashFile(job.SourcePdfPath),
                PageNumber: job.PageNumber,
                Dpi: job.Dpi,
                DeviceId: job.Device.Id,
                DeviceName: job.Device.Name,
                SettingsJson: JsonSerializer.Serialize(request, JsonStore.Options),
                OutputPath: outputPath,
                OutputFormat: job.Device.Output.Format.ToString(),
                Status: status,
                ErrorStage: stage,
                ErrorMessage: error,
                DurationMs: (int)duration.TotalMilliseconds)));
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "The job for {Source} could not be recorded in the history.", job.SourcePdfPath);
        }
    }
}
