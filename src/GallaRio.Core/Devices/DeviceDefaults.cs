using System;

namespace GallaRio.Core.Devices;

/// <summary>
/// Per-device defaults that can be overridden per job at submission time.
/// </summary>
/// <param name="PageNumber">
/// 1-based page selector. Multi-page formats (PDF) honour this; single-page
/// formats (PNG/JPEG) ignore it.
/// </param>
/// <param name="Dpi">
/// Output resolution in dots per inch, between <see cref="MinDpi"/> and <see cref="MaxDpi"/>.
/// </param>
/// <param name="AntiAlias">
/// When <see langword="true"/>, the rasteriser enables its antialias pass.
/// </param>
/// <param name="AutoSave">
/// When <see langword="true"/>, the output is saved without first asking the operator.
/// </param>
/// <param name="RemoveTransparentPixels">
/// When <see langword="true"/>, pixels whose alpha sample is below
/// <paramref name="TransparencyThreshold"/> are written fully transparent.
/// </param>
/// <param name="TransparencyThreshold">
/// Cut-off used with <paramref name="RemoveTransparentPixels"/>, 0-255: the higher,
/// the harder the keying. Defaults to 255, where a sample is knocked out unless it
/// is fully opaque.
/// </param>
public sealed record DeviceDefaults(
  int PageNumber,
  int Dpi,
  bool AntiAlias,
  bool AutoSave,
  bool RemoveTransparentPixels = false,
  int TransparencyThreshold = DeviceDefaults.DefaultTransparencyThreshold)
{
  /// <summary>Lowest meaningful transparency threshold: nothing is knocked out.</summary>
  public const int MinTransparencyThreshold = 0;

  /// <summary>Highest meaningful transparency threshold: only fully-opaque pixels are kept.</summary>
  public const int MaxTransparencyThreshold = 255;

  /// <summary>Stock default transparency threshold.</summary>
  public const int DefaultTransparencyThreshold = 255;

  /// <summary>Whether <paramref name="threshold"/> is a value the device model accepts.</summary>
  public static bool IsValidTransparencyThreshold(int threshold) =>
    threshold is >= MinTransparencyThreshold and <= MaxTransparencyThreshold;

  /// <summary>
  /// Clamps an out-of-range transparency threshold into the valid 0-255 range.
  /// </summary>
  public static int ClampTransparencyThreshold(int threshold) =>
    Math.Clamp(threshold, MinTransparencyThreshold, MaxTransparencyThreshold);

  /// <summary>
  /// Lowest meaningful rasterisation resolution. 72 dpi matches the PDF user-space
  /// scale (one user unit = one pixel), so anything below it upscales the source.
  /// </summary>
  public const int MinDpi = 72;

  /// <summary>
  /// Highest meaningful rasterisation resolution.
  /// </summary>
  public const int MaxDpi = 2880;

  /// <summary>
  /// Fallback resolution when a profile carries an out-of-range value.
  /// </summary>
  public const int FallbackDpi = 600;

  /// <summary>Whether <paramref name="dpi"/> is a value the rasteriser accepts.</summary>
  public static bool IsValidDpi(int dpi) => dpi is >= MinDpi and <= MaxDpi;

  /// <summary><paramref name="dpi"/> when valid, otherwise <see cref="FallbackDpi"/>.</summary>
  public static int CoerceDpi(int dpi) => IsValidDpi(dpi) ? dpi : FallbackDpi;
}
