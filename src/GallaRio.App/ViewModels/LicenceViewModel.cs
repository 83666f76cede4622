/*
 * Shows licence state on the settings card and the blocked-processing banner, and runs activation
 * and seat release through the injected licence service. Status is the shared state: each command
 * replaces it with the service's result or its Current value, and OnStatusChanged re-raises the
 * text properties derived from it. IsBusy is set before each awaited service call and cleared in a
 * finally block, and via NotifyCanExecuteChangedFor it disables both commands while a call runs.
 * Caught failures are logged and turned into a user-facing Message rather than rethrown.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.Licensing;
using Serilog;

namespace GallaRio.App.ViewModels;

/// <summary>
/// View model for the Licence settings card, and the screen someone lands on from the "activate
/// before processing" banner. Everything here goes through <see cref="ILicenceService"/>.
/// </summary>
public sealed partial class LicenceViewModel : ObservableObject
{
    /// <summary>
    /// The only source of licence state. Status is read from it at construction and after each
    /// release, and taken from its result after activation.
    /// </summary>
    private readonly ILicenceService _licence;

    /// <summary>
    /// CanRelease reads Status.State, so a state change must re-evaluate the commands. Otherwise
    /// the Release button could stay enabled after a release.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    [NotifyCanExecuteChangedFor(nameof(ReleaseCommand))]
    public partial LicenceStatus Status { get; set; }

    [ObservableProperty]
    public partial string KeyInput { get; set; } = string.Empty;

    [ObservableProperty]
    public partial string? Message { get; set; }

    /// <summary>
    /// Both CanExecute checks read this flag. Re-notifying the commands on each change is what
    /// greys out the buttons during a call.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(ActivateCommand))]
    [NotifyCanExecuteChangedFor(nameof(ReleaseCommand))]
    public partial bool IsBusy { get; set; }

    public LicenceViewModel(ILicenceService licence)
    {
        _licence = licence;
        // Seeds the card and banner from the service's current state before any command has run.
        Status = licence.Current;
    }

    /// <summary>True when processing is blocked and the banner should be surfaced.</summary>
    public bool ShowsProblem => Status.State is not LicenceState.Valid;

    /// <summary>
    /// The banner text for a blocked state, in plain English and aimed at the person reading it rather
    /// than at whoever is debugging: say what happened and what to do about it.
    /// </summary>
    public string ProblemText => Status.State switch
    {
        LicenceState.None =>
            "Processing is blocked until GallaRio is activated. Enter your licence key under Settings > Licence and click Activate.",
        LicenceState.WrongMachine =>
            "This licence is registered to different hardware. If GallaRio moved to a new PC, release the seat under Settings > Licence (or ask support to force-release it), then activate again — this is a re-activation of your existing licence, not a new purchase.",
        LicenceState.Tampered =>
            "The licence file on this machine could not be verified and appears damaged. Re-activate under Settings > Licence to restore it.",
        LicenceState.Unreadable =>
            "Your licence file could not be read — another program (a backup or file-sync tool) may have it open, or Windows refused access. Processing is blocked until it can be read again. Close that program and restart GallaRio. Your licence and its seat are untouched: there is no need to re-activate, and nothing to release.",
        LicenceState.Deactivated =>
            "This machine's activation was released, or its record on this PC was removed, so processing is blocked. To use GallaRio here, activate again under Settings > Licence.",
        _ => string.Empty,
    };

    /// <summary>One line for the settings card: who it is licensed to, when licensed.</summary>
    public string StatusSummary => Status?.State switch
    {
        LicenceState.Valid =>
            Status.Licence is { } licence
                ? $"Licensed to {licence.Customer} — {licence.Edition} · {licence.Seats} seat(s)."
                : "Licensed.",
        LicenceState.None => "Not activated.",
        LicenceState.WrongMachine => "Registered to different hardware — needs re-activating here.",
        LicenceState.Tampered => "Licence file could not be verified.",
        LicenceState.Unreadable =>
            "Licence file could not be read — it may be in use by another program.",
        LicenceState.Deactivated => "Not activated on this machine — activate again to use it here.",
        _ => "Unknown licence state.",
    };

    /// <summary>
    /// ShowsProblem, ProblemText and StatusSummary are computed and raise no notifications of their
    /// own. Without these calls the banner and summary would keep showing the old state after a
    /// command.
    /// </summary>
    partial void OnStatusChanged(LicenceStatus value)
    {
        OnPropertyChanged(nameof(ShowsProblem));
        OnPropertyChanged(nameof(ProblemText));
        OnPropertyChanged(nameof(StatusSummary));
    }

    private bool CanActivate => !IsBusy;

    [RelayCommand(CanExecute = nameof(CanActivate))]
    private async Task Activate()
    {
        // Checked again inside the method so that a call made while another is running does
        // nothing, even if CanExecute was not consulted.
        if (IsBusy)
        {
            return;
        }

        // An already valid machine never contacts the service, so no seat request is made.
        if (Status.State == LicenceState.Valid)
        {
            Message = "This machine is already activated.";
            return;
        }

        // Check the key's shape before a round trip.
        var input = KeyInput.Trim();
        // A pasted key with surrounding spaces is trimmed first. A malformed key never reaches the
        // service, which is why this message says nothing was sent.
        if (!LicenceKey.IsWellFormed(input))
        {
            Message = "That licence key doesn't look right. Check for typos and try again — nothing was sent.";
            return;
        }

        IsBusy = true;
        try
        {
            // ConfigureAwait(true) resumes on the captured context. The property setters that
            // follow raise change notifications for the bound UI.
            Status = await _licence.ActivateAsync(input, CancellationToken.None).ConfigureAwait(true);
            if (Status.Licence is { } licence)
            {
                Message = $"Activated. Licensed to {licence.Customer} ({licence.Edition}), {licence.Seats} seat(s).";
            }
            else
            {
                Message = "Activated.";
            }

            // The key is cleared only after success. On any failure it stays in the box so the
            // user can correct it.
            KeyInput = string.Empty;
        }
        catch (ActivationException ex)
        {
            // Only the failure reason enum is logged, never the key that was typed.
            Log.Warning("Activation failed: {Reason}.", ex.Reason);
            // Reasons without a mapping fall through to the exception's own message. Status is
            // left as it was before the attempt.
            Message = ex.Reason switch
            {
                ActivationFailureReason.UnknownKey =>
                    "That licence key is not recognised. Check for typos, or contact support if you believe this key is correct.",
                ActivationFailureReason.NoSeatsFree =>
                    "Every seat on this licence is already activated. Release a seat on another machine, or contact support for more seats.",
                ActivationFailureReason.Revoked =>
                    "This licence has been revoked. Contact support if you believe this is a mistake.",
                ActivationFailureReason.MalformedKey =>
                    "That licence key doesn't look right. Check for typos and try again.",
                _ => "Activation could not complete: " + ex.Message,
            };
        }
        catch (HttpRequestException ex)
        {
            // A network failure leaves Status unchanged, so the banner keeps showing the state
            // from before the attempt.
            Log.Warning(ex, "Could not reach the activation server.");
            Message = "Could not reach the activation server. Check your internet connection and try " +
                      "again — GallaRio keeps working without a licence until then.";
        }
        finally
        {
            // Runs on success, on a caught failure, and on any other exception, which still
            // propagates afterwards. This stops the buttons from staying disabled.
            IsBusy = false;
        }
    }

    /// <summary>
    /// Release is off when this machine holds no seat to give back. In Unreadable the
    /// seat is untouched. WrongMachine and Tampered still allow it.
    /// </summary>
    private bool CanRelease =>
        !IsBusy && Status.State is not (LicenceState.None or LicenceState.Unreadable or LicenceState.Deactivated);

    [RelayCommand(CanExecute = nameof(CanRelease))]
    private async Task Release()
    {
        // The same guard as the button, so a call made without CanExecute does nothing in None,
        // Unreadable or Deactivated.
        if (!CanRelease)
        {
            return;
        }

        IsBusy = true;
        try
        {
            await _licence.ReleaseAsync(CancellationToken.None).ConfigureAwait(true);
            // Current is read back rather than a state assumed, so the card shows what the service
            // now reports after the release.
            Status = _licence.Current;
            Message = "Licence seat released. You can now activate this key on another machine.";
        }
        catch (LicenceReleaseException ex)
        {
            Log.Warning(ex, "Could not release the licence seat.");
            // Status is refreshed on failure too, so the card matches whatever state the service
            // now holds.
            Status = _licence.Current;
            // The exception's own message is shown to the user unchanged.
            Message = ex.Message;
        }
        finally
        {
            IsBusy = false;
        }
    }
}
