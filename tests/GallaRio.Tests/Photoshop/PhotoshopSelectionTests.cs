using GallaRio.Photoshop;

namespace GallaRio.Tests.Photoshop;

public class PhotoshopSelectionTests
{
    private const string Ps2024 = @"C:\Adobe\Photoshop 2024\Photoshop.exe";
    private const string Cs6 = @"C:\Adobe\Photoshop CS6\Photoshop.exe";
    private const string Portable = @"D:\Portable\Photoshop.exe";

    private sealed class Registry(params PhotoshopCandidate[] registered) : IPhotoshopRegistry
    {
        public IReadOnlyList<PhotoshopCandidate> RegisteredApplications() => registered;
    }

    /// <summary>Like Windows, file names match whatever their case.</summary>
    private sealed class Files(params string[] existing) : IFileSystemProbe
    {
        public bool FileExists(string path) => existing.Contains(path, StringComparer.OrdinalIgnoreCase);
    }

    private static PhotoshopLocator Installed() => new(
        new Registry(
            new PhotoshopCandidate("Photoshop.Application", "Photoshop", Ps2024),
            new PhotoshopCandidate("Photoshop.Application.60", "Photoshop CS6", Cs6),
            new PhotoshopCandidate("Photoshop.Application.70", "Photoshop CC", @"C:\Adobe\Removed\Photoshop.exe"),
            new PhotoshopCandidate("Photoshop.Application.180", "Photoshop 2024", Ps2024)),
        new Files(Ps2024, Cs6, Portable));

    [Fact]
    public void Detects_installed_versions_newest_first_and_selects_the_newest()
    {
        var locator = Installed();

        Assert.Equal(
            ["Photoshop.Application.180", "Photoshop.Application.60", "Photoshop.Application"],
            locator.FindAllCandidates().Select(c => c.ProgId));
        Assert.Equal(
            new PhotoshopSelection(new PhotoshopInstallation("Photoshop.Application.180", Ps2024, "Photoshop 2024"), false, false, null),
            PhotoshopSelection.Resolve(locator, null, null));
    }

    [Theory]
    [InlineData("Photoshop.Application.60", null, "Photoshop.Application.60", false, false)]
    [InlineData("Photoshop.Application.70", null, "Photoshop.Application.180", false, true)]
    [InlineData(null, @"c:\adobe\photoshop cs6\PHOTOSHOP.EXE", "Photoshop.Application.60", false, false)]
    [InlineData(null, Portable, "Photoshop.Application", true, false)]
    [InlineData(null, @"E:\Gone\Photoshop.exe", "Photoshop.Application.180", false, true)]
    public void Resolve_manual_choices(string? progId, string? executable, string expectedProgId, bool mayFail, bool discarded)
    {
        var selection = PhotoshopSelection.Resolve(Installed(), progId, executable);

        Assert.Equal(expectedProgId, selection.Installation?.ProgId);
        Assert.Equal(mayFail, selection.AutomationMayFail);
        Assert.Equal(discarded, selection.ManualSelectionWasDiscarded);
        Assert.Equal(mayFail, selection.Guidance is not null);
    }

    [Fact]
    public void Resolve_without_any_photoshop_gives_no_installation_and_says_where_to_choose_it()
    {
        var locator = new PhotoshopLocator(new Registry(), new Files());

        var selection = PhotoshopSelection.Resolve(locator, "Photoshop.Application.180", null);

        Assert.Null(selection.Installation);
        Assert.True(selection.ManualSelectionWasDiscarded);
        Assert.Contains("Settings > Photoshop", selection.Guidance);
    }
}
