/*
 * Versioned settings record with a built-in default; Normalised fills null sub-settings from that
 * default.
 */
using GallaRio.Core.Storage;

namespace GallaRio.Core.Settings;

public sealed record AppSettings(
    int SchemaVersion,
    Guid? LastDeviceId,
    PreviewSettings Preview,
    UpdateSettings Updates,
    HistorySettings History,
    LayoutSettings Layout,
    PhotoshopSettings? Photoshop = null) : IVersionedDocument
{
    public const int CurrentSchemaVersion = 1;

    /// <summary>
    /// Each read builds a new instance; Photoshop stays null here.
    /// </summary>
    public static AppSettings Default => new(
        SchemaVersion: CurrentSchemaVersion,
        LastDeviceId: null,
        Preview: new PreviewSettings(150, 800, true, [PreviewPaneKind.White, PreviewPaneKind.Check, PreviewPaneKind.Underbase]),
        Updates: new UpdateSettings(true, null, "stable"),
        History: new HistorySettings(null),
        Layout: new LayoutSettings("Default", false),
        null);

    /// <summary>
    /// Null sub-settings take the matching Default part; SchemaVersion, LastDeviceId and a null
    /// Photoshop are left unchanged.
    /// </summary>
    public AppSettings Normalised() => this with
    {
        Preview = NormalisedPreview(),
        Updates = Updates ?? Default.Updates,
        History = History ?? Default.History,
        Layout = Layout ?? Default.Layout
    };

    /// <summary>
    /// A null Preview becomes the whole default; a Preview lacking only VisiblePanes keeps its
    /// other values and gets the default pane list.
    /// </summary>
    private PreviewSettings NormalisedPreview() => Preview is null
        ? Default.Preview
        : Preview.VisiblePanes is null
            ? Preview with { VisiblePanes = Default.Preview.VisiblePanes }
            : Preview;
}
