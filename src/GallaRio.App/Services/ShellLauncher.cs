using System.Diagnostics;

namespace GallaRio.App.Services;

public sealed class ShellLauncher : IShellLauncher
{
    public void Open(string path)
    {
        // UseShellExecute lets Windows pick the handler: Explorer for a folder, the default app for a file.
        Process.Start(new ProcessStartInfo(path) { UseShellExecute = true })?.Dispose();
    }
}
