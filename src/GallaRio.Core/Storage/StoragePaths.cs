namespace GallaRio.Core.Storage;

/// <summary>Where GallaRio keeps its data: devices, settings, history, licence and logs under one root.</summary>
public sealed class StoragePaths(string root)
{
    public string Root { get; } = root;

    public string DevicesDirectory => Path.Combine(Root, "devices");

    public string SettingsFile => Path.Combine(Root, "settings.json");

    public string HistoryDatabase => Path.Combine(Root, "history.db");

    public string LicenceFile => Path.Combine(Root, "licence.lic");

    public string LogsDirectory => Path.Combine(Root, "logs");

    public void EnsureCreated()
    {
        Directory.CreateDirectory(Root);
        Directory.CreateDirectory(DevicesDirectory);
        Directory.CreateDirectory(LogsDirectory);
    }

    /// <summary>The root is GALLARIO_DATA_DIR when set and not blank, else GallaRio under local application data.</summary>
    public static StoragePaths FromEnvironment(IReadOnlyDictionary<string, string> environment, string localApplicationData) =>
        new(environment.TryGetValue("GALLARIO_DATA_DIR", out var dir) && !string.IsNullOrWhiteSpace(dir)
            ? dir
            : Path.Combine(localApplicationData, "GallaRio"));
}
