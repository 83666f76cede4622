/*
 * Immutable records hold the app's preview, update, history, layout and program-path settings;
 * only the preview record has range checks, which callers must run themselves because construction
 * accepts any values.
 */
using System.Collections.Generic;

namespace GallaRio.Core.Settings;

public sealed record PreviewSettings(int Dpi, int WidthPx, bool AutoFit, IReadOnlyList<PreviewPaneKind> VisiblePanes)
{
    public const int MinDpi = 50;
    public const int MaxDpi = 600;
    public const int MinWidthPx = 200;
    public const int MaxWidthPx = 2000;

    /// <summary>
    /// Both bounds are inclusive, so 50 and 600 pass while 49 and 601 fail; the width check follows
    /// the same rule with 200 and 2000.
    /// </summary>
    public static bool IsValidDpi(int dpi) => dpi >= MinDpi && dpi <= MaxDpi;
    public static bool IsValidWidth(int width) => width >= MinWidthPx && width <= MaxWidthPx;
}

public sealed record UpdateSettings(bool CheckOnStartup, string? SkippedVersion, string Channel);

public sealed record HistorySettings(int? RetentionMonths);

public sealed record LayoutSettings(string Shell, bool NavRailCollapsed = false);

public sealed record PhotoshopSettings(string? ManualProgId, string? ManualExecutablePath);
