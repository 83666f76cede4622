namespace GallaRio.App.Services;

public interface IFolderBrowseDialog
{
    /// <summary>Prompts for a single output folder. Returns the chosen folder or null on cancel.</summary>
    string? PickFolder();
}
