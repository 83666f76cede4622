using System.Runtime.Versioning;
using Microsoft.Win32;

namespace GallaRio.Photoshop;

/// <summary>Reads the <c>Photoshop.Application*</c> ProgIds under HKEY_CLASSES_ROOT.</summary>
[SupportedOSPlatform("windows")]
public sealed class WindowsPhotoshopRegistry : IPhotoshopRegistry
{
    public IReadOnlyList<PhotoshopCandidate> RegisteredApplications()
    {
        var found = new List<PhotoshopCandidate>();
        foreach (var progId in Registry.ClassesRoot.GetSubKeyNames())
        {
            // The prefix matches the version-independent ProgId and every versioned one, such as
            // "Photoshop.Application.180", in any letter case.
            if (!progId.StartsWith("Photoshop.Application", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            using var key = Registry.ClassesRoot.OpenSubKey(progId);
            using var clsidKey = key?.OpenSubKey("CLSID");
            // A ProgId with no CLSID default value cannot be traced to a server, so it is skipped.
            if (clsidKey?.GetValue(null) is not string clsid)
            {
                continue;
            }

            using var server = Registry.ClassesRoot.OpenSubKey($@"CLSID\{clsid}\LocalServer32");
            // Only a CLSID with a non-blank LocalServer32 command yields a candidate. key is
            // non-null here, because clsidKey came from it.
            if (server?.GetValue(null) is string command && !string.IsNullOrWhiteSpace(command))
            {
                // The display name is the ProgId's default value, or the ProgId itself when it has
                // none.
                found.Add(new PhotoshopCandidate(progId, key!.GetValue(null) as string ?? progId, ExecutableOf(command)));
            }
        }

        return found;
    }

    /// <summary>The executable of a LocalServer32 command line, without quotes or arguments.</summary>
    private static string ExecutableOf(string command)
    {
        command = command.Trim();
        if (command.StartsWith('"'))
        {
            var end = command.IndexOf('"', 1);
            // An unclosed quote keeps everything after it.
            return end < 0 ? command[1..] : command[1..end];
        }

        // An unquoted command is cut after its first ".exe", so "C:\PS\Photoshop.exe /Automation"
        // gives "C:\PS\Photoshop.exe". Without ".exe" the whole trimmed line is kept.
        var exe = command.IndexOf(".exe", StringComparison.OrdinalIgnoreCase);
        return exe < 0 ? command : command[..(exe + 4)];
    }
}
