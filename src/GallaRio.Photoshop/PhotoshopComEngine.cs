using System.Reflection;
using System.Runtime.InteropServices;
using System.Runtime.Versioning;
using System.Text.Json;
using GallaRio.Core.Storage;

namespace GallaRio.Photoshop;

/// <summary>
/// Drives Photoshop through COM automation: on its own STA thread it starts the selection's ProgId and runs the
/// embedded <c>process.jsx</c> with the request through <c>DoJavaScript</c>.
/// </summary>
[SupportedOSPlatform("windows")]
public sealed class PhotoshopComEngine(PhotoshopSelection selection) : IPhotoshopEngine
{
    /// <summary>
    /// The script is read once, on first use, and kept for the life of the process.
    /// </summary>
    private static readonly Lazy<string> ProcessScript = new(() =>
    {
        using var stream = typeof(PhotoshopComEngine).Assembly.GetManifestResourceStream("GallaRio.Photoshop.process.jsx")!;
        using var reader = new StreamReader(stream);
        return reader.ReadToEnd();
    });

    public PhotoshopInstallation? Installation => selection.Installation;

    public Task<PhotoshopResponse> ProcessAsync(PhotoshopRequest request, CancellationToken ct)
    {
        var installation = selection.Installation
            ?? throw new PhotoshopUnavailableException(selection.Guidance ?? "Photoshop was not found on this computer.");
        // Cancellation is checked only here: once the thread has started, the script runs to the
        // end.
        ct.ThrowIfCancellationRequested();
        // The request is put in front of the script as a JavaScript object literal named request.
        var script = "var request = " + JsonSerializer.Serialize(request, JsonStore.Options) + ";\n" + ProcessScript.Value;
        // Continuations run off the STA thread, which ends as soon as Run returns.
        var done = new TaskCompletionSource<PhotoshopResponse>(TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            try
            {
                done.SetResult(Run(installation, script));
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        });
        // COM automation of Photoshop runs on a single-threaded apartment, and each call gets a
        // new thread.
        thread.SetApartmentState(ApartmentState.STA);
        // A background thread does not keep the application alive after it exits.
        thread.IsBackground = true;
        thread.Start();
        return done.Task;
    }

    private static PhotoshopResponse Run(PhotoshopInstallation installation, string script)
    {
        object? application = null;
        string? answer;
        try
        {
            var type = Type.GetTypeFromProgID(installation.ProgId)
                ?? throw new PhotoshopUnavailableException(
                    $"{installation.DisplayName} is not registered for automation ({installation.ProgId} is missing). "
                    + "Repair or reinstall Photoshop, or choose another one under Settings > Photoshop.");
            application = Activator.CreateInstance(type);
            answer = type.InvokeMember("DoJavaScript", BindingFlags.InvokeMethod, null, application, [script, null, 1]) as string;
        }
        catch (Exception ex) when (ex is not PhotoshopUnavailableException)
        {
            throw new PhotoshopUnavailableException(
                $"{installation.DisplayName} could not be started or did not answer ({ex.GetBaseException().Message}). "
                + "Check that Photoshop opens normally, close any dialog it shows, and try again.", ex);
        }
        finally
        {
            if (application is not null)
            {
                // The COM object is released even when the call failed.
                Marshal.FinalReleaseComObject(application);
            }
        }

        // This sits outside the try, so an empty or unparseable answer throws a plain
        // JsonException rather than PhotoshopUnavailableException.
        return JsonSerializer.Deserialize<PhotoshopResponse>(answer ?? "null", JsonStore.Options)
            ?? throw new JsonException("Photoshop's script gave no answer.");
    }
}
