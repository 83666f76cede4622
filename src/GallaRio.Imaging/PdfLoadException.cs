namespace GallaRio.Imaging;

/// <summary>A PDF that could not be opened: missing, not a PDF, password-protected or damaged.</summary>
public sealed class PdfLoadException(string message, Exception? inner = null) : Exception(message, inner);
