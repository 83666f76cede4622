/*
 * A record describing the PDF page, DPI and device profile for one print job.
 */
using GallaRio.Core.Devices;
namespace GallaRio.Core.Jobs;
public sealed record PrintJob(
    string SourcePdfPath,
    int PageNumber,
    int Dpi,
    bool AntiAlias,
    bool AutoSave,
    DeviceProfile Device,
    bool RemoveTransparentPixels = false,
    int TransparencyThreshold = DeviceDefaults.DefaultTransparencyThreshold)
{
    /// <summary>
    /// Builds a new list of the device's produced spots on every access.
    /// </summary>
    public IReadOnlyList<SpotDefinition> ProducedSpots =>
        Device.Spots.Where(s => s.IsProduced).ToList();
}
