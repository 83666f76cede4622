namespace GallaRio.Core.Settings;

/// <summary>
/// Which view the preview pane is showing.
/// </summary>
public enum PreviewPaneKind
{
    /// <summary>
    /// One of the views the preview pane can show.
    /// </summary>
    White,

    Check,

    Underbase,
}
