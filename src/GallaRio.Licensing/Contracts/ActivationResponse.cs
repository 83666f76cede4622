namespace GallaRio.Licensing.Contracts;

/// <summary>The activation server's answer to a successful activation: the signed licence token.</summary>
public sealed record ActivationResponse(string? LicenceToken);
