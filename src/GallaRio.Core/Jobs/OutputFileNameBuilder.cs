/*
 * Turns an operator's naming template into a file name for one processed page. Build joins the
 * produced spots into one string, replaces every occurrence of each placeholder with its value,
 * then strips characters the platform forbids in file names. Placeholders lists the same tokens
 * with a description and example each. The extension comes from ExtensionFor, because Build adds
 * none.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using GallaRio.Core.Devices;

namespace GallaRio.Core.Jobs;

/// <summary>
/// Names the output file by substituting placeholders in a template such
/// as "{source}{spots}". The placeholders let an operator put the artwork
/// name, the device, the produced spots and the date into the file name.
/// </summary>
public static class OutputFileNameBuilder
{
    private const string SourceToken = "{source}";
    private const string DeviceToken = "{device}";
    private const string SpotsToken = "{spots}";
    private const string PageToken = "{page}";
    private const string DpiToken = "{dpi}";
    private const string DateToken = "{date}";

    private const string DateFormat = "ddMMyy";

    /// <summary>
    /// The placeholders in the order they should be handed to an operator
    /// picking one to insert.
    /// </summary>
    public static IReadOnlyList<FileNamePlaceholder> Placeholders { get; } =
    [
        new FileNamePlaceholder(SourceToken, "The PDF's file name, without .pdf", "artwork"),
        new FileNamePlaceholder(DeviceToken, "This device's name", "DTF 60cm"),
        new FileNamePlaceholder(SpotsToken, "Each spot that is output, as _name_underwhite_undercolour", "_Spot_1_60_40"),
        new FileNamePlaceholder(PageToken, "The page of the PDF that was processed", "1"),
        new FileNamePlaceholder(DpiToken, "The DPI it was processed at", "600"),
        new FileNamePlaceholder(DateToken, "The day it was processed, as day month year", "150926"),
    ];

    public static string Build(
        string template,
        string sourcePdfPath,
        string deviceName,
        int pageNumber,
        int dpi,
        DateTime processedOn,
        IEnumerable<SpotDefinition> producedSpots)
    {
        // Spots are appended in enumeration order, each as "_name_underwhite_undercolour": Spot_1
        // at 60 and 40 gives "_Spot_1_60_40". With no spots, {spots} becomes empty.
        var spotText = new StringBuilder();
        foreach (var spot in producedSpots)
        {
            spotText.Append(
                $"_{spot.Name}_{spot.UnderWhitePercent}_{spot.UnderColorPercent}");
        }

        // Replace is ordinal and case-sensitive, so "{Source}" is left as typed. Tokens are
        // replaced in this order, so text inserted earlier that contains a later token, such as a
        // device name "{page}", is replaced as well.
        var substituted = template
            .Replace(SourceToken, Path.GetFileNameWithoutExtension(sourcePdfPath))
            .Replace(DeviceToken, deviceName)
            .Replace(SpotsToken, spotText.ToString())
            .Replace(PageToken, pageNumber.ToString(CultureInfo.InvariantCulture))
            .Replace(DpiToken, dpi.ToString(CultureInfo.InvariantCulture))
            .Replace(DateToken, processedOn.ToString(DateFormat, CultureInfo.InvariantCulture));

        // Runs after substitution so characters coming from the PDF, device or spot names are also
        // removed.
        return Sanitise(substituted);
    }

    /// <summary>
    /// Every format other than Tiff gets ".pdf".
    /// </summary>
    public static string ExtensionFor(OutputFormat format) => format switch
    {
        OutputFormat.Tiff => ".tif",
        OutputFormat.Pdf => ".pdf",
        _ => ".pdf",
    };

    /// <summary>
    /// Forbidden characters are dropped, not replaced: "DTF/60" becomes "DTF60" where '/' is
    /// invalid. A name made only of such characters becomes empty.
    /// </summary>
    private static string Sanitise(string name)
    {
        var invalid = Path.GetInvalidFileNameChars();
        var cleaned = new StringBuilder(name.Length);
        foreach (var ch in name)
        {
            if (Array.IndexOf(invalid, ch) < 0)
            {
                cleaned.Append(ch);
            }
        }

        return cleaned.ToString();
    }
}
