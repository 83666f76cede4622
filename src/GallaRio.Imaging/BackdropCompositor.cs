namespace GallaRio.Imaging;

/// <summary>Shows artwork over a solid backdrop.</summary>
public static class BackdropCompositor
{
    /// <summary>The art over <paramref name="backdrop"/> by its alpha; the result is opaque.</summary>
    public static PixelBuffer Composite(PixelBuffer art, Rgb backdrop)
    {
        var result = PixelBuffer.Create(art.Width, art.Height);
        var src = art.Pixels;
        var dst = result.Pixels;
        for (int i = 0; i < src.Length; i += 4)
        {
            int a = src[i + 3];
            dst[i] = Blend(src[i], backdrop.B, a);
            dst[i + 1] = Blend(src[i + 1], backdrop.G, a);
            dst[i + 2] = Blend(src[i + 2], backdrop.R, a);
            dst[i + 3] = 255;
        }
        return result;
    }

    /// <summary>
    /// For art without alpha: a pixel whose red, green and blue are all at least <paramref name="threshold"/>
    /// shows <paramref name="backdrop"/>, any other keeps its colour; the result is opaque.
    /// </summary>
    public static PixelBuffer CompositeWithThresholdFallback(PixelBuffer art, Rgb backdrop, byte threshold)
    {
        var result = PixelBuffer.Create(art.Width, art.Height);
        var src = art.Pixels;
        var dst = result.Pixels;
        for (int i = 0; i < src.Length; i += 4)
        {
            bool background = src[i] >= threshold && src[i + 1] >= threshold && src[i + 2] >= threshold;
            dst[i] = background ? backdrop.B : src[i];
            dst[i + 1] = background ? backdrop.G : src[i + 1];
            dst[i + 2] = background ? backdrop.R : src[i + 2];
            dst[i + 3] = 255;
        }
        return result;
    }

    private static byte Blend(int art, int backdrop, int alpha) => (byte)(((art * alpha) + (backdrop * (255 - alpha)) + 127) / 255);
}
