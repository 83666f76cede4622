namespace GallaRio.App.ViewModels;

/// <summary>
/// Implemented by a surface that can ask to be closed.
/// </summary>
public interface ICloseRequestSource
{
    /// <summary>
    /// Raised when the surface wants its host to close it.
    /// </summary>
    event EventHandler CloseRequested;
}
