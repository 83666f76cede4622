namespace GallaRio.Core.Storage;

/// <summary>A stored document that is not JSON or not in the expected shape.</summary>
public sealed class CorruptDocumentException(string message, Exception? inner = null) : Exception(message, inner);
