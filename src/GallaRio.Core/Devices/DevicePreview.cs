namespace GallaRio.Core.Devices;

/// <summary>
/// Per-profile tinting for the preview.
/// </summary>
/// <param name="CheckColor">
/// Hex string (<c>#RRGGBB</c>) used as the preview's check colour.
/// </param>
public sealed record DevicePreview(string CheckColor);
