/*
 * Immutable record pairing a file-name token with its meaning and an example.
 */
namespace GallaRio.Core.Jobs;

public sealed record FileNamePlaceholder(string Token, string Meaning, string Example);
