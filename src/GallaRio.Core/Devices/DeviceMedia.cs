namespace GallaRio.Core.Devices;

/// <summary>
/// Per-device media parameters: the width of the media this device feeds and how
/// far the artwork sits from the viewer's eye.
/// </summary>
/// <param name="PaperWidthMm">
/// Media width in millimetres.
/// </param>
/// <param name="DesignDistanceMm">
/// How far the artwork sits from the viewer's eye, in millimetres.
/// </param>
public sealed record DeviceMedia(int PaperWidthMm, int DesignDistanceMm)
{
  /// <summary>Narrowest accepted media width.</summary>
  public const int MinPaperWidthMm = 1;

  /// <summary>Widest media this app models.</summary>
  public const int MaxPaperWidthMm = 5000;

  /// <summary>Closest accepted viewing distance.</summary>
  public const int MinDesignDistanceMm = 0;

  /// <summary>Farthest accepted viewing distance.</summary>
  public const int MaxDesignDistanceMm = 5000;

  /// <summary>Media width used when a profile carries an out-of-range value.</summary>
  public const int FallbackPaperWidthMm = 580;

  /// <summary>Viewing distance used when a profile carries an out-of-range value.</summary>
  public const int FallbackDesignDistanceMm = 8;

  /// <summary>Whether <paramref name="mm"/> is an accepted media width.</summary>
  public static bool IsValidPaperWidth(int mm) =>
    mm is >= MinPaperWidthMm and <= MaxPaperWidthMm;

  /// <summary>Whether <paramref name="mm"/> is an accepted viewing distance.</summary>
  public static bool IsValidDesignDistance(int mm) =>
    mm is >= MinDesignDistanceMm and <= MaxDesignDistanceMm;

  /// <summary><paramref name="mm"/> when valid, otherwise <see cref="FallbackPaperWidthMm"/>.</summary>
  public static int CoercePaperWidth(int mm) =>
    IsValidPaperWidth(mm) ? mm : FallbackPaperWidthMm;

  /// <summary><paramref name="mm"/> when valid, otherwise <see cref="FallbackDesignDistanceMm"/>.</summary>
  public static int CoerceDesignDistance(int mm) =>
    IsValidDesignDistance(mm) ? mm : FallbackDesignDistanceMm;
}
