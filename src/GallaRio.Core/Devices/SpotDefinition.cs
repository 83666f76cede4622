/*
 * Holds one spot's settings, with default values for under-white, under-color and fuzziness.
 */
namespace GallaRio.Core.Devices;

public sealed record SpotDefinition(
    Guid Id,
    string Name,
    bool Enabled,
    bool Output,
    SpotModification Modification,
    int ModifyValuePx,
    int UnderWhitePercent,
    int UnderColorPercent,
    int Fuzziness)
{
    public const int DefaultUnderWhitePercent = 60;
    public const int DefaultUnderColorPercent = 40;
    public const int DefaultFuzziness = 15;

    /// <summary>
    /// True only when enabled, marked for output, given a non-blank name, and either percent is
    /// positive.
    /// </summary>
    public bool IsProduced => Enabled && Output && !string.IsNullOrWhiteSpace(Name)
                              && (UnderWhitePercent > 0 || UnderColorPercent > 0);
}
