using GallaRio.Core.Devices;

namespace GallaRio.Imaging.Underbase;

/// <summary>Builds the white underbase a spot channel gets from the artwork.</summary>
public static class UnderbaseComposer
{
    /// <summary>
    /// The footprint is every pixel with alpha above 0. White pixels (footprint, red, green and blue all within
    /// <see cref="UnderbaseSettings.Fuzziness"/> % of 255) get under-white; the body (the footprint contracted or
    /// expanded by <see cref="UnderbaseSettings.EdgePx"/> with a square element) gets under-colour. Where both
    /// apply the higher value wins, so only the edge Contract removes keeps under-white alone.
    /// </summary>
    public static InkMap Compose(PixelBuffer art, UnderbaseSettings settings)
    {
        int width = art.Width, height = art.Height;
        var pixels = art.Pixels;
        int whiteFrom = 255 - (int)Math.Round(Math.Clamp(settings.Fuzziness, 0, 100) * 255 / 100.0);
        var footprint = new bool[width * height];
        var white = new bool[width * height];
        for (int p = 0; p < footprint.Length; p++)
        {
            int i = p * 4;
            footprint[p] = pixels[i + 3] > 0;
            white[p] = footprint[p] && pixels[i] >= whiteFrom && pixels[i + 1] >= whiteFrom && pixels[i + 2] >= whiteFrom;
        }

        var body = settings.Modification switch
        {
            SpotModification.Contract => Morph(footprint, width, height, settings.EdgePx, erode: true),
            SpotModification.Expand => Morph(footprint, width, height, settings.EdgePx, erode: false),
            _ => footprint,
        };

        byte underWhite = Ink(settings.UnderWhitePercent);
        byte underColor = Ink(settings.UnderColorPercent);
        var ink = new byte[width * height];
        for (int p = 0; p < ink.Length; p++)
            ink[p] = Math.Max(white[p] ? underWhite : (byte)0, body[p] ? underColor : (byte)0);
        return new InkMap(width, height, ink);
    }

    private static byte Ink(int percent) => (byte)Math.Round(Math.Clamp(percent, 0, 100) * 255 / 100.0);

    /// <summary>Erodes or dilates by a (2r+1)² square, as a row pass then a column pass; outside the image does not count.</summary>
    private static bool[] Morph(bool[] mask, int width, int height, int radius, bool erode)
    {
        if (radius <= 0)
            return mask;
        var rows = new bool[mask.Length];
        for (int y = 0; y < height; y++)
            Pass(mask, rows, y * width, 1, width, radius, erode);
        var result = new bool[mask.Length];
        for (int x = 0; x < width; x++)
            Pass(rows, result, x, width, height, radius, erode);
        return result;
    }

    /// <summary>One line of <paramref name="length"/> cells from <paramref name="start"/> in steps of
    /// <paramref name="step"/>: a cell is set when all (erode) or any (dilate) of its window is set.</summary>
    private static void Pass(bool[] source, bool[] target, int start, int step, int length, int radius, bool erode)
    {
        var prefix = new int[length + 1];
        for (int k = 0; k < length; k++)
            prefix[k + 1] = prefix[k] + (source[start + (k * step)] ? 1 : 0);
        for (int k = 0; k < length; k++)
        {
            int from = Math.Max(0, k - radius), to = Math.Min(length, k + radius + 1);
            int set = prefix[to] - prefix[from];
            target[start + (k * step)] = erode ? set == to - from : set > 0;
        }
    }
}
