namespace GallaRio.Licensing.Contracts;

/// <summary>The body posted to the activation server's activate endpoint.</summary>
public sealed record ActivationRequest(string Key, string Fingerprint, string MachineName, string AppVersion);
