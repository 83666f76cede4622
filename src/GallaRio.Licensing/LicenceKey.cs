using System.Globalization;
using System.Text.RegularExpressions;

namespace GallaRio.Licensing;

/// <summary>
/// The shape of a licence key: five groups of five letters or digits, separated by hyphens.
/// </summary>
public static class LicenceKey
{
    private static readonly Regex Shape = new("^[A-Z0-9]{5}(-[A-Z0-9]{5}){4}$", RegexOptions.CultureInvariant);

    /// <summary>True when the normalised key has the expected shape; null or blank is not.</summary>
    public static bool IsWellFormed(string? key) => key is not null && Shape.IsMatch(Normalise(key));

    /// <summary>The key trimmed and upper-cased (invariant culture), as it is sent to the server.</summary>
    public static string Normalise(string key) => key.Trim().ToUpper(CultureInfo.InvariantCulture);
}
