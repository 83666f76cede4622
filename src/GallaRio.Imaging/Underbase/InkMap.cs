namespace GallaRio.Imaging.Underbase;

/// <summary>A spot channel's ink per pixel: 0..255 for 0..100 %.</summary>
public sealed class InkMap
{
    private readonly byte[] _ink;

    internal InkMap(int width, int height, byte[] ink)
    {
        Width = width;
        Height = height;
        _ink = ink;
    }

    /// <summary>The width in pixels.</summary>
    public int Width { get; }

    /// <summary>The height in pixels.</summary>
    public int Height { get; }

    /// <summary>The ink at (<paramref name="x"/>, <paramref name="y"/>); y runs down.</summary>
    public byte this[int x, int y] => _ink[(y * Width) + x];
}
