namespace GallaRio.Imaging;

/// <summary>A page's size in PDF points (1/72 inch).</summary>
public readonly record struct PageSize(double WidthPoints, double HeightPoints)
{
    /// <summary>The width in millimetres.</summary>
    public double WidthMm => WidthPoints * 25.4 / 72;

    /// <summary>The height in millimetres.</summary>
    public double HeightMm => HeightPoints * 25.4 / 72;
}
