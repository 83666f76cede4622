/*
 * Shows a folder picker for the output folder and returns its path, or null when cancelled.
 */
using GallaRio.App.ViewModels;
using Microsoft.Win32;

namespace GallaRio.App.Services;

public sealed class FolderBrowseDialog : IFolderBrowseDialog
{
    public string? PickFolder()
    {
        var dialog = new OpenFolderDialog { Title = "Choose an output folder" };
        return dialog.ShowDialog() == true ? dialog.FolderName : null;
    }
}
