using System.Runtime.InteropServices;
using GallaRio.Core.Storage;

namespace GallaRio.App.Services;

/// <summary>
/// Asks whether to keep or clear the data folder, on uninstall and on first run.
///
/// It shows a native message box, so it lives here and not in <see cref="DataFolderReset"/>, which only phrases its question and never sees a
/// window.
/// </summary>
internal static class DataFolderPrompts
{
    /// <summary>
    /// Win32 MessageBox style flags, combined with bitwise OR.
    /// </summary>
    private const uint MB_OK = 0x00000000, MB_YESNO = 0x00000004, MB_ICONWARNING = 0x00000030, MB_ICONQUESTION = 0x00000020;
    private const uint MB_DEFBUTTON1 = 0x00000000, MB_DEFBUTTON2 = 0x00000100, MB_SETFOREGROUND = 0x00010000, MB_TOPMOST = 0x00040000;
    /// <summary>
    /// Any result other than Yes, including closing the box, counts as No.
    /// </summary>
    private const int IDYES = 6;

    [DllImport("user32.dll", CharSet = CharSet.Unicode)]
    private static extern int MessageBoxW(IntPtr owner, string text, string caption, uint type);

    /// <summary>
    /// The default button is No, so pressing Enter keeps the data.
    /// </summary>
    public static void OnUninstall(StoragePaths paths) =>
        Run(paths, reset => reset.OfferOnUninstall(() => Ask(
            "Also delete your GallaRio data?\n\n" +
            "This removes your devices, job history, settings and licence file from this PC. They go to the Recycle Bin.\n\n" +
            "Deleting the licence file does not free its seat. Only Release, under Settings > Licence, does that.\n\n" +
            "Choose No to keep them for a later install.",
            defaultYes: false)));

    /// <summary>
    /// The answer is negated: Yes means keep, so the offer gets true only when the user picks No to
    /// start fresh. Enter keeps.
    /// </summary>
    public static void OnFirstRun(StoragePaths paths) =>
        Run(paths, reset => reset.OfferOnFirstRun(() => !Ask(
            "GallaRio found data from an earlier installation: devices, job history and settings.\n\n" +
            "Keep it?\n\n" +
            "Choose No to start fresh. The old data goes to the Recycle Bin. Your licence is kept either way.",
            defaultYes: true)));

    /// A failed clear is reported in a message, not thrown.
    private static void Run(StoragePaths paths, Action<DataFolderReset> offer)
    {
        try
        {
            // Exceptions from the offer or from sending to the Recycle Bin end up in the message
            // below.
            offer(new DataFolderReset(paths, SendToRecycleBin));
        }
        catch (Exception ex)
        {
            Show($"GallaRio could not clear its data folder:\n\n{ex.Message}\n\nIt is still at {paths.Root}.", MB_OK | MB_ICONWARNING);
        }
    }

    /// One folder or one file, sent to the Recycle Bin.
    private static void SendToRecycleBin(string path)
    {
        // A path that is neither a folder nor a file is skipped without error.
        if (Directory.Exists(path))
        {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteDirectory(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
        else if (File.Exists(path))
        {
            Microsoft.VisualBasic.FileIO.FileSystem.DeleteFile(path, Microsoft.VisualBasic.FileIO.UIOption.OnlyErrorDialogs, Microsoft.VisualBasic.FileIO.RecycleOption.SendToRecycleBin);
        }
    }

    private static bool Ask(string message, bool defaultYes) =>
        Show(message, MB_YESNO | MB_ICONQUESTION | (defaultYes ? MB_DEFBUTTON1 : MB_DEFBUTTON2)) == IDYES;

    /// <summary>
    /// The box has no owner window, so TOPMOST and SETFOREGROUND keep it in front.
    /// </summary>
    private static int Show(string message, uint type) => MessageBoxW(IntPtr.Zero, message, "GallaRio", type | MB_TOPMOST | MB_SETFOREGROUND);
}
