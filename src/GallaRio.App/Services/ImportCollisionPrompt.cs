using GallaRio.Core.Devices;
using Wpf = System.Windows;

namespace GallaRio.App.Services;

/// <summary>
/// The dialogs that ask what to do when an imported device matches an existing one.
/// </summary>
public sealed class ImportCollisionPrompt : IImportCollisionPrompt
{
    public ImportCollisionDecision Resolve(DeviceProfile existing, DeviceProfile incoming)
    {
        var answer = Wpf.MessageBox.Show(
            $"'{incoming.Name}' matches an existing device, '{existing.Name}'.\n\n" +
            "Yes — Replace the existing device with the imported one.\n" +
            "No — Keep both (the import gets a new name).\n" +
            "Cancel — Do not import.",
            "Import device",
            Wpf.MessageBoxButton.YesNoCancel,
            Wpf.MessageBoxImage.Question);

        // Only an explicit Yes replaces. Closing the box counts as Cancel.
        return answer switch
        {
            Wpf.MessageBoxResult.Yes => ImportCollisionDecision.Replace,
            Wpf.MessageBoxResult.No => ImportCollisionDecision.KeepBoth,
            _ => ImportCollisionDecision.Cancel,
        };
    }

    /// <summary>The existing profile cannot be read, so it can only be kept: the choice is to add the import beside it or not at all.</summary>
    public ImportCollisionDecision ResolveUnreadableExisting(Guid existingId, DeviceProfile incoming)
    {
        var answer = Wpf.MessageBox.Show(
            $"'{incoming.Name}' has the same identity as a device profile on this machine that this version of GallaRio cannot read " +
            "(it may come from a newer version of GallaRio, or be damaged). That profile is kept exactly as it is and cannot be replaced from here.\n\n" +
            "OK — Keep both (the import is added as a new device).\n" +
            "Cancel — Do not import.",
            "Import device",
            Wpf.MessageBoxButton.OKCancel,
            Wpf.MessageBoxImage.Warning);

        // Replace is never offered here. Anything but OK, including closing the box, cancels.
        return answer == Wpf.MessageBoxResult.OK ? ImportCollisionDecision.KeepBoth : ImportCollisionDecision.Cancel;
    }
}
