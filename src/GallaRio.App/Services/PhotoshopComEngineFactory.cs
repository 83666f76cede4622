using GallaRio.Photoshop;

namespace GallaRio.App.Services;

/// <summary>Builds the COM-automation engine for a selection.</summary>
public sealed class PhotoshopComEngineFactory : IPhotoshopEngineFactory
{
    public IPhotoshopEngine Create(PhotoshopSelection selection) => new PhotoshopComEngine(selection);
}
