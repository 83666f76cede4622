/*
 * Tests loading and saving the settings file in a temp data folder. Load always returns complete
 * settings and reports problems through its out warning instead of throwing, while Save returns
 * null on success or a message. A file written with a newer schemaVersion loads as defaults with a
 * warning and is never overwritten; a corrupt file is also replaced by defaults on load but gets
 * overwritten by the next save.
 */
using GallaRio.Core.Settings;

namespace GallaRio.Tests.Core;

public sealed class SettingsStoreTests : TempFolderTest
{
    [Fact]
    public void MissingFileGivesDefaultsWithoutWarning()
    {
        // With no file, Load returns the defaults, gives no warning and does not create the file.
        var settings = new SettingsStore(Paths).Load(out var warning);

        Assert.Null(warning);
        Assert.Equal(AppSettings.Default.Updates, settings.Updates);
        Assert.False(File.Exists(Paths.SettingsFile));
    }

    /// <summary>
    /// Malformed JSON, and a schemaVersion of 2 where at most 1 is understood.
    /// </summary>
    [Theory]
    [InlineData("{ not json", "could not be read")]
    [InlineData("""{ "schemaVersion": 2, "lastDeviceId": "x" }""", "newer version of GallaRio (settings format 2; this version understands up to 1)")]
    public void UnreadableFileGivesDefaultsWithWarningAndStaysOnDisk(string text, string expected)
    {
        File.WriteAllText(Paths.SettingsFile, text);

        var settings = new SettingsStore(Paths).Load(out var warning);

        Assert.Contains(expected, warning);
        Assert.Equal(AppSettings.Default.Layout, settings.Layout);
        // The unreadable file is left exactly as it was written.
        Assert.Equal(text, File.ReadAllText(Paths.SettingsFile));
    }

    [Theory]
    [InlineData("{ not json", false)]
    [InlineData("""{ "schemaVersion": 2 }""", true)]
    public void SaveReplacesACorruptFileButNeverANewerOne(string text, bool refused)
    {
        File.WriteAllText(Paths.SettingsFile, text);

        var message = new SettingsStore(Paths).Save(AppSettings.Default);

        // A refusal is recognised by its message text; a null result, meaning success, counts as
        // not refused.
        Assert.Equal(refused, message?.Contains("will not be overwritten") ?? false);
        // The corrupt file's text is replaced, while the newer file's text stays unchanged.
        Assert.Equal(refused, File.ReadAllText(Paths.SettingsFile) == text);
    }

    [Fact]
    public void SaveThenLoadRoundTrips()
    {
        // Every section differs from the defaults, so the round trip covers each one.
        var saved = AppSettings.Default with
        {
            LastDeviceId = Guid.NewGuid(),
            Preview = new PreviewSettings(300, 900, false, [PreviewPaneKind.Underbase, PreviewPaneKind.White]),
            History = new HistorySettings(6),
            Layout = new LayoutSettings("Compact", true),
            Photoshop = new PhotoshopSettings("Photoshop.Application.180", null),
        };
        var store = new SettingsStore(Paths);

        Assert.Null(store.Save(saved));
        var loaded = store.Load(out var warning);

        Assert.Null(warning);
        // The pane list is compared element by element first. The whole record is then compared
        // with the loaded list swapped in, so that comparison does not depend on how the list type
        // implements equality.
        Assert.Equal(saved.Preview.VisiblePanes, loaded.Preview.VisiblePanes);
        Assert.Equal(saved with { Preview = saved.Preview with { VisiblePanes = loaded.Preview.VisiblePanes } }, loaded);
        // No .tmp file is left beside the settings file after a save.
        Assert.False(File.Exists(Paths.SettingsFile + ".tmp"));
    }

    [Fact]
    public void LoadFillsSectionsTheFileLeavesOut()
    {
        // Only part of the preview section is present, and every other section is missing.
        File.WriteAllText(Paths.SettingsFile, """{ "schemaVersion": 1, "preview": { "dpi": 300, "widthPx": 900 } }""");

        var loaded = new SettingsStore(Paths).Load(out var warning);

        Assert.Null(warning);
        Assert.Equal((300, 900), (loaded.Preview.Dpi, loaded.Preview.WidthPx));
        // Fields missing inside a section take their default values.
        Assert.Equal(AppSettings.Default.Preview.VisiblePanes, loaded.Preview.VisiblePanes);
        // Missing sections take the defaults, and the optional section stays null.
        Assert.Equal(
            (AppSettings.Default.Updates, AppSettings.Default.History, AppSettings.Default.Layout, (PhotoshopSettings?)null),
            (loaded.Updates, loaded.History, loaded.Layout, loaded.Photoshop));
    }
}
