namespace GallaRio.App.Services;

/// <summary>
/// Returns a single path, or null when the user cancels.
/// </summary>
public interface IPdfOpenDialog
{
    /// <summary>Prompts the operator to choose one PDF. Returns the chosen path or null on cancel.</summary>
    string? PickPdf();
}
