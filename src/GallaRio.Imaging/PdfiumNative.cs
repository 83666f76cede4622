using System.Runtime.InteropServices;

namespace GallaRio.Imaging;

/// <summary>
/// The PDFium entry points GallaRio uses. PDFium is not thread-safe: every call is made while
/// holding <see cref="Gate"/>.
/// </summary>
internal static class PdfiumNative
{
    private const string Library = "pdfium";

    /// <summary>The one lock around every PDFium call.</summary>
    internal static readonly object Gate = new();

    private static bool _initialized;

    /// <summary>Set if annotations are to be rendered.</summary>
    internal const int FPDF_ANNOT = 0x01;

    [StructLayout(LayoutKind.Sequential)]
    internal struct FS_SIZEF
    {
        public float Width;
        public float Height;
    }

    /// <summary>Calls FPDF_InitLibrary the first time; the caller holds <see cref="Gate"/>.</summary>
    internal static void EnsureInitialized()
    {
        if (_initialized)
            return;
        FPDF_InitLibrary();
        _initialized = true;
    }

    [DllImport(Library)]
    private static extern void FPDF_InitLibrary();

    [DllImport(Library)]
    internal static extern IntPtr FPDF_LoadDocument([MarshalAs(UnmanagedType.LPUTF8Str)] string filePath, [MarshalAs(UnmanagedType.LPUTF8Str)] string? password);

    [DllImport(Library)]
    internal static extern uint FPDF_GetLastError(); // unsigned long: 32 bits on Windows, the low half on Linux

    [DllImport(Library)]
    internal static extern int FPDF_GetPageCount(IntPtr document);

    [DllImport(Library)]
    internal static extern int FPDF_GetPageSizeByIndexF(IntPtr document, int pageIndex, out FS_SIZEF size);

    [DllImport(Library)]
    internal static extern IntPtr FPDF_LoadPage(IntPtr document, int pageIndex);

    [DllImport(Library)]
    internal static extern IntPtr FPDFBitmap_Create(int width, int height, int alpha);

    [DllImport(Library)]
    internal static extern int FPDFBitmap_FillRect(IntPtr bitmap, int left, int top, int width, int height, uint color);

    [DllImport(Library)]
    internal static extern void FPDF_RenderPageBitmap(IntPtr bitmap, IntPtr page, int startX, int startY, int sizeX, int sizeY, int rotate, int flags);

    [DllImport(Library)]
    internal static extern IntPtr FPDFBitmap_GetBuffer(IntPtr bitmap);

    [DllImport(Library)]
    internal static extern int FPDFBitmap_GetStride(IntPtr bitmap);

    [DllImport(Library)]
    internal static extern void FPDFBitmap_Destroy(IntPtr bitmap);

    [DllImport(Library)]
    internal static extern void FPDF_ClosePage(IntPtr page);

    [DllImport(Library)]
    internal static extern void FPDF_CloseDocument(IntPtr document);
}
