namespace GallaRio.Photoshop;

/// <summary>Photoshop cannot be reached at all; the message says what the operator can do.</summary>
public sealed class PhotoshopUnavailableException(string message, Exception? inner = null) : Exception(message, inner);
