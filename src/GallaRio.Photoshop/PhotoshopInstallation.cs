namespace GallaRio.Photoshop;

/// <summary>The Photoshop jobs are sent to: the ProgId automation starts, and its executable when known.</summary>
public sealed record PhotoshopInstallation(string ProgId, string? ExecutablePath, string DisplayName);
