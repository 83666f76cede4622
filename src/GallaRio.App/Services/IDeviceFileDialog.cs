namespace GallaRio.App.Services;

/// <summary>
/// Both methods return null on cancel, and callers must handle that.
/// </summary>
public interface IDeviceFileDialog
{
    /// <summary>Prompts for a device-profile .json file to import. Returns null when the user cancels.</summary>
    string? PickImportPath();

    /// <summary>Prompts where to save an exported device profile, seeded with a suggested file name.
    /// Returns null when the user cancels.</summary>
    string? PickExportPath(string suggestedName);
}
