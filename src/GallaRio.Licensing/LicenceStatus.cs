namespace GallaRio.Licensing;

/// <summary>
/// The current state of the locally held licence.
/// </summary>
public sealed record LicenceStatus(LicenceState State, Licence? Licence = null)
{
    /// <summary>
    /// True only when the licence state is valid.
    /// </summary>
    public bool CanProcess => State == LicenceState.Valid;
}
