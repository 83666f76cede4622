// STAND-IN: this file is a plain stand-in for Adobe Photoshop, which cannot run here.
// It makes no image: it writes the request's JSON as the output file and names the request's spots as its channels.

using System.Text.Json;
using GallaRio.Core.Storage;
using GallaRio.Photoshop;

namespace GallaRio.Stubs;

/// <summary>
/// Stand-in for Photoshop: fails at stage <c>open</c> when the source PDF is missing; otherwise writes the request's
/// JSON at Output.Folder/FileName and answers Succeeded with that path and the spot names as Channels.
/// </summary>
public sealed class StandInPhotoshopEngine(PhotoshopSelection selection) : IPhotoshopEngine
{
    public PhotoshopInstallation? Installation => selection.Installation;

    public async Task<PhotoshopResponse> ProcessAsync(PhotoshopRequest request, CancellationToken ct)
    {
        if (!File.Exists(request.SourcePdfPath))
        {
            return new PhotoshopResponse(false, null, [], "open", $"The source PDF {request.SourcePdfPath} does not exist.");
        }

        var outputPath = Path.Combine(request.Output.Folder, request.Output.FileName);
        await File.WriteAllTextAsync(outputPath, JsonSerializer.Serialize(request, JsonStore.Options), ct);
        return new PhotoshopResponse(true, outputPath, request.Spots.Select(s => s.Name).ToList(), null, null);
    }
}
