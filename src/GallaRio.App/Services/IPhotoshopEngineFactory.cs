using GallaRio.Photoshop;

namespace GallaRio.App.Services;

/// <summary>Builds the engine for a selection.</summary>
public interface IPhotoshopEngineFactory
{
    /// <summary>
    /// Returns a new engine for each selection passed in.
    /// </summary>
    IPhotoshopEngine Create(PhotoshopSelection selection);
}
