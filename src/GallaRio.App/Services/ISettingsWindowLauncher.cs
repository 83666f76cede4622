using GallaRio.App.ViewModels;

namespace GallaRio.App.Services;

/// <summary>Opens a dismissable settings window over the shell. Its own abstraction so the shell view can be driven without
/// opening a real window during tests.</summary>
public interface ISettingsWindowLauncher
{
    /// <summary>
    /// Each settings window receives its view model from the caller.
    /// </summary>
    void OpenPhotoshopSettings(PhotoshopSettingsViewModel viewModel);

    void OpenLicence(LicenceViewModel viewModel);
}
