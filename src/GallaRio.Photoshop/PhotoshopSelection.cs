namespace GallaRio.Photoshop;

/// <summary>
/// The Photoshop jobs go to, with what the operator should know about it: <see cref="AutomationMayFail"/> when the
/// chosen executable is not registered for automation, <see cref="ManualSelectionWasDiscarded"/> when the manual
/// choice could not be found, and <see cref="Guidance"/> for either problem or for no Photoshop at all.
/// </summary>
public sealed record PhotoshopSelection(
    PhotoshopInstallation? Installation,
    bool AutomationMayFail,
    bool ManualSelectionWasDiscarded,
    string? Guidance)
{
    private const string BareProgId = "Photoshop.Application";

    private const string UnregisteredGuidance =
        "The Photoshop you chose is not registered for automation, so Windows may start another installed Photoshop "
        + "when GallaRio sends a job. Repair or reinstall it, or pick a detected Photoshop under Settings > Photoshop.";

    private const string NotFoundGuidance =
        "Photoshop was not found on this computer. Install Photoshop, or choose its Photoshop.exe under "
        + "Settings > Photoshop.";

    /// <summary>
    /// A manual ProgId that is a candidate wins; else a manual executable that exists (its candidate's ProgId, or the
    /// bare ProgId with <see cref="AutomationMayFail"/>); a manual choice that cannot be found is discarded for the
    /// newest candidate.
    /// </summary>
    public static PhotoshopSelection Resolve(PhotoshopLocator locator, string? manualProgId, string? manualExecutablePath)
    {
        var candidates = locator.FindAllCandidates();
        if (!string.IsNullOrWhiteSpace(manualProgId)
            && candidates.FirstOrDefault(c => string.Equals(c.ProgId, manualProgId, StringComparison.OrdinalIgnoreCase)) is { } chosen)
        {
            return new PhotoshopSelection(InstallationOf(chosen), false, false, null);
        }

        if (!string.IsNullOrWhiteSpace(manualExecutablePath) && locator.FileExists(manualExecutablePath))
        {
            var registered = candidates.FirstOrDefault(
                c => string.Equals(c.ExecutablePath, manualExecutablePath, StringComparison.OrdinalIgnoreCase));
            return registered is not null
                ? new PhotoshopSelection(InstallationOf(registered), false, false, null)
                : new PhotoshopSelection(
                    new PhotoshopInstallation(BareProgId, manualExecutablePath, manualExecutablePath), true, false, UnregisteredGuidance);
        }

        var discarded = !string.IsNullOrWhiteSpace(manualProgId) || !string.IsNullOrWhiteSpace(manualExecutablePath);
        return candidates.Count > 0
            ? new PhotoshopSelection(InstallationOf(candidates[0]), false, discarded, null)
            : new PhotoshopSelection(null, false, discarded, NotFoundGuidance);
    }

    private static PhotoshopInstallation InstallationOf(PhotoshopCandidate candidate) =>
        new(candidate.ProgId, candidate.ExecutablePath, candidate.DisplayName);
}
