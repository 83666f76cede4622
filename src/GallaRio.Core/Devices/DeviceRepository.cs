using System.IO;
using System.Text.Json.Serialization;
using GallaRio.Core.Storage;

namespace GallaRio.Core.Devices;

/// <summary>
/// The device catalogue, stored as one JSON file per device profile.
/// </summary>
public sealed class DeviceRepository
{
    private readonly StoragePaths _paths;

    public DeviceRepository(StoragePaths paths)
    {
        _paths = paths;
    }

    /// <summary>
    /// The file name comes only from the id, so saving a device under an id that already has a file
    /// replaces that profile.
    /// </summary>
    private string PathFor(Guid id) => Path.Combine(_paths.DevicesDirectory, $"{id}.json");

    /// <summary>
    /// Every device in the catalogue, ordered by name. Profiles that cannot be
    /// used are left out of this list, with the reason reported through
    /// <paramref name="warnings"/> so the caller can tell the user why one is
    /// missing. Each profile is repaired before it is checked, so a value the
    /// repair can bring back into range does not cost the whole profile.
    /// </summary>
    public IReadOnlyList<DeviceProfile> List() => List(out _);

    /// <param name="warnings">
    /// One line per profile that exists but could not be loaded or used, and one
    /// for a folder that could not be read at all — so a missing printer is
    /// <em>explained</em>, never silent. A repaired value is announced here too,
    /// comparing what was stored with what is used.
    /// </param>
    public IReadOnlyList<DeviceProfile> List(out IReadOnlyList<string> warnings)
    {
        var issues = new List<string>();
        var found = new List<DeviceProfile>();

        var profileFiles = new List<string>();
        // A missing folder means no profiles yet and gives an empty list with no warning; only a
        // folder that exists but cannot be read, or a file at that path, is reported.
        if (Directory.Exists(_paths.DevicesDirectory))
        {
            try
            {
                profileFiles.AddRange(Directory.EnumerateFiles(_paths.DevicesDirectory, "*.json"));
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                issues.Add($"Your device profiles could not be listed: the folder '{_paths.DevicesDirectory}' " +
                           $"could not be read ({ex.Message}). No printers are available until that is fixed.");
            }
        }
        else if (File.Exists(_paths.DevicesDirectory))
        {
            issues.Add($"Your device profiles could not be listed: '{_paths.DevicesDirectory}' is a file, not " +
                       $"a folder. No printers are available until that is fixed.");
        }

        foreach (var profilePath in profileFiles)
        {
            var fileName = Path.GetFileName(profilePath);
            try
            {
                var stored = JsonStore.Read<DeviceProfile>(profilePath);
                if (stored is null)
                {
                    // A null read names no profile and has nothing to explain, so it is skipped
                    // without a warning line.
                    continue;
                }

                // Repair runs before validation, so an out-of-range DPI, paper width or design
                // distance that repair can fix does not get the profile skipped.
                var repaired = stored.Repaired();
                var check = DeviceImportValidator.Validate(repaired);
                if (!check.IsValid)
                {
                    issues.Add($"Skipped device profile '{fileName}': {string.Join(" ", check.Problems)}");
                    continue;
                }

                // A repaired value is a quiet change, so say what changed.
                issues.AddRange(DescribeRepairs(fileName, stored, repaired));
                found.Add(repaired);
            }
            catch (Exception ex) when (ex is IOException or UnauthorizedAccessException)
            {
                issues.Add($"Skipped device profile '{fileName}': the file could not be read ({ex.Message}).");
            }
            catch (CorruptDocumentException ex)
            {
                issues.Add($"Skipped device profile '{fileName}': {ex.Message}");
            }
            catch (FutureSchemaException ex)
            {
                issues.Add($"Skipped device profile '{fileName}': {ex.Message}");
            }
        }

        warnings = issues;
        // Sorting happens after loading, so the name order does not depend on the order in which
        // the folder lists its files.
        return found
            .OrderBy(d => d.Name, StringComparer.CurrentCultureIgnoreCase)
            .ToList();
    }

    /// <summary>
    /// The device named by <paramref name="id"/>, if it exists and is usable.
    /// </summary>
    public DeviceProfile? Find(Guid id)
    {
        DeviceProfile? found;
        try
        {
            // Find reports no reasons: an unreadable, corrupt or newer-schema file, a null read
            // and an invalid profile all give null, so the caller cannot tell them apart.
            found = JsonStore.Read<DeviceProfile>(PathFor(id));
        }
        catch (Exception ex) when (ex is CorruptDocumentException or FutureSchemaException
            or IOException or UnauthorizedAccessException)
        {
            return null;
        }

        if (found is null)
        {
            return null;
        }

        var repaired = found.Repaired();
        // This is the same repair-then-validate rule as List, so Find returns a device only when
        // List would include it.
        return DeviceImportValidator.Validate(repaired).IsValid ? repaired : null;
    }

    /// <summary>Says, one line at a time, what repair changed from the stored profile.</summary>
    private static IEnumerable<string> DescribeRepairs(string fileName, DeviceProfile stored, DeviceProfile repaired)
    {
        var which = $"device profile '{fileName}' ({repaired.Name})";

        var storedDefaults = stored.Defaults;
        // A null Defaults or Media in the stored profile is not compared, so it never produces a
        // repair line.
        if (storedDefaults is not null && storedDefaults.Dpi != repaired.Defaults.Dpi)
        {
            yield return $"Repaired {which}: its DPI of {storedDefaults.Dpi} is outside " +
                         $"{DeviceDefaults.MinDpi}–{DeviceDefaults.MaxDpi}, so " +
                         $"{repaired.Defaults.Dpi} is used instead.";
        }

        var storedMedia = stored.Media;
        if (storedMedia is not null)
        {
            if (storedMedia.PaperWidthMm != repaired.Media.PaperWidthMm)
            {
                yield return $"Repaired {which}: its paper width of {storedMedia.PaperWidthMm} mm is outside " +
                             $"{DeviceMedia.MinPaperWidthMm}–{DeviceMedia.MaxPaperWidthMm} mm, so " +
                             $"{repaired.Media.PaperWidthMm} mm is used instead.";
            }

            if (storedMedia.DesignDistanceMm != repaired.Media.DesignDistanceMm)
            {
                yield return $"Repaired {which}: its design distance of {storedMedia.DesignDistanceMm} mm is " +
                             $"outside {DeviceMedia.MinDesignDistanceMm}–{DeviceMedia.MaxDesignDistanceMm} mm, " +
                             $"so {repaired.Media.DesignDistanceMm} mm is used instead.";
            }
        }
    }

    /// <summary>Whether a device with this id exists.</summary>
    public bool Exists(Guid id) => File.Exists(PathFor(id));

    /// <summary>
    /// Saves a device in its repaired form, so a saved profile reopens with the
    /// same values it is used with.
    /// </summary>
    public void Save(DeviceProfile device) => JsonStore.Write(PathFor(device.Id), device.Repaired());

    /// <summary>Deletes a device. Silent if it does not exist.</summary>
    public void Delete(Guid id)
    {
        var path = PathFor(id);
        if (File.Exists(path))
        {
            File.Delete(path);
        }
    }
}
