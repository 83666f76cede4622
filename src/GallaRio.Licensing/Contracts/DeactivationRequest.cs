namespace GallaRio.Licensing.Contracts;

/// <summary>The body posted to the activation server's deactivate endpoint to free this install's seat.</summary>
public sealed record DeactivationRequest(string Key, string Fingerprint);
