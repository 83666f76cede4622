using System;
using System.Management;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace GallaRio.Licensing;

/// <summary>
/// The per-device identity the licence binds to: a hash of the Windows machine GUID and the
/// baseboard serial number. Must stay deterministic.
/// </summary>
public static class MachineFingerprint
{
    /// <summary>Pure combiner, split out so it is unit-testable on any OS.</summary>
    public static string ComputeFrom(string machineGuid, string baseboardSerial)
    {
        // Both parts are trimmed so stray whitespace does not change the hash; the prefix and
        // separators keep the fields apart.
        string data = $"GallaRio|{machineGuid.Trim()}|{baseboardSerial.Trim()}";
        // Lowercase hex of SHA-256, always 64 characters; any change here moves every issued
        // licence to WrongMachine.
        return Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(data)));
    }

    [SupportedOSPlatform("windows")]
    public static string Compute() => ComputeFrom(ReadMachineGuid(), ReadBaseboardSerial());

    [SupportedOSPlatform("windows")]
    private static string ReadMachineGuid()
    {
        try
        {
            using RegistryKey? key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Cryptography");
            // A missing key or non-string value gives an empty part rather than an error, so
            // Compute never throws.
            return key?.GetValue("MachineGuid") as string ?? string.Empty;
        }
        catch
        {
            return string.Empty;
        }
    }

    [SupportedOSPlatform("windows")]
    private static string ReadBaseboardSerial()
    {
        try
        {
            using var searcher = new ManagementObjectSearcher("SELECT SerialNumber FROM Win32_BaseBoard");
            // Only the first board is used; with none, the loop ends and an empty serial is
            // returned.
            foreach (ManagementBaseObject board in searcher.Get())
            {
                return board["SerialNumber"]?.ToString() ?? string.Empty;
            }
        }
        catch
        {
            // WMI can be unavailable. An empty serial still yields a stable fingerprint
            // from the machine GUID alone.
        }

        return string.Empty;
    }
}
