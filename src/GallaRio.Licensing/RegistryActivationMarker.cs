using System;
using System.IO;
using System.Runtime.Versioning;
using System.Security;
using Microsoft.Win32;

namespace GallaRio.Licensing;

/// <summary>
/// Reads and writes the activation-id marker in the Windows registry, under the given sub-key of
/// <c>HKEY_CURRENT_USER</c>. A licence whose activation id does not match the marker reads as deactivated.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class RegistryActivationMarker : IActivationMarker
{
    /// <summary>
    /// The registry value name, under the sub-key given to the constructor.
    /// </summary>
    public const string ValueName = "ActivationId";

    private readonly string _subKeyPath;

    public RegistryActivationMarker(string subKeyPath)
    {
        _subKeyPath = subKeyPath;
    }

    public Guid? Read()
    {
        using RegistryKey? key = Registry.CurrentUser.OpenSubKey(_subKeyPath);
        // A missing key, a missing value, a non-string value or an unparsable string all read as
        // no marker.
        return Guid.TryParse(key?.GetValue(ValueName) as string, out Guid id) ? id : null;
    }

    public void Write(Guid activationId)
    {
        using RegistryKey key = Registry.CurrentUser.CreateSubKey(_subKeyPath, writable: true);
        // Stored in "D" form, which Guid.TryParse in Read accepts.
        key.SetValue(ValueName, activationId.ToString("D"), RegistryValueKind.String);
    }

    public bool Delete()
    {
        try
        {
            using RegistryKey? key = Registry.CurrentUser.OpenSubKey(_subKeyPath, writable: true);
            // A missing key or value counts as deleted, so deleting twice still returns true.
            key?.DeleteValue(ValueName, throwOnMissingValue: false);
            return true;
        }
        catch (Exception ex) when (ex is IOException or UnauthorizedAccessException or SecurityException)
        {
            return false;
        }
    }
}
