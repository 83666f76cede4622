namespace GallaRio.Photoshop;

/// <summary>Makes the RIP-ready file for a request in Photoshop.</summary>
public interface IPhotoshopEngine
{
    /// <summary>The Photoshop this engine drives, or null when there is none.</summary>
    PhotoshopInstallation? Installation { get; }

    /// <summary>
    /// The job's result; a failing stage is answered, not thrown. Throws <see cref="PhotoshopUnavailableException"/>
    /// when Photoshop cannot be reached at all.
    /// </summary>
    Task<PhotoshopResponse> ProcessAsync(PhotoshopRequest request, CancellationToken ct);
}
