using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using GallaRio.Core.Devices;
using GallaRio.Imaging;

namespace GallaRio.App.ViewModels;

public sealed partial class JobSettingsViewModel : ObservableObject
{
    public ObservableCollection<SpotViewModel> Spots { get; } = new();

    [ObservableProperty]
    private int _pageNumber = 1;

    /// <summary>
    /// Edits to spot properties not named here raise neither ProducedSpots nor the underbase event.
    /// </summary>
    private static readonly HashSet<string> UnderbaseRelevantSpotProperties = new()
    {
        nameof(SpotViewModel.Modification),
        nameof(SpotViewModel.ModifyValuePx),
        nameof(SpotViewModel.UnderWhitePercent),
        nameof(SpotViewModel.UnderColorPercent),
        nameof(SpotViewModel.Fuzziness),
        nameof(SpotViewModel.Output),
        nameof(SpotViewModel.Enabled),
        nameof(SpotViewModel.Name),
    };

    /// <summary>
    /// Range message for <see cref="Dpi"/>. Commit is validate-then-assign against
    /// <c>DeviceDefaults.IsValidDpi</c>: a valid value assigns, an invalid one leaves the
    /// underlying value untouched and surfaces the range message.
    /// LoadFrom/Clear write the backing field directly (device data and the clear state are
    /// in range by construction), keeping this path's invariant intact.
    /// </summary>
    [ObservableProperty]
    private string? _dpiValidationError;

    public int Dpi
    {
        get => _dpi;
        set
        {
            if (!DeviceDefaults.IsValidDpi(value))
            {
                // The stored value and Dpi stay unchanged, and no change notification is raised
                // for them.
                DpiValidationError = "DPI must be between 72 and 2880.";
                return;
            }

            // The error is cleared before assigning, so re-entering the current valid value still
            // removes a stale message.
            DpiValidationError = null;
            if (SetProperty(ref _dpi, value))
            {
                NotifyUnderbaseRelevantSettingsChanged();
            }
        }
    }

    private int _dpi = DeviceDefaults.FallbackDpi;

    [ObservableProperty]
    private bool _antiAlias = true;

    /// <summary>
    /// Transparency threshold, coerced on assignment so commit and load agree on the same value.
    /// A change re-notifies the soft-area message and the removal threshold.
    /// </summary>
    public int TransparencyThreshold
    {
        get => _transparencyThreshold;
        set
        {
            var coerced = DeviceDefaults.ClampTransparencyThreshold(value);
            if (SetProperty(ref _transparencyThreshold, coerced))
            {
                OnPropertyChanged(nameof(SoftAreaMessage));
                OnPropertyChanged(nameof(RemovalThreshold));
            }
            else if (coerced != value)
            {
                // No property change to notify, but the setter was invoked (binding wrote it)
                // and coercion altered it — notify so the UI never shows pre-coercion text.
                OnPropertyChanged(nameof(TransparencyThreshold));
            }
        }
    }
    private int _transparencyThreshold = DeviceDefaults.DefaultTransparencyThreshold;

    /// <summary>
    /// Opt-in flag (off by default). While off, soft areas produce a warning; while on,
    /// <see cref="RemovalThreshold"/> carries the <see cref="TransparencyThreshold"/>.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SoftAreaMessage))]
    [NotifyPropertyChangedFor(nameof(RemovalThreshold))]
    private bool _removeTransparentPixels;

    [ObservableProperty]
    private bool _autoSave;

    /// <summary>
    /// Alpha census of the loaded artwork: how much of the art is not fully opaque.
    /// Null until an artwork is loaded.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSoftAreas))]
    [NotifyPropertyChangedFor(nameof(SoftAreaMessage))]
    private AlphaCensus? _artworkAlpha;

    /// <summary>
    /// Raised whenever an underbase-relevant setting changes, including per-spot properties.
    /// </summary>
    public event EventHandler? UnderbaseRelevantSettingsChanged;

    private void NotifyUnderbaseRelevantSettingsChanged()
    {
        UnderbaseRelevantSettingsChanged?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>The images that will be produced, in the order they appear in the device profile.</summary>
    public IReadOnlyList<SpotViewModel> ProducedSpots =>
        Spots.Where(spot => spot.IsProduced).ToList();

    /// <summary>
    /// This is false while no artwork has been loaded.
    /// </summary>
    public bool HasSoftAreas => ArtworkAlpha?.HasSoftPixels == true;

    /// <summary>
    /// Soft-area message: null when the artwork has no soft pixels. Flag off → the warning;
    /// flag on → the threshold effect. Copy from <see cref="SoftAreaMessages"/>.
    /// </summary>
    public string? SoftAreaMessage
    {
        get
        {
            // With no census, or no soft pixels, there is no message in either flag state.
            if (ArtworkAlpha is not { HasSoftPixels: true } census)
            {
                return null;
            }

            return RemoveTransparentPixels
                ? SoftAreaMessages.ThresholdEffect(census, TransparencyThreshold)
                : SoftAreaMessages.Warning(census);
        }
    }

    /// <summary>
    /// The removal threshold — <see cref="TransparencyThreshold"/> while the
    /// flag is on, null while off.
    /// </summary>
    public int? RemovalThreshold => RemoveTransparentPixels ? TransparencyThreshold : null;

    /// <summary>Loads the editable settings for a selected device profile into this view model.</summary>
    public void LoadFrom(DeviceProfile device)
    {
        // Unhook before clearing, because Clear does not detach handlers and removed spots would
        // otherwise keep driving ProducedSpots and the underbase event.
        foreach (var oldSpot in Spots)
        {
            oldSpot.PropertyChanged -= OnSpotPropertyChanged;
        }
        Spots.Clear();
        // Disabled device spots get no view model and never appear or produce output.
        foreach (var def in device.Spots.Where(s => s.Enabled))
        {
            var vm = new SpotViewModel(def);
            vm.PropertyChanged += OnSpotPropertyChanged;
            Spots.Add(vm);
        }
        PageNumber = device.Defaults.PageNumber;
        // Writing the field bypasses the setter, so no per-field underbase event fires and the
        // single raise at the end covers the whole load. This is why Dpi must be notified by hand
        // below.
        _dpi = DeviceDefaults.CoerceDpi(device.Defaults.Dpi); // in range by coercion
        OnPropertyChanged(nameof(Dpi));
        DpiValidationError = null;
        AntiAlias = device.Defaults.AntiAlias;
        // Coerce the device default through the same path the Threshold box uses, so no
        // out-of-range value can be shown or staged.
        TransparencyThreshold = device.Defaults.TransparencyThreshold;
        RemoveTransparentPixels = device.Defaults.RemoveTransparentPixels;
        AutoSave = device.Defaults.AutoSave;
        // ProducedSpots builds a new list on every read, so it must be re-notified after Spots is
        // rebuilt.
        OnPropertyChanged(nameof(ProducedSpots));
        // This is raised once even when no setting actually differs, so listeners always refresh
        // after a load.
        NotifyUnderbaseRelevantSettingsChanged();
    }

    /// <summary>Empties the editable settings.</summary>
    public void Clear()
    {
        // Detach for the same reason as in LoadFrom, so cleared spots stop raising events here.
        foreach (var oldSpot in Spots)
        {
            oldSpot.PropertyChanged -= OnSpotPropertyChanged;
        }
        Spots.Clear();
        PageNumber = 1;
        // This goes through the field for the same reason as in LoadFrom, and the single event at
        // the end covers it.
        _dpi = DeviceDefaults.FallbackDpi; // in range by construction
        OnPropertyChanged(nameof(Dpi));
        DpiValidationError = null;
        AntiAlias = true;
        TransparencyThreshold = DeviceDefaults.DefaultTransparencyThreshold;
        RemoveTransparentPixels = false;
        AutoSave = false;
        OnPropertyChanged(nameof(ProducedSpots));
        NotifyUnderbaseRelevantSettingsChanged();
    }

    // Per-spot edits that affect the underbase re-notify ProducedSpots and
    // raise UnderbaseRelevantSettingsChanged.
    private void OnSpotPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null property name, the convention for "all properties changed", is ignored here just
        // like names outside the set, so it raises nothing.
        if (e.PropertyName is null || !UnderbaseRelevantSpotProperties.Contains(e.PropertyName))
        {
            return;
        }

        OnPropertyChanged(nameof(ProducedSpots));
        NotifyUnderbaseRelevantSettingsChanged();
    }
}
