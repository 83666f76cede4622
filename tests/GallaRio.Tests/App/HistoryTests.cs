/*
 * Each test writes job rows into the JobHistoryStore taken from the same AppGraph as the
 * HistoryViewModel, so the view model's search reads exactly those rows. A test then sets filters,
 * retention or a selection, runs or awaits the search command, and checks the shown names, the
 * device list, the stored rows or the spot summary. Each test instance gets its own graph, and
 * Dispose releases it.
 */
using System.Text.Json;
using GallaRio.App.ViewModels;
using GallaRio.Core.Devices;
using GallaRio.Core.History;
using GallaRio.Core.Storage;
using GallaRio.Photoshop;

namespace GallaRio.Tests.App;

public sealed class HistoryTests : IDisposable
{
    /// <summary>Noon on 1 March 2026 on this machine's clock, as the date boxes read it.</summary>
    private static readonly DateTimeOffset T0 = new(new DateTime(2026, 3, 1, 12, 0, 0));
    /// <summary>
    /// New ids are made once per test class load. Record labels a row "Roland" only when the Roland
    /// id is passed; every other row is labelled "Epson".
    /// </summary>
    private static readonly Guid Epson = Guid.NewGuid(), Roland = Guid.NewGuid();

    private readonly AppGraph _graph = new();
    private readonly JobHistoryStore _store;
    private readonly HistoryViewModel _history;

    public HistoryTests()
    {
        _store = _graph.Get<JobHistoryStore>();
        _history = _graph.Get<HistoryViewModel>();
    }

    public void Dispose() => _graph.Dispose();

    private IEnumerable<string> Names => _history.Entries.Select(e => e.SourceName);

    /// <summary>
    /// Start and end share one time. Source and output paths are built as "/in/" and "/out/" plus
    /// the name, and the status is "succeeded". Device defaults to Epson and the settings JSON
    /// defaults to "{}".
    /// </summary>
    private void Record(string name, DateTimeOffset started, Guid? device = null, string settings = "{}")
        => _store.Record(new JobHistoryEntry(0, started, started, "/in/" + name, name, 1, "aa", 1, 600,
            device ?? Epson, device == Roland ? "Roland" : "Epson", settings, "/out/" + name, "Tiff", "succeeded",
            null, null, 1));

    [Fact]
    public async Task Search_shows_newest_first_and_load_more_continues_the_shown_search()
    {
        // Jobs are one minute apart, so job51 is newest. A page of 50 runs from job51 down to
        // job02, which leaves job01 and job00 for load more.
        for (var i = 0; i < 52; i++)
            Record($"job{i:00}.pdf", T0.AddMinutes(i));

        await _history.SearchCommand.ExecuteAsync(null);

        Assert.Equal(50, _history.Entries.Count);
        Assert.Equal(("job51.pdf", "job02.pdf"), (Names.First(), Names.Last()));
        Assert.True(_history.LoadMoreCommand.CanExecute(null));

        // The text is changed before loading more. The full 52 still arrive because load more
        // continues the search already shown; with the new text, only job51 would match.
        _history.SearchText = "job51";
        await _history.LoadMoreCommand.ExecuteAsync(null);

        Assert.Equal(Enumerable.Range(0, 52).Reverse().Select(i => $"job{i:00}.pdf"), Names);
        Assert.False(_history.HasMore);
        Assert.False(_history.LoadMoreCommand.CanExecute(null));
    }

    /// <summary>
    /// The device column maps 0 to no filter, 1 to Epson and 2 to Roland. The day columns are day
    /// offsets from T0's date. Text is trimmed and matched case-insensitively, and a
    /// whitespace-only search text counts as no text.
    /// </summary>
    [Theory]
    [InlineData(" BLUE ", 0, null, null, new[] { "blue-2.pdf", "Blue.pdf" })]
    [InlineData("  ", 2, null, null, new[] { "Blue.pdf" })]
    [InlineData("blue", 1, null, null, new[] { "blue-2.pdf" })]
    [InlineData(null, 0, 1, null, new[] { "blue-2.pdf", "Blue.pdf" })]
    [InlineData(null, 0, null, 0, new[] { "red.pdf" })]
    public async Task Filters_narrow_the_search(string? text, int device, int? fromDay, int? toDay, string[] expected)
    {
        // red.pdf is at 23:00 on day 0. So From on day 1 drops it, and To on day 0 still keeps it,
        // meaning To covers its whole day.
        Record("red.pdf", T0.AddHours(11));
        Record("Blue.pdf", T0.AddDays(1), Roland);
        Record("blue-2.pdf", T0.AddDays(2));
        _history.SearchText = text;
        _history.DeviceFilter = device switch { 1 => Epson, 2 => Roland, _ => null };
        _history.From = fromDay is { } f ? T0.Date.AddDays(f) : null;
        _history.To = toDay is { } t ? T0.Date.AddDays(t) : null;

        await _history.SearchCommand.ExecuteAsync(null);

        Assert.Equal(expected, Names);
        // Both recorded devices are listed whatever filter is set.
        Assert.Equal(["Epson", "Roland"], _history.RecordedDevices.Select(d => d.Name));
    }

    [Theory]
    [InlineData(3, new[] { "new.pdf" })]
    [InlineData(null, new[] { "new.pdf", "old.pdf" })]
    public async Task A_retention_change_is_saved_and_applied_at_once(int? months, string[] kept)
    {
        // old.pdf is just over three months old and new.pdf one day old. A three-month retention
        // therefore removes only old.pdf, and no retention (null) keeps both.
        Record("old.pdf", DateTimeOffset.UtcNow.AddMonths(-3).AddDays(-1));
        Record("new.pdf", DateTimeOffset.UtcNow.AddDays(-1));
        // Setting RetentionMonths starts the search, and ExecutionTask waits for it. Starting from
        // 12 makes the later assignment a change in both cases.
        _history.RetentionMonths = 12;
        await _history.SearchCommand.ExecutionTask!;

        _history.RetentionMonths = months;
        await _history.SearchCommand.ExecutionTask!;

        // The new retention is saved to settings, prunes the store, and refreshes the shown
        // entries.
        Assert.Equal(months, _graph.Settings.History.RetentionMonths);
        Assert.Equal(kept, _store.Search(null, null, null, null, 10).Select(e => e.SourceName));
        Assert.Equal(kept, Names);
    }

    [Fact]
    public async Task A_selected_job_shows_its_recorded_spots()
    {
        // The request carries two spots. SelectedSpots later joins one pair per spot from this
        // recorded request as "85/0, 96/94".
        var request = new PhotoshopRequest(1, "/in/a.pdf", 1, 600, true, false, null,
            new PhotoshopOutput("/out", "a", OutputFormat.Tiff),
            [new PhotoshopSpot("White", SpotModification.None, 0, 85, 0, 15),
             new PhotoshopSpot("Gloss", SpotModification.Expand, 2, 96, 94, 15)]);
        Record("a.pdf", T0, settings: JsonSerializer.Serialize(request, JsonStore.Options));
        // b.pdf's settings JSON is not a recorded request, so selecting it gives no spot summary.
        Record("b.pdf", T0.AddMinutes(1), settings: """{"schema":2}""");
        await _history.SearchCommand.ExecuteAsync(null);
        var changed = new List<string?>();
        _history.PropertyChanged += (_, e) => changed.Add(e.PropertyName);

        // Entries are newest first, so index 1 is a.pdf and index 0 is b.pdf.
        _history.Selected = _history.Entries[1];
        Assert.Equal("85/0, 96/94", _history.SelectedSpots);
        Assert.Contains(nameof(HistoryViewModel.SelectedSpots), changed);

        _history.Selected = _history.Entries[0];
        Assert.Null(_history.SelectedSpots);
    }
}
