using System.Globalization;

namespace GallaRio.Imaging;

/// <summary>An opaque colour.</summary>
public readonly record struct Rgb(byte R, byte G, byte B)
{
    /// <summary>#FFFFFF.</summary>
    public static Rgb White => new(255, 255, 255);

    /// <summary>#FF00FF, the default check colour.</summary>
    public static Rgb Magenta => new(255, 0, 255);

    /// <summary>Reads "#RRGGBB".</summary>
    /// <exception cref="FormatException">The text is not "#RRGGBB".</exception>
    public static Rgb Parse(string hex)
    {
        if (hex is not { Length: 7 } || hex[0] != '#'
            || !int.TryParse(hex.AsSpan(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var value))
            throw new FormatException($"'{hex}' is not a colour in the form #RRGGBB.");
        return new Rgb((byte)(value >> 16), (byte)(value >> 8), (byte)value);
    }
}
