namespace GallaRio.App.Services;

/// <summary>
/// The two methods signal a cancel differently, by an empty list and by null.
/// </summary>
public interface IQueueSourceDialog
{
    /// <summary>PDF files chosen in one selection (empty on cancel).</summary>
    IReadOnlyList<string> PickPdfFiles();

    /// <summary>A single folder (null on cancel).</summary>
    string? PickFolder();
}
