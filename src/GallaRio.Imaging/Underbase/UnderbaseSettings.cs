using GallaRio.Core.Devices;

namespace GallaRio.Imaging.Underbase;

/// <summary>
/// One spot's underbase values, with the DPI the job prints at and the DPI the preview renders at.
/// </summary>
public sealed record UnderbaseSettings(
    int Fuzziness,
    SpotModification Modification,
    int ModifyValuePx,
    int UnderWhitePercent,
    int UnderColorPercent,
    double JobDpi,
    double RenderDpi)
{
    /// <summary>The largest edge the preview contracts or expands by, in render pixels.</summary>
    public const int MaxEdgePx = 32;

    /// <summary>
    /// The contract/expand edge in render pixels: <see cref="ModifyValuePx"/> scaled from the job DPI to the
    /// render DPI, rounded, at most <see cref="MaxEdgePx"/>; 0 for <see cref="SpotModification.None"/>.
    /// </summary>
    public int EdgePx => Modification == SpotModification.None ? 0 : (int)Math.Min(MaxEdgePx, Math.Round(UnscaledEdge));

    /// <summary>True when the edge was cut down to <see cref="MaxEdgePx"/>.</summary>
    public bool IsTrapCapped => Modification != SpotModification.None && UnscaledEdge > MaxEdgePx;

    private double UnscaledEdge => ModifyValuePx * RenderDpi / JobDpi;
}
