/*
 * Holds an editable copy of one device profile's fields, seeded from the profile in the
 * constructor. An edit to any field, to the spot list or inside a spot goes through Edited. Edited
 * sets IsDirty and revalidates the profile that ToProfile rebuilds from the current values, so
 * Problems follows each change. Save validates once more, writes only a valid profile to the
 * repository and clears the dirty flag. ConfirmClose asks before unsaved edits are dropped.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.App.Services;
using GallaRio.Core.Devices;
using GallaRio.Core.Jobs;

namespace GallaRio.App.ViewModels;

/// <summary>
/// The device editor: an editable copy of every field of one device profile, saved only when it is valid.
/// </summary>
public sealed partial class DeviceEditorViewModel : ObservableObject, ICloseGuard
{
    private readonly DeviceProfile _device;
    private readonly DeviceRepository _repository;
    private readonly IFolderBrowseDialog _folders;
    private readonly IWarningPrompt _prompt;

    public DeviceEditorViewModel(DeviceProfile device, DeviceRepository repository,
        IFolderBrowseDialog folders, IWarningPrompt prompt)
    {
        _device = device;
        _repository = repository;
        _folders = folders;
        _prompt = prompt;

        // The backing fields are set directly, so no change notification runs and the editor opens
        // with IsDirty false.
        _name = device.Name;
        _pageNumber = device.Defaults.PageNumber;
        _dpi = device.Defaults.Dpi;
        _antiAlias = device.Defaults.AntiAlias;
        _autoSave = device.Defaults.AutoSave;
        _removeTransparentPixels = device.Defaults.RemoveTransparentPixels;
        _transparencyThreshold = device.Defaults.TransparencyThreshold;
        _folder = device.Output.Folder;
        _format = device.Output.Format;
        _fileNameTemplate = device.Output.FileNameTemplate;
        _paperWidthMm = device.Media.PaperWidthMm;
        _designDistanceMm = device.Media.DesignDistanceMm;
        _checkColor = device.Preview.CheckColor;
        // Existing spots are added before the CollectionChanged handler below is attached, so
        // loading them does not count as an edit.
        foreach (var spot in device.Spots)
            Track(new SpotViewModel(spot));
        Spots.CollectionChanged += (_, _) => Edited();
        // Set on the field so that a stored profile that is already invalid shows its problems at
        // once without being marked dirty.
        _problems = DeviceImportValidator.Validate(ToProfile()).Problems;
    }

    [ObservableProperty] private string _name;
    [ObservableProperty] private int _pageNumber;
    [ObservableProperty] private int _dpi;
    [ObservableProperty] private bool _antiAlias;
    [ObservableProperty] private bool _autoSave;
    [ObservableProperty] private bool _removeTransparentPixels;
    [ObservableProperty] private int _transparencyThreshold;
    [ObservableProperty] private string? _folder;
    [ObservableProperty] private OutputFormat _format;
    [ObservableProperty] private string _fileNameTemplate;
    [ObservableProperty] private int _paperWidthMm;
    [ObservableProperty] private int _designDistanceMm;
    [ObservableProperty] private string _checkColor;

    public ObservableCollection<SpotViewModel> Spots { get; } = new();

    /// <summary>The placeholders the file-name template can hold.</summary>
    public IReadOnlyList<FileNamePlaceholder> Placeholders => OutputFileNameBuilder.Placeholders;

    /// <summary>What stops the profile from being saved; empty when it can be.</summary>
    [ObservableProperty] private IReadOnlyList<string> _problems;

    /// <summary>True while there are edits that have not been saved.</summary>
    [ObservableProperty] private bool _isDirty;

    /// <summary>Every edit of a field marks the profile dirty and checks it again.</summary>
    protected override void OnPropertyChanged(PropertyChangedEventArgs e)
    {
        base.OnPropertyChanged(e);
        // Edited sets IsDirty and Problems itself. Letting their notifications through would call
        // Edited again on each of its own changes, without end.
        if (e.PropertyName is not (nameof(IsDirty) or nameof(Problems)))
            Edited();
    }

    private void Edited()
    {
        IsDirty = true;
        Problems = DeviceImportValidator.Validate(ToProfile()).Problems;
    }

    private void Track(SpotViewModel spot)
    {
        // A change inside a spot counts as an edit of the profile too.
        spot.PropertyChanged += (_, _) => Edited();
        Spots.Add(spot);
    }

    [RelayCommand]
    private void BrowseFolder()
    {
        var folder = _folders.PickFolder();
        if (folder is not null)
            Folder = folder;
    }

    [RelayCommand]
    private void AddSpot() => Track(new SpotViewModel());

    [RelayCommand]
    private void RemoveSpot(SpotViewModel? spot)
    {
        // Removal raises CollectionChanged, which marks the profile dirty.
        if (spot is not null)
            Spots.Remove(spot);
    }

    /// <summary>Saves the profile when it is valid; otherwise its problems stay on show.</summary>
    [RelayCommand]
    private void Save()
    {
        var profile = ToProfile();
        var result = DeviceImportValidator.Validate(profile);
        Problems = result.Problems;
        if (!result.IsValid)
            return;

        _repository.Save(profile);
        // Cleared only after the repository's Save returns, so an exception from it leaves the
        // edits marked unsaved.
        IsDirty = false;
    }

    /// <summary>Closing keeps nothing unsaved unless the operator agrees to discard it.</summary>
    public bool ConfirmClose()
        => !IsDirty || _prompt.Confirm($"Discard the unsaved changes to the device '{Name}'?");

    /// <summary>
    /// Starts from the original record, so anything not listed here, such as the Id, is kept. Spots
    /// come back in list order through each SpotViewModel.ToDefinition.
    /// </summary>
    private DeviceProfile ToProfile() => _device with
    {
        Name = Name,
        Defaults = new DeviceDefaults(PageNumber, Dpi, AntiAlias, AutoSave, RemoveTransparentPixels, TransparencyThreshold),
        Output = new DeviceOutput(Folder!, Format, FileNameTemplate),
        Media = new DeviceMedia(PaperWidthMm, DesignDistanceMm),
        Preview = new DevicePreview(CheckColor),
        Spots = Spots.Select(spot => spot.ToDefinition()).ToList(),
    };
}
