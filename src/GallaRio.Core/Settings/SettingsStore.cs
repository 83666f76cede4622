using GallaRio.Core.Storage;

namespace GallaRio.Core.Settings;

/// <summary>Reads and writes <see cref="AppSettings"/> through the core's atomic, versioned JSON
/// store.</summary>
public sealed class SettingsStore
{
    private readonly StoragePaths paths;

    public SettingsStore(StoragePaths paths) => this.paths = paths;

    /// <summary>
    /// Loads settings, never throwing. A missing file is expected and silent. A corrupt file or a
    /// newer format is recoverable: GallaRio runs on its built-in defaults and the file is left
    /// untouched on disk.
    /// </summary>
    /// <param name="warning">
    /// A message for the launch dialog, or <c>null</c> when nothing went wrong. Read and parse
    /// failures degrade to defaults here rather than bubbling up from application start.
    /// </param>
    public AppSettings Load(out string? warning)
    {
        warning = null;
        try
        {
            // Format version 1 is the highest this build reads. A missing file yields null and
            // falls back to the defaults, and both paths pass through Normalised before use.
            return (JsonStore.Read<AppSettings>(paths.SettingsFile, AppSettings.CurrentSchemaVersion) ?? AppSettings.Default).Normalised();
        }
        catch (FutureSchemaException ex)
        {
            warning = DowngradeWarning(ex);
            // Nothing is written here, so the newer file stays on disk for the newer version to
            // read again.
            return AppSettings.Default;
        }
        catch (Exception ex) when (ex is CorruptDocumentException or IOException or UnauthorizedAccessException)
        {
            // Only read and parse failures are caught. Any other exception still propagates to the
            // caller.
            warning = $"Your settings could not be read, so GallaRio started with its defaults: {ex.Message}";
            return AppSettings.Default;
        }
    }

    /// <summary>Convenience overload for callers that only want the settings.</summary>
    public AppSettings Load() => Load(out _);

    /// <summary>
    /// Saves settings atomically and returns <c>null</c> on success, or a user-facing message when
    /// the write could not complete (disk full, permission denied). The caller shows the message and
    /// carries on with the just-entered value in memory.
    /// </summary>
    public string? Save(AppSettings settings)
    {
        // Never overwrite a file a NEWER GallaRio has already saved. Checked on every save, so an
        // unchanged value saved again can never clobber a newer file either.
        if (NewerFileOnDisk() is { } guard)
        {
            // The guard message is returned in place of a save error, so the caller shows it the
            // same way.
            return guard;
        }

        try
        {
            // Reached only when the file is missing, readable at version 1, or unreadable. A newer
            // file never gets here.
            JsonStore.Write(paths.SettingsFile, settings);
            return null;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
        {
            return $"Your settings could not be saved to '{paths.SettingsFile}': {ex.Message} " +
                "GallaRio keeps working, but this change will not be remembered next time.";
        }
    }

    /// <summary>
    /// Returns the downgrade-lock warning when the settings file holds a NEWER format, <c>null</c>
    /// when the save may proceed (missing, readable, or corrupt — a corrupt file is replaced).
    /// </summary>
    private string? NewerFileOnDisk()
    {
        try
        {
            // The returned settings are discarded. This read exists only to find out which
            // exception, if any, the file raises.
            JsonStore.Read<AppSettings>(paths.SettingsFile, AppSettings.CurrentSchemaVersion);
            return null;
        }
        catch (FutureSchemaException ex)
        {
            // Uses the same text as Load, so the launch warning and a refused save read alike.
            return DowngradeWarning(ex);
        }
        catch (Exception ex) when (ex is CorruptDocumentException or IOException or UnauthorizedAccessException)
        {
            return null; // nothing valid to protect; the save proceeds and replaces it
        }
    }

    private static string DowngradeWarning(FutureSchemaException ex) =>
        $"Your settings were saved by a newer version of GallaRio (settings format {ex.Found}; this " +
        $"version understands up to {ex.Supported}), so GallaRio is running on its built-in " +
        "defaults. That file has been left exactly as it is and will not be overwritten, so your " +
        "settings come back as soon as you run the newer version again.";
}
