namespace GallaRio.App.Services;

/// <summary>
/// Takes any path, and the operating system picks the handler.
/// </summary>
public interface IShellLauncher
{
    /// <summary>Opens the supplied path with the operating system's default handler.</summary>
    void Open(string path);
}
