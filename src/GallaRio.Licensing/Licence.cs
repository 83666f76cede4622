using System;

namespace GallaRio.Licensing;

/// <summary>
/// The signed licence the activation server issues: who it is for, what it allows, and the machine
/// and activation it is bound to.
/// </summary>
public sealed record Licence(string Key, string Customer, string Edition, int Seats, string Fingerprint, Guid ActivationId);
