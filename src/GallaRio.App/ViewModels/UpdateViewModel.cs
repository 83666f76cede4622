/*
 * Runs the update banner: a check asks the update source for an update and shows it as Pending
 * unless a job is running, the check throws, or its version equals the stored skipped version. The
 * install, skip and stop-checking commands act on Pending and on the persisted settings, and clear
 * the notification when they succeed. ShowsBanner is derived from notification, error and
 * dismissal state, and the change hooks re-raise it whenever any of those changes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.App.Services;

namespace GallaRio.App.ViewModels;

public sealed partial class UpdateViewModel : ObservableObject
{
    private readonly IUpdateSource _source;
    private readonly IUpdateSettingsStore _settings;
    /// <summary>
    /// Called at the start of every check; while it returns true, any shown update is cleared and
    /// the source is not contacted.
    /// </summary>
    private readonly Func<bool> _isJobInFlight;

    public UpdateViewModel(IUpdateSource source, IUpdateSettingsStore settings, Func<bool> isJobInFlight)
    {
        _source = source;
        _settings = settings;
        _isJobInFlight = isJobInFlight;
    }

    [ObservableProperty]
    private AvailableUpdate? _pending;

    [ObservableProperty]
    private bool _isNotificationVisible;

    [ObservableProperty]
    private string? _errorMessage;

    [ObservableProperty]
    private bool _isDismissed;

    [RelayCommand]
    private async Task CheckAsync(CancellationToken ct)
    {
        ErrorMessage = null;

        if (_isJobInFlight())
        {
            Pending = null;
            IsNotificationVisible = false;
            return;
        }

        AvailableUpdate? found;
        bool skipped;
        try
        {
            found = await _source.CheckAsync(ct);
            // Evaluated inside the try so that a settings load that throws is reported as a failed
            // check rather than escaping the command.
            skipped = found is not null && IsSkipped(found.Version);
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "The update check failed.");
            ErrorMessage = "Could not check for updates. See the log for details.";
            Pending = null;
            IsNotificationVisible = false;
            return;
        }

        if (found is null || skipped)
        {
            Pending = null;
            IsNotificationVisible = false;
            return;
        }

        Pending = found;
        IsNotificationVisible = true;
    }

    [RelayCommand]
    private async Task InstallNowAsync(CancellationToken ct)
    {
        AvailableUpdate? update = Pending;
        if (update is null)
        {
            return;
        }

        ErrorMessage = null;
        try
        {
            // The progress reporter is never observed here. If download or apply throws, Pending
            // and the notification are kept, so the user can retry the install.
            await _source.DownloadAsync(update, new Progress<int>(), ct);
            _source.ApplyAndRestart(update);
        }
        catch (Exception ex)
        {
            Serilog.Log.Warning(ex, "Installing the update failed.");
            ErrorMessage = "Could not install the update. See the log for details.";
            return;
        }

        IsNotificationVisible = false;
        Pending = null;
    }

    [RelayCommand]
    private void SkipThisVersion()
    {
        AvailableUpdate? found = Pending;
        if (found is null)
        {
            return;
        }

        // Loading first and saving a `with` copy keeps every other stored setting and changes only
        // SkippedVersion.
        _settings.Save(_settings.Load() with { SkippedVersion = found.Version });

        IsNotificationVisible = false;
        Pending = null;
    }

    [RelayCommand]
    private void StopCheckingOnStartup()
    {
        _settings.Save(_settings.Load() with { CheckOnStartup = false });

        IsNotificationVisible = false;
        Pending = null;
    }

    [RelayCommand]
    private void Dismiss()
    {
        IsDismissed = true;
    }

    private bool IsSkipped(string version)
    {
        string? skipped = _settings.Load().SkippedVersion;
        // Ordinal exact match, so "1.2" and "1.2.0" count as different versions and the second
        // would still be offered.
        return skipped is not null && string.Equals(version, skipped, StringComparison.Ordinal);
    }

    partial void OnIsNotificationVisibleChanged(bool value)
    {
        if (value)
        {
            // A newly shown update undoes an earlier Dismiss; without this, a dismissed banner
            // would stay hidden for later updates.
            IsDismissed = false;
        }

        OnPropertyChanged(nameof(ShowsBanner));
    }

    partial void OnErrorMessageChanged(string? value)
    {
        if (value is not null)
        {
            IsDismissed = false;
        }

        OnPropertyChanged(nameof(HasError));
        OnPropertyChanged(nameof(ShowsBanner));
    }

    partial void OnIsDismissedChanged(bool value)
    {
        OnPropertyChanged(nameof(ShowsBanner));
    }

    public bool HasError => ErrorMessage is not null;

    /// <summary>
    /// For example, an error with IsDismissed true is hidden until ErrorMessage is set to a
    /// non-null value again, which resets the dismissal.
    /// </summary>
    public bool ShowsBanner => (IsNotificationVisible || HasError) && !IsDismissed;
}
