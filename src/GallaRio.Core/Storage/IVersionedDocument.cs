namespace GallaRio.Core.Storage;

/// <summary>
/// A JSON document this application writes and must therefore be able to read back.
/// Every such document carries its own schema version.
/// </summary>
public interface IVersionedDocument
{
    /// <summary>The version this document was written with.</summary>
    int SchemaVersion { get; }
}
