/*
 * Tests the pixel rules on PixelBuffer. AlphaCensus counts pixels by alpha, TransparencyRemoval
 * clears pixels below an alpha threshold, and BackdropCompositor flattens art onto a solid colour.
 * Row builds a one-row buffer and is reused by UnderbaseTests.
 */
using GallaRio.Imaging;

namespace GallaRio.Tests.Imaging;

public sealed class PixelRulesTests
{
    internal static PixelBuffer Row(params (byte R, byte G, byte B, byte A)[] pixels)
    {
        // Width equals the number of pixels; the height is 1.
        var buffer = PixelBuffer.Create(pixels.Length, 1);
        for (int x = 0; x < pixels.Length; x++)
            buffer[x, 0] = pixels[x];
        return buffer;
    }

    [Fact]
    public void Census_counts_design_soft_and_below_threshold()
    {
        // Alphas 0, 50, 200 and 255. Design pixels have a nonzero alpha (3 of them); soft pixels
        // lie strictly between 0 and 255 (2 of them).
        var census = AlphaCensus.Of(Row((0, 0, 0, 0), (9, 9, 9, 50), (9, 9, 9, 200), (9, 9, 9, 255)));

        Assert.Equal(1, census.PixelsAt(0));
        Assert.Equal(1, census.PixelsAt(50));
        Assert.Equal((3L, 2L), (census.DesignPixels, census.SoftPixels));
        // 2 soft pixels out of 3 design pixels.
        Assert.Equal(2d / 3, census.SoftFractionOfDesign, 6);
        Assert.Equal(1, census.SoftPixelsBelow(200)); // strictly below
        Assert.Equal(2, census.SoftPixelsBelow(256)); // opaque pixels are never soft
        Assert.Equal(0, census.SoftPixelsBelow(1));
    }

    [Fact]
    public void Census_without_design_has_no_soft_fraction()
    {
        // A new buffer is fully transparent, so all 6 pixels have alpha 0 and the soft fraction is
        // 0 rather than a division by zero.
        var census = AlphaCensus.Of(PixelBuffer.Create(3, 2));

        Assert.Equal(6, census.PixelsAt(0));
        Assert.Equal(0, census.SoftFractionOfDesign);
        Assert.False(census.HasSoftPixels);
    }

    /// <summary>
    /// Only thresholds from 2 through 255 count as removing something.
    /// </summary>
    [Theory]
    [InlineData(1, false)]
    [InlineData(2, true)]
    [InlineData(255, true)]
    [InlineData(256, false)]
    public void Removes_only_thresholds_that_clear_something(int threshold, bool removes) =>
        Assert.Equal(removes, TransparencyRemoval.Removes(threshold));

    [Fact]
    public void Apply_clears_pixels_below_the_threshold_in_a_copy()
    {
        var source = Row((10, 20, 30, 100), (10, 20, 30, 150));

        // With threshold 150, alpha 100 is cleared to all zeros while alpha 150 is kept, so the
        // comparison is strict.
        var cleaned = TransparencyRemoval.Apply(source, 150);

        Assert.Equal(((byte)0, (byte)0, (byte)0, (byte)0), cleaned[0, 0]);
        Assert.Equal(((byte)10, (byte)20, (byte)30, (byte)150), cleaned[1, 0]);
        // The source is unchanged; Apply returns a new buffer.
        Assert.Equal(((byte)10, (byte)20, (byte)30, (byte)100), source[0, 0]);
    }

    [Fact]
    public void Composite_blends_art_over_the_backdrop_by_alpha()
    {
        // Red at alpha 128 over green: R = 255 × 128/255 = 128 and G = 255 × 127/255 = 127. A
        // fully transparent pixel shows pure green.
        var result = BackdropCompositor.Composite(Row((255, 0, 0, 128), (0, 0, 0, 0)), Rgb.Parse("#00FF00"));

        Assert.Equal(((byte)128, (byte)127, (byte)0, (byte)255), result[0, 0]);
        Assert.Equal(((byte)0, (byte)255, (byte)0, (byte)255), result[1, 0]);
        Assert.False(result.HasAnyTransparency());
    }

    [Fact]
    public void Threshold_fallback_shows_the_backdrop_where_the_art_is_near_white()
    {
        var flat = Row((255, 255, 255, 255), (250, 251, 252, 255), (249, 255, 255, 255), (10, 20, 30, 255));

        // Threshold 250: a pixel whose every channel is at least 250 becomes the backdrop. The 249
        // red channel keeps its pixel, and dark art is untouched.
        var result = BackdropCompositor.CompositeWithThresholdFallback(flat, Rgb.Magenta, 250);

        Assert.Equal(((byte)255, (byte)0, (byte)255, (byte)255), result[0, 0]);
        Assert.Equal(((byte)255, (byte)0, (byte)255, (byte)255), result[1, 0]);
        Assert.Equal(((byte)249, (byte)255, (byte)255, (byte)255), result[2, 0]);
        Assert.Equal(((byte)10, (byte)20, (byte)30, (byte)255), result[3, 0]);
    }
}
