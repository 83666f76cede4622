/*
 * View model for choosing which Photoshop installation the app drives. Current holds the resolved
 * selection; Redetect re-resolves it from stored settings, while SelectCandidate and Browse save a
 * new manual choice through Persist, which saves, re-resolves and rebuilds Candidates. Each change
 * to Current refreshes ShowsProblem and ProblemText and forwards the selection to the engine when
 * one was supplied. While IsSelectionLocked is true the three commands are disabled, and commands
 * return early when a dependency they need is null.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.App.Services;
using GallaRio.Core.Settings;
using GallaRio.Photoshop;

namespace GallaRio.App.ViewModels;

public sealed partial class PhotoshopSettingsViewModel : ObservableObject
{
    private readonly SettingsStore? _settingsStore;
    private readonly PhotoshopLocator? _locator;
    private readonly IPhotoshopBrowseDialog? _browseDialog;
    private readonly SwitchablePhotoshopEngine? _engine;

    [ObservableProperty] private PhotoshopSelection _current;

    public PhotoshopSettingsViewModel(
        PhotoshopSelection selection,
        IReadOnlyList<PhotoshopCandidate> candidates,
        SettingsStore? settingsStore = null,
        PhotoshopLocator? locator = null,
        IPhotoshopBrowseDialog? browseDialog = null,
        SwitchablePhotoshopEngine? engine = null)
    {
        _current = selection;
        _settingsStore = settingsStore;
        _locator = locator;
        _browseDialog = browseDialog;
        _engine = engine;
        Candidates = new ObservableCollection<PhotoshopCandidate>(candidates);
    }

    public ObservableCollection<PhotoshopCandidate> Candidates { get; }
    public bool ShowsProblem => Current.Installation is null || Current.AutomationMayFail || Current.ManualSelectionWasDiscarded;

    /// <summary>
    /// Joins the guidance text and the discard notice with a space, giving an empty string when
    /// neither applies, even if ShowsProblem is true.
    /// </summary>
    public string ProblemText
    {
        get
        {
            var parts = new List<string>(2);
            if (!string.IsNullOrWhiteSpace(Current.Guidance))
            {
                parts.Add(Current.Guidance!);
            }
            if (Current.ManualSelectionWasDiscarded)
            {
                parts.Add("Your manually selected Photoshop could not be found, so GallaRio fell back to automatic detection.");
            }
            return string.Join(" ", parts);
        }
    }

    /// <summary>
    /// Changing the lock re-queries CanExecute on all three commands so bound buttons enable or
    /// disable at once.
    /// </summary>
    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(RedetectCommand), nameof(BrowseCommand), nameof(SelectCandidateCommand))]
    private bool _isSelectionLocked;

    [RelayCommand(CanExecute = nameof(CanChangeSelection))]
    private void Redetect()
    {
        // The lock is checked again because Execute can be called without consulting CanExecute.
        if (IsSelectionLocked || _settingsStore is null || _locator is null)
        {
            return;
        }
        var settings = _settingsStore.Load();
        // Nothing is saved here; the stored manual values are simply resolved again.
        Current = PhotoshopSelection.Resolve(
            _locator,
            settings.Photoshop?.ManualProgId,
            settings.Photoshop?.ManualExecutablePath);
        RefreshCandidates();
    }

    [RelayCommand(CanExecute = nameof(CanSelectCandidate))]
    private void SelectCandidate(PhotoshopCandidate? candidate)
    {
        if (IsSelectionLocked || candidate is null || _settingsStore is null || _locator is null)
        {
            return;
        }
        // Storing the ProgId with a null path keeps only one kind of manual choice in settings.
        Persist(new PhotoshopSettings(candidate.ProgId, null));
    }

    [ObservableProperty] private string? _settingsWarning;

    [RelayCommand(CanExecute = nameof(CanChangeSelection))]
    private void Browse()
    {
        if (IsSelectionLocked || _settingsStore is null || _locator is null || _browseDialog is null)
        {
            return;
        }
        var path = _browseDialog.PickExecutable();
        // A cancelled or blank pick leaves the stored settings untouched.
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }
        Persist(new PhotoshopSettings(null, path));
    }

    partial void OnCurrentChanged(PhotoshopSelection value)
    {
        OnPropertyChanged(nameof(ShowsProblem));
        OnPropertyChanged(nameof(ProblemText));
        _engine?.UpdateSelection(value);
    }

    private bool CanChangeSelection => !IsSelectionLocked;
    /// <summary>
    /// The parameter is unused but matches the command's parameter type.
    /// </summary>
    private bool CanSelectCandidate(PhotoshopCandidate? candidate) => !IsSelectionLocked;

    private void Persist(PhotoshopSettings photoshop)
    {
        // Callers have already checked that the store and locator are non-null; only the Photoshop
        // section of freshly loaded settings is replaced.
        var settings = _settingsStore!.Load() with { Photoshop = photoshop };
        // The result of Save replaces any earlier warning.
        SettingsWarning = _settingsStore.Save(settings);
        Current = PhotoshopSelection.Resolve(_locator!, photoshop.ManualProgId, photoshop.ManualExecutablePath);
        RefreshCandidates();
    }

    private void RefreshCandidates()
    {
        // Refilling the same instance keeps existing bindings to Candidates attached.
        Candidates.Clear();
        foreach (var candidate in _locator!.FindAllCandidates())
        {
            Candidates.Add(candidate);
        }
    }
}
