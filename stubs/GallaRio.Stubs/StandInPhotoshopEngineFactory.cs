// STAND-IN: this file is a stand-in for Photoshop's engine factory (the App's PhotoshopComEngineFactory), since
// Photoshop cannot run here. It builds a StandInPhotoshopEngine for each selection.

using GallaRio.App.Services;
using GallaRio.Photoshop;

namespace GallaRio.Stubs;

/// <summary>
/// Stand-in for <c>PhotoshopComEngineFactory</c>: gives the switchable engine a <see cref="StandInPhotoshopEngine"/>
/// for each selection, so the App's processing path runs end to end without Photoshop.
/// </summary>
public sealed class StandInPhotoshopEngineFactory : IPhotoshopEngineFactory
{
    public IPhotoshopEngine Create(PhotoshopSelection selection) => new StandInPhotoshopEngine(selection);
}
