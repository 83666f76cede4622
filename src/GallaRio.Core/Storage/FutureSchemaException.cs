namespace GallaRio.Core.Storage;

/// <summary>A stored document written in a newer format than this version reads.</summary>
public sealed class FutureSchemaException(int found, int supported)
    : Exception($"it was saved by a newer version of GallaRio (format {found}; this version reads up to {supported})")
{
    public int Found { get; } = found;

    public int Supported { get; } = supported;
}
