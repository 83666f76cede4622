/*
 * Shows the standard open and save dialogs for device JSON files; each method returns the chosen
 * full path, or null when the dialog is cancelled.
 */
using Microsoft.Win32;

namespace GallaRio.App.Services;

public sealed class DeviceFileDialog : IDeviceFileDialog
{
    private const string Filter = "GallaRio device files (*.json)|*.json|All files (*.*)|*.*";

    public string? PickImportPath()
    {
        // CheckFileExists makes the dialog refuse a typed name with no file behind it, so a
        // returned path named an existing file.
        var dialog = new OpenFileDialog
        {
            Title = "Import device",
            Filter = Filter,
            CheckFileExists = true,
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }

    public string? PickExportPath(string suggestedName)
    {
        var dialog = new SaveFileDialog
        {
            Title = "Export device",
            Filter = Filter,
            FileName = suggestedName,
        };

        return dialog.ShowDialog() == true ? dialog.FileName : null;
    }
}
