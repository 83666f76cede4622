namespace GallaRio.App.Services;

/// <summary>
/// An update found by a check: its version and its size in bytes.
/// </summary>
public sealed record AvailableUpdate(string Version, long SizeBytes);
