namespace GallaRio.Imaging;

/// <summary>How many pixels of an image have each alpha value.</summary>
public sealed class AlphaCensus
{
    private readonly long[] _histogram;

    private AlphaCensus(long[] histogram)
    {
        _histogram = histogram;
        for (int alpha = 1; alpha < 256; alpha++)
            DesignPixels += histogram[alpha];
        SoftPixels = DesignPixels - histogram[255];
    }

    /// <summary>The pixels that are not fully transparent.</summary>
    public long DesignPixels { get; }

    /// <summary>The pixels that are neither fully transparent nor fully opaque.</summary>
    public long SoftPixels { get; }

    /// <summary>True when the image has any soft pixel.</summary>
    public bool HasSoftPixels => SoftPixels > 0;

    /// <summary>The soft pixels' share of the design; 0 without design.</summary>
    public double SoftFractionOfDesign => DesignPixels == 0 ? 0 : (double)SoftPixels / DesignPixels;

    /// <summary>Counts the alpha of every pixel in <paramref name="buffer"/>.</summary>
    public static AlphaCensus Of(PixelBuffer buffer)
    {
        var histogram = new long[256];
        var pixels = buffer.Pixels;
        for (int i = 3; i < pixels.Length; i += 4)
            histogram[pixels[i]]++;
        return new AlphaCensus(histogram);
    }

    /// <summary>The pixels whose alpha is <paramref name="alpha"/> (0..255).</summary>
    public long PixelsAt(int alpha) => _histogram[alpha];

    /// <summary>The soft pixels less opaque than <paramref name="threshold"/>.</summary>
    public long SoftPixelsBelow(int threshold)
    {
        long count = 0;
        for (int alpha = 1; alpha < Math.Min(threshold, 255); alpha++)
            count += _histogram[alpha];
        return count;
    }
}
