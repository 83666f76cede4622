namespace GallaRio.Imaging;

/// <summary>A BGRA image with straight (not premultiplied) alpha: what WPF's Bgra32 takes.</summary>
public sealed class PixelBuffer
{
    private PixelBuffer(int width, int height)
    {
        Width = width;
        Height = height;
        Pixels = new byte[Stride * height];
    }

    /// <summary>The width in pixels.</summary>
    public int Width { get; }

    /// <summary>The height in pixels.</summary>
    public int Height { get; }

    /// <summary>The bytes per row.</summary>
    public int Stride => Width * 4;

    /// <summary>The pixels, row by row, four bytes each: blue, green, red, alpha.</summary>
    public byte[] Pixels { get; }

    /// <summary>A fully transparent buffer.</summary>
    public static PixelBuffer Create(int width, int height) => new(width, height);

    /// <summary>The pixel at (<paramref name="x"/>, <paramref name="y"/>); y runs down.</summary>
    public (byte R, byte G, byte B, byte A) this[int x, int y]
    {
        get
        {
            int i = Offset(x, y);
            return (Pixels[i + 2], Pixels[i + 1], Pixels[i], Pixels[i + 3]);
        }
        set
        {
            int i = Offset(x, y);
            Pixels[i] = value.B;
            Pixels[i + 1] = value.G;
            Pixels[i + 2] = value.R;
            Pixels[i + 3] = value.A;
        }
    }

    /// <summary>True when any pixel is less than fully opaque.</summary>
    public bool HasAnyTransparency()
    {
        for (int i = 3; i < Pixels.Length; i += 4)
        {
            if (Pixels[i] < 255)
                return true;
        }
        return false;
    }

    private int Offset(int x, int y)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(x);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(x, Width);
        return (y * Stride) + (x * 4);
    }
}
