/*
 * Checks an imported device profile and reports every problem found, not just the first.
 * ValidateJson deserializes with the shared JsonStore options and turns a parse exception or a
 * null result into a single-message failure. Otherwise it hands the profile to Validate, which
 * checks each section on its own and adds one message per broken rule. A missing section adds one
 * message, and its inner checks are skipped. An empty error list becomes ValidationResult.Ok().
 */
using System.Text.Json;
using System.Text.RegularExpressions;
using GallaRio.Core.Storage;

namespace GallaRio.Core.Devices;

/// <summary>
/// Validates a device profile file before it is copied into the device library, so printer operators
/// who import profiles themselves get actionable feedback instead of a runtime failure later.
/// </summary>
public static partial class DeviceImportValidator
{
    /// <summary>
    /// The profile is returned even when validation fails, and is null only when parsing did not
    /// produce one.
    /// </summary>
    public static (ValidationResult Result, DeviceProfile? Profile) ValidateJson(string json)
    {
        DeviceProfile? profile;
        try
        {
            profile = JsonSerializer.Deserialize<DeviceProfile>(json, JsonStore.Options);
        }
        catch (JsonException e)
        {
            return (ValidationResult.Failed(["The file is not valid JSON: " + e.Message]), null);
        }

        // The JSON literal null deserializes to null rather than throwing, so it is caught here.
        if (profile is null)
            return (ValidationResult.Failed(["The file is empty."]), null);

        return (Validate(profile), profile);
    }

    /// <summary>
    /// Convenience overload for callers that only need the verdict; the parsed profile is
    /// discarded.
    /// </summary>
    public static ValidationResult Validate(string json) => ValidateJson(json).Result;

    public static ValidationResult Validate(DeviceProfile profile)
    {
        var errors = new List<string>();

        // Accepted range is 1 through CurrentSchemaVersion inclusive, so 0 and anything newer than
        // this build are rejected.
        if (profile.SchemaVersion is < 1 or > DeviceProfile.CurrentSchemaVersion)
            errors.Add($"Schema version {profile.SchemaVersion} is not supported by this version of GallaRio.");

        if (string.IsNullOrWhiteSpace(profile.Name))
            errors.Add("The profile has no device name.");

        if (profile.Id == Guid.Empty)
            errors.Add("The profile has no device id.");

        if (profile.Defaults is null)
        {
            errors.Add("The profile has no default job settings.");
        }
        else
        {
            if (!DeviceDefaults.IsValidDpi(profile.Defaults.Dpi))
                errors.Add($"DPI must be between {DeviceDefaults.MinDpi} and {DeviceDefaults.MaxDpi} " +
                           $"(was {profile.Defaults.Dpi}).");

            if (profile.Defaults.PageNumber < 1)
                errors.Add($"Page number must be 1 or greater (was {profile.Defaults.PageNumber}).");

            if (!DeviceDefaults.IsValidTransparencyThreshold(profile.Defaults.TransparencyThreshold))
                errors.Add($"Transparency threshold must be between {DeviceDefaults.MinTransparencyThreshold} " +
                           $"and {DeviceDefaults.MaxTransparencyThreshold} (was {profile.Defaults.TransparencyThreshold}).");
        }

        if (profile.Output is null)
            errors.Add("The profile has no output settings.");
        else if (!Enum.IsDefined(profile.Output.Format))
            errors.Add($"'{profile.Output.Format}' is not a supported output format.");

        if (profile.Media is null)
        {
            errors.Add("The profile has no media settings.");
        }
        else
        {
            if (!DeviceMedia.IsValidPaperWidth(profile.Media.PaperWidthMm))
                errors.Add($"Paper width must be between {DeviceMedia.MinPaperWidthMm} and " +
                           $"{DeviceMedia.MaxPaperWidthMm} mm (was {profile.Media.PaperWidthMm}).");

            if (!DeviceMedia.IsValidDesignDistance(profile.Media.DesignDistanceMm))
                errors.Add($"Design distance must be between {DeviceMedia.MinDesignDistanceMm} and " +
                           $"{DeviceMedia.MaxDesignDistanceMm} mm (was {profile.Media.DesignDistanceMm}).");
        }

        if (profile.Preview is null)
            errors.Add("The profile has no preview settings.");
        else if (profile.Preview.CheckColor is null || !CheckColorPattern().IsMatch(profile.Preview.CheckColor))
            errors.Add($"'{profile.Preview.CheckColor}' is not a #RRGGBB colour.");

        if (profile.Spots is null)
        {
            errors.Add("The profile has no spot colour list.");
        }
        else
        {
            // HashSet.Add returns false on a repeat, so three spots sharing one id produce two
            // errors, not three.
            var seenIds = new HashSet<Guid>();
            foreach (var spot in profile.Spots)
            {
                if (spot is null)
                {
                    errors.Add("The profile has a spot colour entry with no data.");
                    // Skipping null entries keeps the member reads below from throwing.
                    continue;
                }

                if (!seenIds.Add(spot.Id))
                    errors.Add($"'{spot.Name}' duplicates another spot's id ({spot.Id}).");

                if (!Enum.IsDefined(spot.Modification))
                    errors.Add($"'{spot.Name}' has an unrecognised modification value.");

                // Both bounds are inclusive: 100 passes and 101 fails.
                if (spot.UnderWhitePercent is < 0 or > 100)
                    errors.Add($"'{spot.Name}' under-white percent must be 0-100 (was {spot.UnderWhitePercent}).");

                if (spot.UnderColorPercent is < 0 or > 100)
                    errors.Add($"'{spot.Name}' under-colour percent must be 0-100 (was {spot.UnderColorPercent}).");

                if (spot.ModifyValuePx < 0)
                    errors.Add($"'{spot.Name}' modify value cannot be negative (was {spot.ModifyValuePx}).");
            }
        }

        return errors.Count == 0 ? ValidationResult.Ok() : new ValidationResult(false, errors);
    }

    /// <summary>
    /// Anchored at both ends: "#ff00AA" matches, while "#fff", "ff00aa" and "#ff00aa0" do not.
    /// </summary>
    [GeneratedRegex("^#[0-9A-Fa-f]{6}$")]
    private static partial Regex CheckColorPattern();
}
