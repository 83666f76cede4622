using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.Core.History;
using GallaRio.Core.Settings;

namespace GallaRio.App.ViewModels;

/// <summary>
/// The job history: a search over the recorded jobs, shown a page at a time, and how long records are kept.
/// </summary>
public sealed partial class HistoryViewModel : ObservableObject
{
    private const int PageSize = 50;

    private readonly JobHistoryStore _store;
    private readonly SettingsStore _settings;

    /// <summary>The filters of the page on show, so Load more continues the same search even after the boxes change.</summary>
    private (string? Text, Guid? Device, DateTimeOffset? From, DateTimeOffset? To) _shown;

    public HistoryViewModel(JobHistoryStore store, SettingsStore settings)
    {
        _store = store;
        _settings = settings;
        _retentionMonths = settings.Load().History.RetentionMonths;
    }

    public ObservableCollection<JobHistoryEntry> Entries { get; } = new();

    [ObservableProperty]
    private string? _searchText;

    [ObservableProperty]
    private IReadOnlyList<RecordedDevice> _recordedDevices = [];

    [ObservableProperty]
    private Guid? _deviceFilter;

    [RelayCommand]
    private void ShowAllDevices() => DeviceFilter = null;

    /// <summary>The first day searched, from its start.</summary>
    [ObservableProperty]
    private DateTime? _from;

    /// <summary>The last day searched, to its end.</summary>
    [ObservableProperty]
    private DateTime? _to;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedSpots))]
    private JobHistoryEntry? _selected;

    /// <summary>The selected job's spots as under-white/under-colour pairs.</summary>
    public string? SelectedSpots => JobHistoryText.SpotSummary(Selected?.SettingsJson);

    [ObservableProperty]
    [NotifyCanExecuteChangedFor(nameof(LoadMoreCommand))]
    private bool _hasMore;

    /// <summary>Why history cannot be used, or null when it can.</summary>
    public string? Unavailable => _store.Unavailable;

    /// <summary>How many months records are kept; null keeps them for ever. Saved, and applied at once.</summary>
    [ObservableProperty]
    private int? _retentionMonths;

    partial void OnRetentionMonthsChanged(int? value)
    {
        _settings.Save(_settings.Load() with { History = new HistorySettings(value) });
        if (value is > 0 && Unavailable is null)
        {
            _store.Prune(value.Value);
            SearchCommand.Execute(null);
        }
    }

    /// <summary>Shows the first page for the filters as they are.</summary>
    [RelayCommand]
    private async Task Search()
    {
        if (Unavailable is not null)
            return;

        _shown = (
            string.IsNullOrWhiteSpace(SearchText) ? null : SearchText.Trim(),
            DeviceFilter,
            From is { } from ? new DateTimeOffset(from.Date) : null,
            To is { } to ? new DateTimeOffset(to.Date.AddDays(1).AddTicks(-1)) : null);
        var filter = _shown;

        // The store blocks, so it is read off the UI thread.
        var (rows, devices) = await Task.Run(() => (
            _store.Search(filter.Text, filter.Device, filter.From, filter.To, PageSize + 1),
            _store.RecordedDevices()));

        Entries.Clear();
        Show(rows);
        RecordedDevices = devices;
    }

    private bool CanLoadMore => HasMore;

    /// <summary>Adds the next page: the rows older than the last one shown.</summary>
    [RelayCommand(CanExecute = nameof(CanLoadMore))]
    private async Task LoadMore()
    {
        if (Entries.Count == 0)
            return;

        var filter = _shown;
        var last = Entries[^1];
        var rows = await Task.Run(() =>
            _store.Search(filter.Text, filter.Device, filter.From, filter.To, PageSize + 1, last));
        Show(rows);
    }

    /// <summary>
    /// One row more than a page is asked for: its presence says there are more.
    /// </summary>
    private void Show(IReadOnlyList<JobHistoryEntry> rows)
    {
        foreach (var row in rows.Take(PageSize))
            Entries.Add(row);
        HasMore = rows.Count > PageSize;
    }
}
