/*
 * Immutable job result: success flag, output path, channels, failing stage, error text and
 * duration.
 */
namespace GallaRio.Core.Jobs;

public sealed record JobOutcome(
    bool Succeeded,
    string OutputPath,
    IReadOnlyList<string> Channels,
    string FailingStage,
    string Error,
    TimeSpan Duration);
