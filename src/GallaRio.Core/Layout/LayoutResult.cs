/*
 * Immutable layout summary: design count, millimetres used and missing, and coverage percentage.
 */
namespace GallaRio.Core.Layout;

public sealed record LayoutResult(
    int Designs,
    double UsedMm,
    double SpaceMissingMm,
    double CoveragePercent);
