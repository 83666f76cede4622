namespace GallaRio.Core.Storage;

/// <summary>
/// Clears the data folder on uninstall or on a first run over earlier data, once the user agrees.
/// Everything cleared goes through <paramref name="sendToRecycleBin"/>.
/// </summary>
public sealed class DataFolderReset(StoragePaths paths, Action<string> sendToRecycleBin)
{
    /// <summary>Devices, history, settings and the licence file go, with the logs, when the user says yes.</summary>
    public void OfferOnUninstall(Func<bool> askDelete)
    {
        var found = Existing(paths.LicenceFile);
        if (found.Count > 0 && askDelete())
        {
            found.Add(paths.LogsDirectory);
            found.ForEach(Send);
        }
    }

    /// <summary>Devices, history and settings go when the user says yes; the licence file is always kept.</summary>
    public void OfferOnFirstRun(Func<bool> askClear)
    {
        var found = Existing();
        if (found.Count > 0 && askClear())
        {
            found.ForEach(Send);
        }
    }

    private List<string> Existing(params string[] extraFiles)
    {
        var found = new List<string>();
        if (Directory.Exists(paths.DevicesDirectory) && Directory.EnumerateFileSystemEntries(paths.DevicesDirectory).Any())
        {
            found.Add(paths.DevicesDirectory);
        }

        found.AddRange(new[] { paths.HistoryDatabase, paths.SettingsFile }.Concat(extraFiles).Where(File.Exists));
        return found;
    }

    private void Send(string path)
    {
        if (Directory.Exists(path) || File.Exists(path))
        {
            sendToRecycleBin(path);
        }
    }
}
