/*
 * Opens the device editor as a modal window bound to the given view model, and returns only once
 * that window closes.
 */
using GallaRio.App.ViewModels;
using GallaRio.App.Views;
using Wpf = System.Windows;

namespace GallaRio.App.Services;

public sealed class DeviceEditorWindowLauncher : IDeviceEditorWindowLauncher
{
    public void Open(DeviceEditorViewModel viewModel)
    {
        var window = new DeviceEditorWindow { DataContext = viewModel };

        // Owned by the main window, when there is one.
        var owner = Wpf.Application.Current?.MainWindow;
        // The window is only just created, so the second check rarely matters; with no main window
        // it opens unowned.
        if (owner != null && owner != window) window.Owner = owner;

        window.ShowDialog();
    }
}
