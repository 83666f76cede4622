using System.Runtime.InteropServices;

namespace GallaRio.Imaging;

/// <summary>Renders PDF pages into <see cref="PixelBuffer"/>s.</summary>
public static class PdfPageRenderer
{
    /// <summary>The pixels <paramref name="points"/> span at <paramref name="dpi"/>; at least one.</summary>
    public static int PixelsFor(double points, double dpi) => Math.Max(1, (int)Math.Round(points * dpi / 72));

    /// <summary>
    /// Renders the page at <paramref name="pageIndex"/> (zero-based) at <paramref name="dpi"/> on a transparent
    /// background, annotations included.
    /// </summary>
    /// <exception cref="OutOfMemoryException">PDFium could not allocate the bitmap.</exception>
    public static PixelBuffer Render(PdfDocument document, int pageIndex, double dpi)
    {
        var size = document.GetPageSize(pageIndex);
        int width = PixelsFor(size.WidthPoints, dpi);
        int height = PixelsFor(size.HeightPoints, dpi);
        var result = PixelBuffer.Create(width, height);
        lock (PdfiumNative.Gate)
        {
            var page = PdfiumNative.FPDF_LoadPage(document.Handle, pageIndex);
            if (page == IntPtr.Zero)
                throw new PdfLoadException($"Page {pageIndex + 1} could not be loaded.");
            try
            {
                var bitmap = PdfiumNative.FPDFBitmap_Create(width, height, 1);
                if (bitmap == IntPtr.Zero)
                    throw new OutOfMemoryException($"A {width}×{height} page bitmap could not be allocated.");
                try
                {
                    PdfiumNative.FPDFBitmap_FillRect(bitmap, 0, 0, width, height, 0);
                    PdfiumNative.FPDF_RenderPageBitmap(bitmap, page, 0, 0, width, height, 0, PdfiumNative.FPDF_ANNOT);
                    // PDFium's BGRA is straight alpha, as PixelBuffer holds it; rows may be padded.
                    var buffer = PdfiumNative.FPDFBitmap_GetBuffer(bitmap);
                    int stride = PdfiumNative.FPDFBitmap_GetStride(bitmap);
                    for (int y = 0; y < height; y++)
                        Marshal.Copy(buffer + (y * stride), result.Pixels, y * result.Stride, result.Stride);
                }
                finally
                {
                    PdfiumNative.FPDFBitmap_Destroy(bitmap);
                }
            }
            finally
            {
                PdfiumNative.FPDF_ClosePage(page);
            }
        }
        return result;
    }
}
