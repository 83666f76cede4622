namespace GallaRio.App.Services;

/// <summary>
/// Returns null when the operator cancels.
/// </summary>
public interface IPhotoshopBrowseDialog
{
    /// <summary>The chosen file, or null on cancel.</summary>
    string? PickExecutable();
}
