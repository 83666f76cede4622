namespace GallaRio.App.ViewModels;

/// <summary>
/// Consulted by ConfirmClose while the window is closing.
/// </summary>
public interface ICloseGuard
{
    /// <summary>True when the view may close now, false to keep it open.</summary>
    bool ConfirmClose();
}
