namespace GallaRio.Licensing;

/// <summary>
/// Raised when a licensor release is rejected. Carries the licensor's
/// human-readable reason so it can be shown to the user.
/// </summary>
public sealed class LicenceReleaseException : Exception
{
    /// <summary>
    /// The message is the user-facing reason; the inner exception may be null.
    /// </summary>
    public LicenceReleaseException(string message, Exception? innerException = null)
        : base(message, innerException)
    {
    }
}
