using GallaRio.App.ViewModels;
using GallaRio.Core.Settings;

namespace GallaRio.App.Services;

public sealed class SettingsStoreUpdateSettings : IUpdateSettingsStore
{
    private readonly SettingsStore _store;

    public SettingsStoreUpdateSettings(SettingsStore store) => _store = store;

    public UpdateSettings Load() => _store.Load().Updates;

    public void Save(UpdateSettings updates)
    {
        // Read, replace this section, write. Everything else in the file is untouched.
        var settings = _store.Load();
        // Only Updates changes. The with-expression keeps every other section as loaded.
        _store.Save(settings with { Updates = updates });
    }
}
