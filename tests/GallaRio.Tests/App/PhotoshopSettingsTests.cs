/*
 * PhotoshopSettingsViewModel is tested inside an AppGraph whose browse dialog is the Browse stub.
 * EngineInstallation reads the installation of whichever engine the graph currently supplies, so
 * each test can check that selecting, browsing or redetecting switched it, and what was saved to
 * settings.
 */
using GallaRio.App.Services;
using GallaRio.App.ViewModels;
using GallaRio.Core.Settings;
using GallaRio.Photoshop;

namespace GallaRio.Tests.App;

public sealed class PhotoshopSettingsTests : IDisposable
{
    private readonly Browse _browse = new();
    private readonly AppGraph _graph;
    private readonly PhotoshopSettingsViewModel _photoshop;

    public PhotoshopSettingsTests()
    {
        _graph = new AppGraph(browse: _browse);
        _photoshop = _graph.Get<PhotoshopSettingsViewModel>();
    }

    public void Dispose() => _graph.Dispose();

    private PhotoshopInstallation? EngineInstallation => _graph.Get<IPhotoshopEngine>().Installation;

    [Fact]
    public void Selecting_a_candidate_persists_its_prog_id_and_switches_the_engine()
    {
        // Before any choice, the engine uses the ProgId 180 installation.
        Assert.Equal("Photoshop.Application.180", EngineInstallation?.ProgId);

        _photoshop.SelectCandidateCommand.Execute(_photoshop.Candidates.Single(c => c.ProgId == "Photoshop.Application.60"));

        // Selecting a candidate saves only its ProgId, with no executable path.
        Assert.Equal(new PhotoshopSettings("Photoshop.Application.60", null), _graph.Settings.Photoshop);
        Assert.Equal("Photoshop.Application.60", _photoshop.Current.Installation?.ProgId);
        Assert.Equal(AppGraph.Cs6, EngineInstallation?.ExecutablePath);
    }

    [Theory]
    [InlineData(AppGraph.Portable, true)]
    [InlineData(null, false)]
    public void Browsing_persists_the_chosen_executable(string? picked, bool saved)
    {
        _browse.Picked = picked;

        _photoshop.BrowseCommand.Execute(null);

        Assert.Equal(saved ? new PhotoshopSettings(null, AppGraph.Portable) : null, _graph.Settings.Photoshop);
        Assert.Equal(picked ?? AppGraph.Ps2024, EngineInstallation?.ExecutablePath);
        Assert.Equal(saved, _photoshop.ShowsProblem);
    }

    [Fact]
    public void Redetect_finds_a_newly_installed_photoshop()
    {
        var ps2025 = new PhotoshopCandidate("Photoshop.Application.190", "Photoshop 2025", @"C:\Adobe\Photoshop 2025\Photoshop.exe");
        // Registering a new candidate before redetecting makes it the first of three candidates
        // and the engine's installation.
        _graph.Registry.Registered.Add(ps2025);

        _photoshop.RedetectCommand.Execute(null);

        Assert.Equal(ps2025, _photoshop.Candidates[0]);
        Assert.Equal(3, _photoshop.Candidates.Count);
        Assert.Equal(ps2025.ProgId, EngineInstallation?.ProgId);
    }

    private sealed class Browse : IPhotoshopBrowseDialog
    {
        public string? Picked { get; set; }

        public string? PickExecutable() => Picked;
    }
}
