namespace GallaRio.App.Services;

public interface IUpdateSource
{
    /// <summary>
    /// Asks the release feed whether a newer build is available. Returns null when there is none.
    /// </summary>
    Task<AvailableUpdate?> CheckAsync(CancellationToken ct);

    /// <summary>
    /// Reports progress through the given callback and may be cancelled.
    /// </summary>
    Task DownloadAsync(AvailableUpdate update, IProgress<int> progress, CancellationToken ct);

    /// <summary>Applies the downloaded update and restarts into the new version.</summary>
    void ApplyAndRestart(AvailableUpdate update);
}
