using GallaRio.Core.Devices;
using GallaRio.Core.Jobs;
using GallaRio.Imaging;
using GallaRio.Photoshop;

namespace GallaRio.App.Services;

/// <summary>
/// Turns a <see cref="PrintJob"/> into the request Photoshop runs, and says when a device cannot take a job.
/// </summary>
public static class PrintJobMapper
{
    /// <summary>Null when the device can take a job; otherwise a sentence saying why not.</summary>
    public static string? Problem(DeviceProfile device)
    {
        var folder = device.Output?.Folder;
        if (string.IsNullOrWhiteSpace(folder))
            return $"The device '{device.Name}' has no output folder. Choose one in its settings under Devices.";
        if (!Directory.Exists(folder))
            return $"The output folder of the device '{device.Name}', '{folder}', does not exist. Create it, or choose another under Devices.";
        return null;
    }

    /// <summary>The request for <paramref name="job"/>, its output named from the device's template on <paramref name="processedOn"/>.</summary>
    public static PhotoshopRequest ToRequest(PrintJob job, DateTime processedOn)
    {
        var output = job.Device.Output;
        var spots = job.ProducedSpots;
        var fileName = OutputFileNameBuilder.Build(
                output.FileNameTemplate,
                job.SourcePdfPath,
                job.Device.Name,
                job.PageNumber,
                job.Dpi,
                processedOn,
                spots)
            + OutputFileNameBuilder.ExtensionFor(output.Format);

        return new PhotoshopRequest(
            PhotoshopRequest.CurrentSchema,
            job.SourcePdfPath,
            job.PageNumber,
            job.Dpi,
            job.AntiAlias,
            job.AutoSave,
            job.RemoveTransparentPixels && TransparencyRemoval.Removes(job.TransparencyThreshold) ? job.TransparencyThreshold : null,
            new PhotoshopOutput(output.Folder, fileName, output.Format),
            spots.Select(spot => new PhotoshopSpot(
                spot.Name,
                spot.Modification,
                spot.ModifyValuePx,
                spot.UnderWhitePercent,
                spot.UnderColorPercent,
                spot.Fuzziness)).ToList());
    }
}
