namespace GallaRio.Imaging;

/// <summary>Clears the pixels that are less opaque than a threshold.</summary>
public static class TransparencyRemoval
{
    /// <summary>True when <paramref name="threshold"/> clears anything that is not already transparent.</summary>
    public static bool Removes(int threshold) => threshold is > 1 and <= 255;

    /// <summary>A copy of <paramref name="source"/> in which every pixel with alpha below
    /// <paramref name="threshold"/> is (0,0,0,0); the source is not changed.</summary>
    public static PixelBuffer Apply(PixelBuffer source, int threshold)
    {
        var result = PixelBuffer.Create(source.Width, source.Height);
        var pixels = result.Pixels;
        source.Pixels.CopyTo(pixels, 0);
        for (int i = 0; i < pixels.Length; i += 4)
        {
            if (pixels[i + 3] < threshold)
                Array.Clear(pixels, i, 4);
        }
        return result;
    }
}
