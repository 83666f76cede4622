using Velopack;

namespace GallaRio.App.Services;

/// <summary>
/// The update source over Velopack's <see cref="UpdateManager"/>, reading the release feed at a URL.
/// </summary>
public sealed class VelopackUpdateSource : IUpdateSource
{
    private readonly UpdateManager _manager;

    /// <summary>
    /// What the last check found, kept because downloading and applying need Velopack's own description of it.
    /// </summary>
    private UpdateInfo? _found;

    public VelopackUpdateSource(string feedUrl) => _manager = new UpdateManager(feedUrl);

    public async Task<AvailableUpdate?> CheckAsync(CancellationToken ct)
    {
        // A build that was not installed by Velopack (a development run) has nothing to update.
        if (!_manager.IsInstalled)
            return null;

        _found = await _manager.CheckForUpdatesAsync().WaitAsync(ct);
        return _found is null
            ? null
            : new AvailableUpdate(_found.TargetFullRelease.Version.ToString(), _found.TargetFullRelease.Size);
    }

    public Task DownloadAsync(AvailableUpdate update, IProgress<int> progress, CancellationToken ct)
        => _manager.DownloadUpdatesAsync(Found(update), progress.Report, ct);

    public void ApplyAndRestart(AvailableUpdate update)
        => _manager.ApplyUpdatesAndRestart(Found(update).TargetFullRelease);

    private UpdateInfo Found(AvailableUpdate update)
        => _found is not null && _found.TargetFullRelease.Version.ToString() == update.Version
            ? _found
            : throw new InvalidOperationException($"Version {update.Version} was not found by the last update check.");
}
