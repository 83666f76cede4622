using System.Threading;
using System.Threading.Tasks;

namespace GallaRio.Licensing;

/// <summary>
/// The UI's seam over licensing. Implemented by <see cref="ActivationLicenceService"/> and
/// <see cref="FakeLicenceService"/>.
/// </summary>
public interface ILicenceService
{
    LicenceStatus Current { get; }

    /// <summary>Activates the key on the server, stores the signed licence and returns the resulting status.</summary>
    Task<LicenceStatus> ActivateAsync(string key, CancellationToken ct);

    /// <summary>Releases this install's seat and removes the local licence, so <see cref="Current"/> reports None.</summary>
    Task ReleaseAsync(CancellationToken ct);
}
