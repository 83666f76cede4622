/*
 * Tests output file naming and the layout calculation. OutputFileNameBuilder.Build fills a name
 * template from the source path, device name, page, dpi, date and spot list, and ExtensionFor maps
 * an output format to a file extension. LayoutCalculator.Calculate works out how many designs fit
 * along the paper with a gap between them, and BuildDiagram turns that result into numbered
 * positions.
 */
using GallaRio.Core.Devices;
using GallaRio.Core.Jobs;
using GallaRio.Core.Layout;

namespace GallaRio.Tests.Core;

public sealed class OutputFileNameBuilderTests
{
    /// <summary>
    /// Only the name and the white and colour percentages vary between spots.
    /// </summary>
    private static SpotDefinition Spot(string name, int white, int colour) =>
        new(Guid.NewGuid(), name, true, true, SpotModification.None, 0, white, colour, 15);

    [Fact]
    public void EveryPlaceholderIsFilled()
    {
        // The source path yields its file name without the extension. The date is written as day,
        // month and two-digit year, and each spot appends _name_white_colour.
        var name = OutputFileNameBuilder.Build("{source}_{device}_p{page}_{dpi}_{date}{spots}", "/in/art work.pdf",
            "DTF 60cm", 2, 300, new DateTime(2026, 9, 15), [Spot("Spot_1", 60, 40), Spot("Gold", 100, 0)]);

        Assert.Equal("art work_DTF 60cm_p2_300_150926_Spot_1_60_40_Gold_100_0", name);
    }

    /// <summary>
    /// A '/' and a NUL character are dropped from the device name. Tokens match only in lower case,
    /// so {Source} stays literal, and an empty spot list adds nothing.
    /// </summary>
    [Theory]
    [InlineData("{device}", "DTF/60\0cm", "DTF60cm")]
    [InlineData("{Source}-{device}{spots}", "X", "{Source}-X")]
    public void InvalidCharactersAreStrippedAndTokensAreCaseSensitive(string template, string device, string expected) =>
        Assert.Equal(expected, OutputFileNameBuilder.Build(template, "a.pdf", device, 1, 600, DateTime.Today, []));

    /// <summary>
    /// A value outside the named formats falls back to ".pdf".
    /// </summary>
    [Theory]
    [InlineData(OutputFormat.Tiff, ".tif")]
    [InlineData(OutputFormat.Pdf, ".pdf")]
    [InlineData((OutputFormat)7, ".pdf")]
    public void ExtensionFor(OutputFormat format, string expected) =>
        Assert.Equal(expected, OutputFileNameBuilder.ExtensionFor(format));
}

public sealed class LayoutCalculatorTests
{
    /// <summary>
    /// For 1000 mm paper, 300 mm designs and a 10 mm gap, 3 designs use 3×300+2×10 = 920 mm and
    /// cover 900/1000 = 90 %. A fourth design would need 310 mm more but only 80 mm is left, so 230
    /// mm is missing. At 920 mm the paper is exactly full, a whole 310 mm is missing and coverage
    /// is 900/920. At 250 mm nothing fits and every value is 0.
    /// </summary>
    [Theory]
    [InlineData(1000, 300, 10, 3, 920, 230, 90)]
    [InlineData(920, 300, 10, 3, 920, 310, 97.826)]
    [InlineData(250, 300, 10, 0, 0, 0, 0)]
    public void Calculate(double paper, double design, double gap, int designs, double used, double missing, double percent)
    {
        var result = LayoutCalculator.Calculate(paper, design, gap);

        Assert.Equal(designs, result.Designs);
        Assert.Equal(used, result.UsedMm, 6);
        Assert.Equal(missing, result.SpaceMissingMm, 6);
        Assert.Equal(percent, result.CoveragePercent, 3);
    }

    /// <summary>
    /// A zero paper or design size and a negative gap each throw.
    /// </summary>
    [Theory]
    [InlineData(0, 300, 10)]
    [InlineData(1000, 0, 10)]
    [InlineData(1000, 300, -1)]
    public void RejectsNonPositiveSizesAndNegativeGap(double paper, double design, double gap) =>
        Assert.Throws<ArgumentOutOfRangeException>(() => LayoutCalculator.Calculate(paper, design, gap));

    /// <summary>
    /// Positions step by design plus gap, 310 mm. The last item is the first design that does not
    /// fit: at 930 mm its end passes 1000 mm, and on 250 mm paper the only item, at 0, already
    /// overflows.
    /// </summary>
    [Theory]
    [InlineData(1000, new[] { 0.0, 310, 620, 930 })]
    [InlineData(250, new[] { 0.0 })]
    public void DiagramPlacesEachDesignAndTheOneThatDoesNotFit(double paper, double[] positions)
    {
        var items = LayoutCalculator.BuildDiagram(300, 10, LayoutCalculator.Calculate(paper, 300, 10));

        // Items are numbered from 1.
        Assert.Equal(
            positions.Select((p, i) => new LayoutDiagramItem(i + 1, p, 300, DoesNotFit: i == positions.Length - 1)),
            items);
    }
}
