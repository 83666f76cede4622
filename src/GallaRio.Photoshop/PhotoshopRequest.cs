using GallaRio.Core.Devices;

namespace GallaRio.Photoshop;

/// <summary>
/// One job as Photoshop gets it; serialised with <c>JsonStore.Options</c> into the script and into the history.
/// </summary>
public sealed record PhotoshopRequest(
    int Schema,
    string SourcePdfPath,
    int PageNumber,
    int Dpi,
    bool AntiAlias,
    bool AutoSave,
    int? RemovalThreshold,
    PhotoshopOutput Output,
    IReadOnlyList<PhotoshopSpot> Spots)
{
    public const int CurrentSchema = 1;
}

/// <summary>Where and as what the result is saved.</summary>
public sealed record PhotoshopOutput(string Folder, string FileName, OutputFormat Format);

/// <summary>One spot channel to make, filled by the underbase rule.</summary>
public sealed record PhotoshopSpot(
    string Name,
    SpotModification Modification,
    int ModifyValuePx,
    int UnderWhitePercent,
    int UnderColorPercent,
    int Fuzziness);
