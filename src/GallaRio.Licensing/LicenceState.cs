namespace GallaRio.Licensing;

public enum LicenceState
{
    /// <summary>No licence file exists.</summary>
    None,
    /// <summary>A verified licence whose fingerprint and activation marker both match this install.</summary>
    Valid,
    /// <summary>A verified licence, but for a different machine.</summary>
    WrongMachine,
    /// <summary>The file did not verify. Fail closed.</summary>
    Tampered,
    /// <summary>The licence file, the fingerprint or the activation marker could not be read.</summary>
    Unreadable,
    /// <summary>The licence's activation id does not match this install's marker.</summary>
    Deactivated,
}
