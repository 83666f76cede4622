using GallaRio.Core.Settings;

namespace GallaRio.App.Services;

public interface IUpdateSettingsStore
{
    /// <summary>Loads the persisted update preferences.</summary>
    UpdateSettings Load();

    /// <summary>
    /// Persists the preferences that Load returns.
    /// </summary>
    void Save(UpdateSettings updates);
}
