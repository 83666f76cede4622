namespace GallaRio.Photoshop;

/// <summary>What the script answers: the saved file (null when left open) and the spot channels made, or the stage that failed.</summary>
public sealed record PhotoshopResponse(
    bool Succeeded,
    string? OutputPath,
    IReadOnlyList<string> Channels,
    string? FailingStage,
    string? Error);
