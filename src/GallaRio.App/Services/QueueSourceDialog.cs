/*
 * Two pickers for filling the queue: a multi-select open dialog for existing PDFs that returns an
 * empty list on cancel, and a folder dialog that returns the folder path or null.
 */
using Microsoft.Win32;

namespace GallaRio.App.Services;

public sealed class QueueSourceDialog : IQueueSourceDialog
{
    public IReadOnlyList<string> PickPdfFiles()
    {
        var dialog = new OpenFileDialog
        {
            Title = "Add PDFs to the queue",
            Filter = "PDF files (*.pdf)|*.pdf",
            CheckFileExists = true,
            Multiselect = true,
        };

        // An empty list means the user cancelled.
        return dialog.ShowDialog() == true ? dialog.FileNames : [];
    }

    public string? PickFolder()
    {
        var dialog = new OpenFolderDialog { Title = "Add a folder of PDFs to the queue" };
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
