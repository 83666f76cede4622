/*
 * Immutable records for job history: each entry holds the source file with size and SHA-256 hash,
 * page, DPI, device, settings JSON, output and status.
 */
namespace GallaRio.Core.History;

/// <summary>
/// FinishedUtc, ErrorStage and ErrorMessage are nullable, so an entry can omit them.
/// </summary>
public sealed record JobHistoryEntry(
    long Id,
    DateTimeOffset StartedUtc,
    DateTimeOffset? FinishedUtc,
    string SourcePath,
    string SourceName,
    long SourceBytes,
    string SourceSha256,
    int PageNumber,
    int Dpi,
    Guid DeviceId,
    string DeviceName,
    string SettingsJson,
    string OutputPath,
    string OutputFormat,
    string Status,
    string? ErrorStage,
    string? ErrorMessage,
    int DurationMs);

public sealed record RecordedDevice(Guid Id, string Name);
