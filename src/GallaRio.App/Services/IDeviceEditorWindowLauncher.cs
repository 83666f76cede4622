using GallaRio.App.ViewModels;

namespace GallaRio.App.Services;

/// <summary>Opens the device editor as a wider window over the shell. Its own abstraction so the shell view can
/// be driven without opening a real window during tests.</summary>
public interface IDeviceEditorWindowLauncher
{
    /// <summary>
    /// Takes a view model that the caller has already built.
    /// </summary>
    void Open(DeviceEditorViewModel viewModel);
}
