/*
 * Reports validation as a pass flag plus problem messages; Ok carries no messages.
 */
namespace GallaRio.Core.Devices;

public sealed record ValidationResult(bool IsValid, IReadOnlyList<string> Problems)
{
    public static ValidationResult Ok() => new(true, Array.Empty<string>());

    /// <summary>
    /// Called with no arguments, the result is still invalid but lists no problems.
    /// </summary>
    public static ValidationResult Failed(params string[] problems) => new(false, problems);
}
