using GallaRio.App.ViewModels;
using GallaRio.App.Views;
using Wpf = System.Windows;

namespace GallaRio.App.Services;

public sealed class SettingsWindowLauncher : ISettingsWindowLauncher
{
    public void OpenPhotoshopSettings(PhotoshopSettingsViewModel viewModel)
        => ShowOwned(new PhotoshopSettingsWindow { DataContext = viewModel });

    public void OpenLicence(LicenceViewModel viewModel)
        => ShowOwned(new LicenceWindow { DataContext = viewModel });

    private static void ShowOwned(Wpf.Window window)
    {
        // Owned by the main window, when there is one; without it the window opens unowned.
        var owner = Wpf.Application.Current?.MainWindow;
        if (owner != null && owner != window) window.Owner = owner;

        // Blocks until the window closes.
        window.ShowDialog();
    }
}
