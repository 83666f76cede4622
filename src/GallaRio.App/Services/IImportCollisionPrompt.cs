using GallaRio.Core.Devices;

namespace GallaRio.App.Services;

/// <summary>
/// Cancel abandons the import and leaves the existing profile untouched.
/// </summary>
public enum ImportCollisionDecision { Replace, KeepBoth, Cancel }

/// <summary>
/// Both methods are called only for a name collision, one for a readable existing profile and one
/// for an unreadable one.
/// </summary>
public interface IImportCollisionPrompt
{
    /// <summary>Resolves an import whose name already belongs to an existing profile.</summary>
    ImportCollisionDecision Resolve(DeviceProfile existing, DeviceProfile incoming);

    /// <summary>Resolves an import whose name collides with a profile the store cannot read.</summary>
    ImportCollisionDecision ResolveUnreadableExisting(Guid existingId, DeviceProfile incoming);
}
