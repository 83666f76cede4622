using System;
using System.Collections.Generic;
using GallaRio.Core.Storage;

namespace GallaRio.Core.Devices;

/// <summary>
/// Document holding every per-device setting: defaults, output, media, preview
/// tinting and spots.
/// </summary>
public sealed record DeviceProfile(
    int SchemaVersion,
    Guid Id,
    string Name,
    DeviceDefaults Defaults,
    DeviceOutput Output,
    DeviceMedia Media,
    DevicePreview Preview,
    IReadOnlyList<SpotDefinition> Spots) : IVersionedDocument
{
  /// <summary>Schema version written into new profiles.</summary>
  public const int CurrentSchemaVersion = 1;

  /// <summary>
  /// Default output file name template for new profiles.
  /// </summary>
  public const string DefaultFileNameTemplate = "{source}_{device}{spots}";

  /// <summary>Default check colour for the preview.</summary>
  public const string DefaultCheckColor = "#FF00FF";

  /// <summary>
  /// Repairs illegal <see cref="Defaults"/>: an out-of-range
  /// <see cref="DeviceDefaults.Dpi"/> is coerced to its fallback.
  /// Returns <c>this</c> when already valid.
  /// </summary>
  public DeviceProfile WithValidatedDpi()
  {
    // A null Defaults is left as it is, not repaired.
    if (Defaults is not null && !DeviceDefaults.IsValidDpi(Defaults.Dpi))
    {
      // Out-of-range values are replaced with 600 rather than clamped, so 50 and 3000 both become
      // 600. The `with` copies keep every other field.
      return this with { Defaults = Defaults with { Dpi = DeviceDefaults.CoerceDpi(Defaults.Dpi) } };
    }
    return this;
  }

  /// <summary>
  /// Repairs illegal <see cref="Media"/>: an out-of-range
  /// <see cref="DeviceMedia.PaperWidthMm"/> or
  /// <see cref="DeviceMedia.DesignDistanceMm"/> is coerced to its fallback.
  /// Returns <c>this</c> when already valid.
  /// </summary>
  public DeviceProfile WithValidatedMedia()
  {
    // A null Media is left as it is, not repaired.
    if (Media is null)
    {
      return this;
    }

    // Width and distance are checked separately so that only the invalid one is replaced. A width
    // of 0 becomes 580, while a distance of 0 is valid and kept.
    bool hasValidWidth = DeviceMedia.IsValidPaperWidth(Media.PaperWidthMm);
    bool hasValidDesignDistance = DeviceMedia.IsValidDesignDistance(Media.DesignDistanceMm);
    // Returning the same instance lets Repaired return this when nothing is illegal.
    if (hasValidWidth && hasValidDesignDistance)
    {
      return this;
    }

    // Coerce is reached here only for invalid values, so it always yields the fallback.
    return this with
    {
      Media = Media with
      {
        PaperWidthMm = hasValidWidth ? Media.PaperWidthMm : DeviceMedia.CoercePaperWidth(Media.PaperWidthMm),
        DesignDistanceMm = hasValidDesignDistance ? Media.DesignDistanceMm : DeviceMedia.CoerceDesignDistance(Media.DesignDistanceMm),
      },
    };
  }

  /// <summary>
  /// This profile repaired via <see cref="WithValidatedDpi"/> and
  /// <see cref="WithValidatedMedia"/>. Returns <c>this</c> when nothing is illegal.
  /// </summary>
  public DeviceProfile Repaired() => WithValidatedDpi().WithValidatedMedia();

  /// <summary>Factory used by the "new device" flow and tests.</summary>
  public static DeviceProfile CreateNew(string name) => new(
      SchemaVersion: CurrentSchemaVersion,
      Id: Guid.NewGuid(),
      Name: name,
      Defaults: new DeviceDefaults(
          PageNumber: 1,
          Dpi: DeviceDefaults.FallbackDpi,
          AntiAlias: true,
          AutoSave: false,
          RemoveTransparentPixels: false,
          TransparencyThreshold: DeviceDefaults.DefaultTransparencyThreshold),
      Output: new DeviceOutput(
          Folder: null,
          Format: OutputFormat.Tiff,
          FileNameTemplate: DefaultFileNameTemplate),
      Media: new DeviceMedia(DeviceMedia.FallbackPaperWidthMm, DeviceMedia.FallbackDesignDistanceMm),
      Preview: new DevicePreview(DefaultCheckColor),
      Spots: Array.Empty<SpotDefinition>());
}
