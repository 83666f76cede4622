namespace GallaRio.Photoshop;

/// <summary>Where Photoshop's automation registrations are read from.</summary>
public interface IPhotoshopRegistry
{
    /// <summary>Every registered Photoshop.Application ProgId with the executable its class starts.</summary>
    IReadOnlyList<PhotoshopCandidate> RegisteredApplications();
}
