/*
 * Asks the operator to locate Photoshop.exe in an open dialog whose filter matches only that file
 * name, and returns its path or null on cancel.
 */
using Microsoft.Win32;

namespace GallaRio.App.Services;

public sealed class PhotoshopBrowseDialog : IPhotoshopBrowseDialog
{
    public string? PickExecutable()
    {
        var dialog = new OpenFileDialog
        {
            Title = "Choose Photoshop",
            Filter = "Photoshop (Photoshop.exe)|Photoshop.exe",
            CheckFileExists = true,
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
