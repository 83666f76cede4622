/*
 * Renders a generated PDF and checks page size, pixel size and how alpha is kept; also checks that
 * Open reports a missing or non-PDF file with PdfLoadException. Each test gets its own temp
 * folder, which Dispose deletes.
 */
using GallaRio.Imaging;

namespace GallaRio.Tests.Imaging;

public sealed class PdfRenderingTests : IDisposable
{
    private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

    public PdfRenderingTests() => Directory.CreateDirectory(_folder);

    public void Dispose() => Directory.Delete(_folder, recursive: true);

    [Fact]
    public void Opens_and_renders_a_page_with_straight_alpha()
    {
        // A two-page document whose pages are 200 by 100.
        var path = TestPdf.Write(Path.Combine(_folder, "art.pdf"), 200, 100, pages: 2);
        using var document = PdfDocument.Open(path);

        var size = document.GetPageSize(0);
        // At 144 dpi each size doubles: 200 × 144 / 72 = 400 px wide and 200 px high.
        var buffer = PdfPageRenderer.Render(document, 0, 144);

        Assert.Equal(2, document.PageCount);
        Assert.Equal(new PageSize(200, 100), size);
        // 200 / 72 × 25.4 = 70.556 mm, and 100 gives 35.278 mm.
        Assert.Equal(70.556, size.WidthMm, 3);
        Assert.Equal(35.278, size.HeightMm, 3);
        Assert.Equal((PdfPageRenderer.PixelsFor(200, 144), PdfPageRenderer.PixelsFor(100, 144)), (buffer.Width, buffer.Height));
        Assert.Equal((400, 200), (buffer.Width, buffer.Height));
        Assert.Equal(0, buffer[5, 5].A);
        Assert.Equal(0, buffer[200, 100].A); // between the rectangles
        // Inside the opaque red rectangle.
        Assert.Equal(((byte)255, (byte)0, (byte)0, (byte)255), buffer[100, 100]);
        var soft = buffer[300, 100];
        Assert.Equal(((byte)0, (byte)0, (byte)255), (soft.R, soft.G, soft.B)); // straight, not premultiplied
        // The soft blue keeps its full colour, and its alpha sits near half, within rounding.
        Assert.InRange(soft.A, 126, 129);
        var census = AlphaCensus.Of(buffer);
        Assert.True(census.DesignPixels > 0);
        Assert.True(census.HasSoftPixels);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void Open_throws_PdfLoadException_for_a_missing_or_non_pdf_file(bool writeText)
    {
        var path = Path.Combine(_folder, "art.pdf");
        if (writeText)
            File.WriteAllText(path, "not a PDF at all");

        var e = Assert.Throws<PdfLoadException>(() => PdfDocument.Open(path));

        // The message tells the two cases apart.
        Assert.Contains(writeText ? "not a PDF" : "not found", e.Message);
    }
}
