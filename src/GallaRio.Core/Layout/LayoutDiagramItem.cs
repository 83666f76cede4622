/*
 * Immutable record of one numbered item's millimetre position and width, plus a does-not-fit flag.
 */
namespace GallaRio.Core.Layout;

public sealed record LayoutDiagramItem(int Number, double PositionMm, double WidthMm, bool DoesNotFit);
