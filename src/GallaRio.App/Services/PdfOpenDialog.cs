/*
 * Shows a file-open dialog limited to existing .pdf files and returns the chosen path, or null
 * when cancelled.
 */
using Microsoft.Win32;

namespace GallaRio.App.Services;

public sealed class PdfOpenDialog : IPdfOpenDialog
{
    public string? PickPdf()
    {
        var dialog = new OpenFileDialog
        {
            Title = "Open PDF",
            Filter = "PDF files (*.pdf)|*.pdf",
            CheckFileExists = true,
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
