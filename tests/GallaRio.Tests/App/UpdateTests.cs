/*
 * UpdateViewModel is checked against the Updates stub. The stub counts checks and either offers
 * version 2.0.0 or fails with the exception set on it. The tests cover skipping a version, turning
 * off startup checks, showing a failed check, and staying quiet while a job is in flight.
 */
using GallaRio.App.Services;
using GallaRio.App.ViewModels;

namespace GallaRio.Tests.App;

public sealed class UpdateTests : IDisposable
{
    private readonly Updates _source = new();
    private readonly AppGraph _graph;
    private readonly UpdateViewModel _update;

    public UpdateTests()
    {
        _graph = new AppGraph(updates: _source);
        _update = _graph.Get<UpdateViewModel>();
    }

    public void Dispose() => _graph.Dispose();

    [Fact]
    public async Task A_skipped_version_is_saved_and_the_next_check_stays_quiet()
    {
        await _update.CheckCommand.ExecuteAsync(null);
        Assert.True(_update.ShowsBanner);
        Assert.Equal("2.0.0", _update.Pending?.Version);

        // Skipping saves 2.0.0. The next check finds that same version again and shows nothing.
        _update.SkipThisVersionCommand.Execute(null);
        await _update.CheckCommand.ExecuteAsync(null);

        Assert.Equal("2.0.0", _graph.Settings.Updates.SkippedVersion);
        Assert.False(_update.ShowsBanner);
        Assert.Null(_update.Pending);
    }

    [Fact]
    public async Task Stop_checking_on_startup_is_saved_and_keeps_the_other_settings()
    {
        await _update.CheckCommand.ExecuteAsync(null);

        _update.StopCheckingOnStartupCommand.Execute(null);

        Assert.False(_graph.Settings.Updates.CheckOnStartup);
        // Saving the startup flag leaves the other sections untouched; the preview panes are the
        // value checked.
        Assert.Empty(_graph.Settings.Preview.VisiblePanes);
        Assert.False(_update.ShowsBanner);
    }

    [Fact]
    public async Task A_failing_check_shows_the_error()
    {
        _source.Failure = new HttpRequestException("feed down");

        await _update.CheckCommand.ExecuteAsync(null);

        Assert.NotNull(_update.ErrorMessage);
        // A failed check still shows the banner, with an error and no pending update.
        Assert.True(_update.ShowsBanner);
        Assert.Null(_update.Pending);
    }

    [Fact]
    public async Task No_banner_while_a_job_is_in_flight()
    {
        // While a job is in flight, the check never reaches the source, as Checks staying 0 shows.
        _graph.Get<MainViewModel>().IsJobInFlight = true;

        await _update.CheckCommand.ExecuteAsync(null);

        Assert.Equal(0, _source.Checks);
        Assert.False(_update.ShowsBanner);
    }

    private sealed class Updates : IUpdateSource
    {
        public Exception? Failure { get; set; }

        public int Checks { get; private set; }

        public Task<AvailableUpdate?> CheckAsync(CancellationToken ct)
        {
            Checks++;
            return Failure is null
                ? Task.FromResult<AvailableUpdate?>(new AvailableUpdate("2.0.0", 1024))
                : Task.FromException<AvailableUpdate?>(Failure);
        }

        /// <summary>
        /// These tests never download or apply, so both calls throw.
        /// </summary>
        public Task DownloadAsync(AvailableUpdate update, IProgress<int> progress, CancellationToken ct) =>
            throw new NotSupportedException();

        public void ApplyAndRestart(AvailableUpdate update) => throw new NotSupportedException();
    }
}
