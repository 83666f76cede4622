using System;
using System.Windows;
using System.Windows.Media;
using GallaRio.Imaging;

namespace GallaRio.App.Views;

/// <summary>
/// A value histogram of the alpha channel with a marker at the threshold.
/// Bars below the threshold are drawn in the removed color, the rest in the
/// kept color. Everything is drawn in pixel space: no axes, labels, or
/// gridlines.
/// </summary>
public sealed class AlphaHistogram : FrameworkElement
{
    public const double PlotWidth = 254d;
    public const double PlotHeight = 56d;
    private const double MarkerOverhang = 4D;

    public static readonly DependencyProperty CensusProperty =
        DependencyProperty.Register(nameof(Census), typeof(AlphaCensus), typeof(AlphaHistogram),
            new FrameworkPropertyMetadata(default(AlphaCensus), FrameworkPropertyMetadataOptions.AffectsRender));

    // The threshold value, or null when none is set.
    public static readonly DependencyProperty ThresholdProperty =
        DependencyProperty.Register(nameof(Threshold), typeof(int?), typeof(AlphaHistogram),
            new FrameworkPropertyMetadata(default(int?), FrameworkPropertyMetadataOptions.AffectsRender));

    // Brushes are literal colors, frozen once.
    public static readonly Brush KeptBrush = Frozen(0x2A, 0x78, 0xD6);
    public static readonly Brush RemovedBrush = Frozen(0xEB, 0x68, 0x34);
    private static readonly Brush BaselineBrush = Frozen(0xB8, 0xB8, 0xC0);
    private static readonly Brush ThresholdBrush = Frozen(0x3A, 0x3A, 0x44);

    public AlphaCensus? Census
    {
        get => (AlphaCensus?)GetValue(CensusProperty);
        set => SetValue(CensusProperty, value);
    }

    public int? Threshold
    {
        get => (int?)GetValue(ThresholdProperty);
        set => SetValue(ThresholdProperty, value);
    }

    public AlphaHistogram()
    {
        // Snapping and rounding keep the one-pixel bars and marker on whole device pixels.
        SnapsToDevicePixels = true;
        UseLayoutRounding = true;
    }

    protected override Size MeasureOverride(Size availableSize) =>
        new Size(PlotWidth, PlotHeight + MarkerOverhang + 1d);

    protected override void OnRender(DrawingContext dc)
    {
        // The bars sit on y = 60 (56 plus the 4 overhang), and the one-pixel baseline below them
        // is why the measured height is 61.
        double bottom = PlotHeight + MarkerOverhang;
        dc.DrawRectangle(BaselineBrush, null, new Rect(0d, bottom, PlotWidth, 1d));

        // threshold marker, clamped into the plot
        if (Threshold is { } threshold && threshold is > 1 and <= 255)
            dc.DrawRectangle(ThresholdBrush, null, new Rect(Math.Min(threshold - 1, PlotWidth - 1d), 0d, 1d, bottom));

        var census = Census;
        if (census is null) return;

        // linear scale against the tallest bin, with a two pixel minimum so
        // small bins stay visible
        long max = 0L;
        // Only bins 1 to 254 are scanned and drawn. Bin b fills the one-pixel column at x = b - 1,
        // so the 254 columns exactly span PlotWidth and bins 0 and 255 never appear.
        for (int bin = 1; bin <= PlotWidth; bin++)
            max = Math.Max(max, census.PixelsAt(bin));
        // With every drawn bin empty, only the baseline and marker show, and the division below
        // never sees a zero max.
        if (max == 0L) return;

        for (int bin = 1; bin <= PlotWidth; bin++)
        {
            long pixels = census.PixelsAt(bin);
            if (pixels == 0L) continue;

            // Example: 10 pixels against a max of 1000 gives 10 * 56 / 1000 = 0.56, which rounds
            // to 1 and is raised to 2. The tallest bin is always exactly PlotHeight.
            double height = Math.Max(2d, Math.Round(pixels * PlotHeight / max));
            // A bin strictly below the threshold counts as removed. With no threshold, every bar
            // is kept.
            bool removed = Threshold is { } t && bin < t;

            dc.DrawRectangle(removed ? RemovedBrush : KeptBrush, null,
                new Rect(bin - 1, bottom - height, 1d, height));
        }
    }

    private static SolidColorBrush Frozen(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        // Frozen brushes are read-only and can be shared by every instance from these static
        // fields.
        brush.Freeze();
        return brush;
    }
}
