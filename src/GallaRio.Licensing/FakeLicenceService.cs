/*
 * Keeps a licence status in memory without server or file access: activating sets Valid for any
 * key, releasing sets None.
 */
using System.Threading;
using System.Threading.Tasks;

namespace GallaRio.Licensing;

public sealed class FakeLicenceService : ILicenceService
{
    public FakeLicenceService(LicenceState state = LicenceState.None) => Current = new LicenceStatus(state);

    public LicenceStatus Current { get; private set; }

    public Task<LicenceStatus> ActivateAsync(string key, CancellationToken ct)
    {
        // The key is ignored and any current licence is kept.
        Current = new LicenceStatus(LicenceState.Valid, Current.Licence);
        return Task.FromResult(Current);
    }

    public Task ReleaseAsync(CancellationToken ct)
    {
        Current = new LicenceStatus(LicenceState.None, null);
        return Task.CompletedTask;
    }
}
