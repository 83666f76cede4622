using System;

namespace GallaRio.Licensing;

/// <summary>Stores the activation id of the licence this install owns.</summary>
public interface IActivationMarker
{
    Guid? Read();

    void Write(Guid activationId);

    /// <returns>True when the marker is gone.</returns>
    bool Delete();
}
