namespace GallaRio.Photoshop;

/// <summary>A Photoshop registered for automation whose executable is on disk.</summary>
public sealed record PhotoshopCandidate(string ProgId, string DisplayName, string ExecutablePath);
