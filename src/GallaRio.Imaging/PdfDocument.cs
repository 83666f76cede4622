namespace GallaRio.Imaging;

/// <summary>An open PDF, read through PDFium.</summary>
public sealed class PdfDocument : IDisposable
{
    private IntPtr _handle;

    private PdfDocument(IntPtr handle, int pageCount)
    {
        _handle = handle;
        PageCount = pageCount;
    }

    /// <summary>The number of pages.</summary>
    public int PageCount { get; }

    /// <summary>The PDFium document handle; the caller holds <see cref="PdfiumNative.Gate"/>.</summary>
    internal IntPtr Handle => _handle != IntPtr.Zero ? _handle : throw new ObjectDisposedException(nameof(PdfDocument));

    /// <summary>Opens the PDF at <paramref name="path"/>.</summary>
    /// <exception cref="PdfLoadException">The file is missing, not a PDF, password-protected or damaged.</exception>
    public static PdfDocument Open(string path)
    {
        lock (PdfiumNative.Gate)
        {
            PdfiumNative.EnsureInitialized();
            var handle = PdfiumNative.FPDF_LoadDocument(path, null);
            if (handle == IntPtr.Zero)
                throw new PdfLoadException($"'{path}' could not be opened: {Reason(PdfiumNative.FPDF_GetLastError())}.");
            return new PdfDocument(handle, PdfiumNative.FPDF_GetPageCount(handle));
        }
    }

    /// <summary>The size of the page at <paramref name="index"/> (zero-based).</summary>
    public PageSize GetPageSize(int index)
    {
        ArgumentOutOfRangeException.ThrowIfNegative(index);
        ArgumentOutOfRangeException.ThrowIfGreaterThanOrEqual(index, PageCount);
        lock (PdfiumNative.Gate)
        {
            if (PdfiumNative.FPDF_GetPageSizeByIndexF(Handle, index, out var size) == 0)
                throw new PdfLoadException($"The size of page {index + 1} could not be read.");
            return new PageSize(size.Width, size.Height);
        }
    }

    /// <summary>Closes the document.</summary>
    public void Dispose()
    {
        lock (PdfiumNative.Gate)
        {
            if (_handle == IntPtr.Zero)
                return;
            PdfiumNative.FPDF_CloseDocument(_handle);
            _handle = IntPtr.Zero;
        }
    }

    private static string Reason(uint error) => error switch
    {
        2 => "the file was not found or could not be read",
        3 => "it is not a PDF or it is damaged",
        4 => "it is protected by a password",
        5 => "its security scheme is not supported",
        6 => "a page could not be read",
        _ => "an unknown error occurred",
    };
}
