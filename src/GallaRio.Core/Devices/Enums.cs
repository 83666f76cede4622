namespace GallaRio.Core.Devices;

/// <summary>
/// How a spot channel is sized before screening: used exactly as it is
/// (<see cref="None"/>), shrunk (<see cref="Contract"/>) or enlarged
/// (<see cref="Expand"/>).
/// </summary>
public enum SpotModification
{
    /// <summary>The channel is used exactly as it is.</summary>
    None,

    /// <summary>
    /// Shrinks the spot channel before screening.
    /// </summary>
    Contract,

    /// <summary>
    /// Enlarges the spot channel before screening.
    /// </summary>
    Expand,
}

/// <summary>
/// The artwork formats RIP Ready can emit. <see cref="Tiff"/> is the default.
/// </summary>
public enum OutputFormat
{
    Tiff,

    /// <summary>
    /// An alternative to the default TIFF output.
    /// </summary>
    Pdf,
}
