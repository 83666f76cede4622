using System;

namespace GallaRio.Licensing;

/// <summary>
/// Why <see cref="ILicenceService.ActivateAsync"/> failed, so the UI can show the right message —
/// a wrong key reads differently from "no seat free" or a network fault.
/// </summary>
public sealed class ActivationException : Exception
{
    /// <summary>
    /// The message is shown to the user; Reason lets the UI pick wording and handling.
    /// </summary>
    public ActivationException(ActivationFailureReason reason, string message) : base(message)
    {
        Reason = reason;
    }

    public ActivationFailureReason Reason { get; }
}

public enum ActivationFailureReason
{
    /// <summary>The key is not in the expected shape — caught without contacting the server.</summary>
    MalformedKey,
    /// <summary>The server does not recognise this key.</summary>
    UnknownKey,
    /// <summary>Every seat on the licence is taken.</summary>
    NoSeatsFree,
    /// <summary>The key existed but has been revoked.</summary>
    Revoked,
    /// <summary>Any other non-success status, or an unreadable response.</summary>
    Unexpected,
}
