using System;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace GallaRio.Licensing;

/// <summary>
/// The <see cref="ILicenceService"/> that runs the activation round-trip. It validates the key's shape,
/// sends the key and this machine's fingerprint to the activation server, and stores the signed licence
/// that comes back. Releasing frees the seat on the server before the local licence is removed.
/// </summary>
public sealed class ActivationLicenceService : ILicenceService
{
    private readonly LicenceFileStore _store;
    private readonly HttpActivationClient _client;
    private readonly Func<string> _fingerprint;
    private readonly Func<string> _machineName;
    private readonly string _appVersion;

    public ActivationLicenceService(
        LicenceFileStore store,
        HttpActivationClient client,
        Func<string> fingerprint,
        Func<string>? machineName = null,
        string? appVersion = null)
    {
        _store = store;
        _client = client;
        _fingerprint = fingerprint;
        // A machine-name callback left out falls back to the OS machine name, and a missing
        // assembly version is sent as "0.0.0".
        _machineName = machineName ?? (static () => Environment.MachineName);
        _appVersion = appVersion
            ?? typeof(ActivationLicenceService).Assembly.GetName().Version?.ToString()
            ?? "0.0.0";
    }

    public LicenceStatus Current => _store.Read();

    /// <summary>Throws <see cref="ActivationException"/> on a bad key, no seat, or a server/network failure; otherwise returns (and stores) the resolved status.</summary>
    public async Task<LicenceStatus> ActivateAsync(string key, CancellationToken ct)
    {
        // Checked before any network call, so a mistyped key costs no round-trip and never reaches
        // the server.
        if (!LicenceKey.IsWellFormed(key))
        {
            throw new ActivationException(
                ActivationFailureReason.MalformedKey, "This licence key is not valid.");
        }

        // The fingerprint and machine name are read at call time rather than cached, so the server
        // binds the seat to the machine as it is now.
        string signedToken = await _client
            .ActivateAsync(LicenceKey.Normalise(key), _fingerprint(), _machineName(), _appVersion, ct)
            .ConfigureAwait(false);

        // Write verifies the token and records its activation id in the marker.
        _store.Write(signedToken);
        // The status is re-read from the store, not built from the token, so a token for another
        // machine or with a mismatched marker reports that state instead of Valid.
        return _store.Read();
    }

    /// <summary>Frees the seat on the server and removes the local licence. Throws <see cref="LicenceReleaseException"/> when either step fails.</summary>
    public async Task ReleaseAsync(CancellationToken ct)
    {
        LicenceStatus status = _store.Read();
        // An unreadable file hides whether a seat is held, so nothing is sent or deleted and the
        // user is told to retry.
        if (status.State == LicenceState.Unreadable)
        {
            throw new LicenceReleaseException(
                "Your licence file could not be read, so the seat was not released — another program (a backup or file-sync tool) may have it open, or Windows refused access. Nothing has been changed: the licence is still on this machine and the seat is still yours. Close that program and restart GallaRio.",
                null);
        }

        // Nothing to free on the server: only the local leftovers need to go.
        if (status.Licence is null || status.State == LicenceState.Deactivated)
        {
            // No licence or a deactivated one means no seat to free here; only the local file and
            // marker are removed.
            if (!_store.Delete())
            {
                throw new LicenceReleaseException(
                    "The licence file on this machine could not be removed — another program may have it open, or Windows refused access. Nothing was sent to the activation server. Close that program and restart GallaRio, then try again.",
                    null);
            }

            return;
        }

        try
        {
            // The server is told first; if this fails, the local licence stays so the machine
            // keeps a working licence while the seat is still counted.
            await _client.DeactivateAsync(status.Licence.Key, _fingerprint(), ct).ConfigureAwait(false);
        }
        catch (Exception ex) when (ex is ActivationException or HttpRequestException)
        {
            throw new LicenceReleaseException(
                "The licence seat could not be released — this machine may be offline or the activation server could not be reached. The licence has not been removed, so this machine keeps working. Retry once you have connectivity, or ask GallaRio support to force-release this seat.",
                ex);
        }

        // Reached only after the server has freed the seat, so the message says the seat is
        // released even though local removal failed.
        if (!_store.Delete())
        {
            throw new LicenceReleaseException(
                "The seat was released and is free to activate on another machine, but the licence file on this machine could not be removed — another program may have it open, or Windows refused access. Close that program and restart GallaRio.",
                null);
        }
    }
}
