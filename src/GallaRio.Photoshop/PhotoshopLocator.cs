using System.Globalization;

namespace GallaRio.Photoshop;

/// <summary>Finds the Photoshop installations automation can start.</summary>
public sealed class PhotoshopLocator(IPhotoshopRegistry registry, IFileSystemProbe files)
{
    private const string VersionedPrefix = "Photoshop.Application.";

    /// <summary>
    /// Registered applications whose executable exists, newest first (by the number after
    /// <c>Photoshop.Application.</c>); the bare ProgId comes last.
    /// </summary>
    public IReadOnlyList<PhotoshopCandidate> FindAllCandidates() =>
        registry.RegisteredApplications()
            .Where(c => files.FileExists(c.ExecutablePath))
            .OrderByDescending(c => VersionOf(c.ProgId))
            .ToList();

    internal bool FileExists(string path) => files.FileExists(path);

    private static double VersionOf(string progId) =>
        progId.StartsWith(VersionedPrefix, StringComparison.OrdinalIgnoreCase)
        && double.TryParse(progId[VersionedPrefix.Length..], NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var version)
            ? version
            : -1;
}
