namespace GallaRio.Core.Layout;

/// <summary>
/// Pure calculator for how many identical designs fit across a paper roll.
/// </summary>
/// <remarks>
/// Everything in this class is deterministic and free of I/O and UI types.
/// <para>
/// Process, applied once per design axis, never mixing axes: <b>Z</b> = design dimension + roll
/// gap; <b>N</b> = floor((paper width + roll gap) / Z). The "+ roll gap" in the numerator allows
/// for the last design needing no trailing gap.
/// </para>
/// <para>
/// Outputs: the design count, the footprint of the designs with the gaps between them
/// (N × Z − gap), the remaining length measure max(0, Z − (paper width − footprint)), and the
/// share of the paper width covered by the designs alone, in percent.
/// </para>
/// </remarks>
public static class LayoutCalculator
{
    /// <summary>Calculates the layout for one axis: paper width against one design dimension.</summary>
    /// <param name="paperWidthMm">Paper width; must be positive.</param>
    /// <param name="designDimensionMm">The design width or height — never mixed within one calculation.</param>
    /// <param name="gapMm">Roll gap; must not be negative.</param>
    public static LayoutResult Calculate(double paperWidthMm, double designDimensionMm, double gapMm)
    {
        // A positive design dimension keeps z above zero, so the division below never divides by
        // zero.
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(designDimensionMm);
        ArgumentOutOfRangeException.ThrowIfNegative(gapMm);
        ArgumentOutOfRangeException.ThrowIfNegativeOrZero(paperWidthMm);

        double z = designDimensionMm + gapMm;

        // The last design needs no trailing gap, so one gap is added to the paper width before
        // dividing by the per-design step.
        int count = (int)Math.Floor((paperWidthMm + gapMm) / z);
        // Zero only when the design alone is wider than the paper. All other outputs are then
        // reported as zero.
        if (count <= 0)
        {
            return new LayoutResult(0, 0.0, 0.0, 0.0);
        }

        // Printed footprint: designs plus the gaps BETWEEN them on their own axis, never a
        // trailing gap.
        double designsMm = (count * z) - gapMm;
        // Example: 310 − (1000 − 920) = 230 mm. This is clamped at zero so the result is never
        // negative.
        double spaceMissingMm = Math.Max(0.0, z - (paperWidthMm - designsMm));
        // Gaps are excluded here. Example: 3 × 300 / 1000 × 100 = 90 %.
        double designPercent = (count * designDimensionMm / paperWidthMm) * 100.0;
        return new LayoutResult(count, designsMm, spaceMissingMm, designPercent);
    }

    /// <summary>
    /// Calculates both axes for a design defined by width AND height: the first result uses the
    /// design width, the second the design height.
    /// </summary>
    public static (LayoutResult Width, LayoutResult Height) CalculateBoth(
        double paperWidthMm,
        double designWidthMm,
        double designHeightMm,
        double gapMm)
    {
        return (Calculate(paperWidthMm, designWidthMm, gapMm), Calculate(paperWidthMm, designHeightMm, gapMm));
    }

    /// <summary>
    /// Builds the logical placement model for ONE axis. Design 1 starts at exactly 0 mm and each
    /// following design N starts at (N − 1) × (design dimension + gap). A final gap item, numbered
    /// one past the last design, starts where the next design would. Rendering is the caller's
    /// concern; this model only describes the logical layout.
    /// </summary>
    public static IReadOnlyList<LayoutDiagramItem> BuildDiagram(
        double designDimensionMm,
        double gapMm,
        LayoutResult result)
    {
        double step = designDimensionMm + gapMm;
        // One extra slot is reserved for the trailing gap item.
        List<LayoutDiagramItem> items = new(result.Designs + 1);
        for (int i = 0; i < result.Designs; i++)
        {
            // Numbering is 1-based while positions start at 0 mm. Example: step 310 places the
            // designs at 0, 310 and 620.
            items.Add(new LayoutDiagramItem(i + 1, i * step, designDimensionMm, DoesNotFit: false));
        }

        // The gap item is always added, even when there are no designs, and it carries the design
        // dimension as its length.
        items.Add(new LayoutDiagramItem(result.Designs + 1, result.Designs * step, designDimensionMm, DoesNotFit: true));

        return items;
    }
}
