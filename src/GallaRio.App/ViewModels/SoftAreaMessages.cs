using GallaRio.Imaging;

namespace GallaRio.App.ViewModels;

/// <summary>
/// The soft-area wording the open window and the queue share, so both surfaces say the same thing and a wording
/// change lands once.
/// </summary>
internal static class SoftAreaMessages
{
    /// <summary>The open-window warning about semi-transparent areas.</summary>
    public static string Warning(AlphaCensus census) =>
        $"This artwork has semi-transparent areas (shadows, glows or faded edges), about {Percent(census.SoftFractionOfDesign)}"
        + " of the design. Consider Remove transparent pixels.";

    /// <summary>
    /// The "what would this threshold do" line beside the open window's threshold control.
    /// </summary>
    /// <remarks>
    /// Leads with the fraction of the artwork's soft area removed; the design share follows it.
    /// </remarks>
    public static string ThresholdEffect(AlphaCensus census, int threshold)
    {
        // Zero or a negative threshold is answered before any division, and no pixel counts are
        // needed.
        if (threshold <= 0) return "Threshold 0 removes nothing.";
        var removed = census.SoftPixelsBelow(threshold);
        // Example: a threshold that removes 300 of 1200 soft pixels in a 10000-pixel design reads
        // "about 25% of the semi-transparent areas (3% of the design)".
        var ofSoft = (double)removed / census.SoftPixels;
        // This uses the design as the base, not the soft area, so it is the smaller of the two
        // shares. Percent formats 0.0004 as "under 0.1%" and 0.1234 as "12.3%".
        var ofDesign = (double)removed / census.DesignPixels;
        return $"Threshold {threshold} removes about {Percent(ofSoft)} of the artwork's semi-transparent "
               + $"areas ({Percent(ofDesign)} of the design).";
    }

    /// <summary>The queue row's note on semi-transparent areas the device does not remove.</summary>
    public static string QueueNote(AlphaCensus census) =>
        "Semi-transparent areas: about " + Percent(census.SoftFractionOfDesign)
        + " of the design. This device does not remove them.";

    /// <summary>Below 0.1% a whole percent is misleading in both directions, so say which side.</summary>
    private static string Percent(double fraction) => fraction switch
    {
        <= 0 => "0%",
        < 0.001 => "under 0.1%",
        _ => $"{fraction * 100:0.#}%",
    };
}
