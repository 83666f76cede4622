/*
 * Each test loads a device from AppGraph into JobSettingsViewModel and counts
 * UnderbaseRelevantSettingsChanged raises. The tests check DPI validation, threshold clamping,
 * which spot edits raise the event, and that Clear detaches the old spots.
 */
using GallaRio.App.ViewModels;

namespace GallaRio.Tests.App;

public sealed class JobSettingsTests : IDisposable
{
    private readonly AppGraph _graph = new();
    private readonly JobSettingsViewModel _settings;
    private int _underbaseChanges;

    public JobSettingsTests()
    {
        _settings = _graph.Get<JobSettingsViewModel>();
        // The loaded device has exactly one spot and a DPI of 600, as the tests below rely on.
        _settings.LoadFrom(_graph.Device(Path.Combine(_graph.Root, "out")));
        // The handler is attached after LoadFrom, so loading itself is not counted.
        _settings.UnderbaseRelevantSettingsChanged += (_, _) => _underbaseChanges++;
    }

    public void Dispose() => _graph.Dispose();

    /// <summary>
    /// Just outside the range (71 and 2881) is refused, and the bounds 72 and 2880 are accepted, so
    /// the range is inclusive.
    /// </summary>
    [Theory]
    [InlineData(71, 600, true)]
    [InlineData(2881, 600, true)]
    [InlineData(72, 72, false)]
    [InlineData(2880, 2880, false)]
    public void Dpi_outside_72_to_2880_keeps_the_old_value_with_the_error(int entered, int kept, bool error)
    {
        // 5000 is also refused and raises nothing. A rejected entry therefore keeps the loaded 600
        // and leaves the change count at zero.
        _settings.Dpi = 5000;
        _settings.Dpi = entered;

        Assert.Equal(kept, _settings.Dpi);
        Assert.Equal(error, _settings.DpiValidationError is not null);
        Assert.Equal(error ? 0 : 1, _underbaseChanges);
    }

    [Theory]
    [InlineData(-5, 0)]
    [InlineData(300, 255)]
    [InlineData(128, 128)]
    public void Threshold_is_clamped_and_carried_as_the_removal_threshold(int entered, int expected)
    {
        // With removal on, RemovalThreshold carries the clamped value: -5 becomes 0 and 300
        // becomes 255.
        _settings.RemoveTransparentPixels = true;
        _settings.TransparencyThreshold = entered;

        Assert.Equal(expected, _settings.TransparencyThreshold);
        Assert.Equal(expected, _settings.RemovalThreshold);
    }

    /// <summary>
    /// Turning Output off raises the event and leaves no produced spot. Changing UnderWhitePercent
    /// raises it and keeps the spot produced. Changing Id raises nothing.
    /// </summary>
    [Theory]
    [InlineData(nameof(SpotViewModel.Output), 1, 0)]
    [InlineData(nameof(SpotViewModel.UnderWhitePercent), 1, 1)]
    [InlineData(nameof(SpotViewModel.Id), 0, 1)]
    public void Spot_edits_that_shape_the_underbase_raise_the_change(string edit, int raised, int produced)
    {
        var spot = Assert.Single(_settings.Spots);
        switch (edit)
        {
            case nameof(SpotViewModel.Output): spot.Output = false; break;
            case nameof(SpotViewModel.UnderWhitePercent): spot.UnderWhitePercent = 80; break;
            default: spot.Id = Guid.NewGuid(); break;
        }

        Assert.Equal(raised, _underbaseChanges);
        Assert.Equal(produced, _settings.ProducedSpots.Count);
    }

    [Fact]
    public void Spots_of_a_previous_device_stop_raising_after_a_reload()
    {
        var old = Assert.Single(_settings.Spots);
        // Clear detaches the loaded spots, so a later edit to one of them no longer reaches the
        // counter.
        _settings.Clear();
        _underbaseChanges = 0;

        old.UnderWhitePercent = 10;

        Assert.Equal(0, _underbaseChanges);
    }
}
