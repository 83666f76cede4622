/*
 * Loads a PDF and shows its current page in several preview panes. Each page is rendered off the
 * UI thread into a pixel buffer, then composited per pane: over white, over the device check
 * colour, or as a greyscale underbase ink map. Each pane's result is published as a
 * WriteableBitmap. One single-permit semaphore serializes every touch of the document and the
 * caches. Generation counters for the document, the page render and each pane let stale work drop
 * its result. Settings setters start fire-and-forget pane recomposes, and Dispose relies on
 * ExitPdfiumGate to close the document once the current gate holder leaves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using GallaRio.Core.Devices;
using GallaRio.Core.Settings;
using GallaRio.Imaging;
using GallaRio.Imaging.Underbase;
using Serilog;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GallaRio.App.ViewModels;

public sealed partial class PreviewViewModel : ObservableObject, IDisposable
{
    private const double DefaultJobDpi = 600;
    private const int DefaultUnderPercent = 100;
    private const byte ThresholdFallbackValue = 250;
    private readonly PreviewSettings _settings;
    /// <summary>
    /// Single-entry cache of the transparency-cleaned buffer, matched on both render key and
    /// threshold, so the panes of one render share a single cleaning pass; LoadAsync clears it.
    /// </summary>
    private (RenderKey Key, int Threshold, PixelBuffer Buffer)? _cleaned;
    /// <summary>
    /// Zero means no removal; SetTransparencyRemoval only ever stores a value that
    /// TransparencyRemoval.Removes accepts, or zero.
    /// </summary>
    private int _removalThreshold;
    /// <summary>
    /// Running sum of Pixels.Length over the underbase cache entries, raised on insert and lowered
    /// on eviction; LoadAsync resets it together with the cache.
    /// </summary>
    private long _underbaseCacheBytes;
    private const int MaxUnderbaseCacheEntries = 16;
    /// <summary>
    /// 128 MiB, that is 134,217,728; the loop in ComposeUnderbase compares it with the running byte
    /// sum.
    /// </summary>
    private const long MaxUnderbaseCacheBytes = 128L * 1024 * 1024;
    private PdfDocument? _document;
    /// <summary>
    /// Set only by Dispose; the census checks it before and after taking the gate, and
    /// ExitPdfiumGate checks it to close the document when the gate holder leaves.
    /// </summary>
    private volatile bool _disposed;
    /// <summary>
    /// Incremented by each load and included in RenderKey, so buffers cached for an earlier
    /// document can never match; LoadAsync also compares it to learn whether a newer load replaced
    /// its document.
    /// </summary>
    private int _documentGeneration;
    /// <summary>
    /// Raised by LoadAsync, by each page render and by Dispose; every render and pane recompose
    /// captures it and abandons its result when the value has moved on.
    /// </summary>
    private int _renderGeneration;
    /// <summary>
    /// One slot per PreviewPaneKind value, indexed by (int)kind, holding that kind's latest
    /// recompose task; only PendingWorkForTest reads it.
    /// </summary>
    private readonly Task[] _lastPaneWork;
    /// <summary>
    /// True while SetUnderbaseSpots rewrites the tabs, so the selection-changed handler stays
    /// silent and ShowChosenSpot runs just once afterwards.
    /// </summary>
    private bool _syncingSpotTabs;

    public PreviewViewModel(PreviewSettings settings)
    {
        _settings = settings;
        // Every slot starts as a completed task, so waiting on all of them works before any pane
        // update has run.
        _lastPaneWork =
        [
            .. Enum.GetValues<PreviewPaneKind>().Select(_ => Task.CompletedTask),
        ];
        // Panes follow the order of settings.VisiblePanes, and every pane gets the same
        // ViewTransform instance.
        foreach (var kind in settings.VisiblePanes)
            Panes.Add(new PreviewPaneViewModel(kind, TitleFor(kind), Transform));
        // Subscribes only when the settings include an underbase pane; panes are added only in
        // this constructor.
        if (UnderbasePane is not null)
            UnderbasePane.PropertyChanged += OnUnderbasePanePropertyChanged;
    }

    /// <summary>
    /// Null when the settings omit the underbase pane, and every use of it handles that case.
    /// </summary>
    private PreviewPaneViewModel? UnderbasePane => Panes.FirstOrDefault(p => p.Kind == PreviewPaneKind.Underbase);
    public ViewTransform Transform { get; } = new();
    public ObservableCollection<PreviewPaneViewModel> Panes { get; } = [];
    /// <summary>
    /// Any change to the page number or page count makes the four navigation commands re-evaluate
    /// CanExecute; with 1 of 1 all four are disabled.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(FirstPageCommand), nameof(PreviousPageCommand), nameof(NextPageCommand), nameof(LastPageCommand))]
    private int _pageNumber = 1;
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(FirstPageCommand), nameof(PreviousPageCommand), nameof(NextPageCommand), nameof(LastPageCommand))]
    private int _pageCount = 1;
    private bool CanGoBack => PageNumber > 1;
    private bool CanGoForward => PageNumber < PageCount;
    /// <summary>
    /// Null means no artwork is shown; HasArtwork and the millimetre sizes are derived from it and
    /// are notified along with it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasArtwork)), NotifyPropertyChangedFor(nameof(ArtworkWidthMm)), NotifyPropertyChangedFor(nameof(ArtworkHeightMm))]
    private PageSize? _currentPageSize;
    [ObservableProperty] private AlphaCensus? _alphaCensus;
    /// <summary>
    /// Chains every census task through WhenAll so that the pending-work task for tests also waits
    /// for outstanding censuses.
    /// </summary>
    private Task _censusWork = Task.CompletedTask;
    private const double CensusDpi = 72; // small, fast census renders
    private const int CensusMaxSidePx = 1200;

    public bool HasArtwork => CurrentPageSize is not null;
    public double? ArtworkWidthMm => CurrentPageSize?.WidthMm;
    public double? ArtworkHeightMm => CurrentPageSize?.HeightMm;

    /// <summary>The artwork's transparency profile. Opens its OWN document — a second PDFium handle —
    /// so the census never depends on the preview document, which a reload may close; its result is simply
    /// unused when its document turns out not to be current. Reads are serialized by the same gate as the preview renders.</summary>
    public Task<AlphaCensus?> CensusOfAsync(string path, int pageNumber)
    {
        var work = CensusOfCoreAsync(path, pageNumber);
        // The work has already started; the chained task only accumulates, and the caller gets
        // this census's own task.
        _censusWork = Task.WhenAll(_censusWork, work);
        return work;
    }

    private async Task<AlphaCensus?> CensusOfCoreAsync(string path, int pageNumber)
    {
        if (_disposed)
            return null;
        // Resuming on the captured context keeps ExitPdfiumGate and the caller's continuation on
        // the UI thread.
        await _pdfiumGate.WaitAsync().ConfigureAwait(true);
        try
        {
            // Checked again after the wait, because Dispose may have run while this census was
            // queued on the gate.
            if (_disposed)
                return null;
            return await Task.Run(() =>
            {
                try
                {
                    using var doc = PdfDocument.Open(path);
                    // Turns the 1-based page into a 0-based index clamped to the document; for
                    // example, page 9 of a 5-page file reads index 4, and page 0 reads index 0.
                    var index = Math.Clamp(pageNumber, 1, doc.PageCount) - 1;
                    var size = doc.GetPageSize(index);
                    // Large page: the cap wins (scale below the fixed DPI); a small-format page renders at the natural DPI.
                    double sidePoints = Math.Max(1, Math.Max(size.WidthPoints, size.HeightPoints));
                    // Worked example: for an 842 pt side, 1200·72/842 ≈ 102.6, so the 72 DPI
                    // census value wins. For a 3000 pt side, 1200·72/3000 = 28.8 DPI, which gives
                    // exactly 1200 px.
                    var dpi = Math.Min(CensusDpi, CensusMaxSidePx * 72d / sidePoints);
                    return AlphaCensus.Of(PdfPageRenderer.Render(doc, index, dpi));
                }
                catch (Exception e) when (e is PdfLoadException or IOException or OutOfMemoryException)
                {
                    // Unreadable or corrupt artwork: there is no census — the caller simply shows none.
                    return null;
                }
            }).ConfigureAwait(true);
        }
        finally
        {
            // Leaves through ExitPdfiumGate rather than a plain Release, so a Dispose that
            // happened during the census still closes the preview document.
            ExitPdfiumGate();
        }
    }

    [ObservableProperty] private string? _loadFailureMessage;
    public bool HasLoadFailure => LoadFailureMessage is not null;

    partial void OnLoadFailureMessageChanged(string? value) => OnPropertyChanged(nameof(HasLoadFailure));

    /// <summary>
    /// Any pane kind not named here is titled with its enum name.
    /// </summary>
    private static string TitleFor(PreviewPaneKind kind) => kind switch
    {
        PreviewPaneKind.White => "White",
        PreviewPaneKind.Check => "Check",
        PreviewPaneKind.Underbase => "Underbase",
        _ => kind.ToString()
    };

    public async Task LoadAsync(string path)
    {
        ObjectDisposedException.ThrowIf(_disposed, this);
        // Raised before waiting on the gate, so a page render already queued behind the gate
        // abandons itself once it gets in.
        _renderGeneration++;
        Transform.Reset();
        await _pdfiumGate.WaitAsync().ConfigureAwait(true);
        int loadedGeneration;
        try
        {
            if (PdfiumGateEnteredForTest is { } entered)
                await entered().ConfigureAwait(true);

            // Inside the gate the old document is detached and every cache is emptied; the
            // generation bump makes any buffer still in flight unmatchable.
            var previous = _document;
            _document = null;
            _documentGeneration++;
            _pageCache.Clear();
            _cleaned = null;
            _underbaseCache.Clear();
            _underbaseCacheOrder.Clear();
            _underbaseCacheBytes = 0;
            PdfDocument document;
            try
            {
                // The open runs on the thread pool. The previous document is disposed in the
                // finally, whether or not the open succeeds, and no field refers to it any more.
                document = await Task.Run(() =>
                {
                    try
                    {
                        BackgroundWorkStartedForTest?.Invoke();
                        return PdfDocument.Open(path);
                    }
                    finally
                    {
                        previous?.Dispose();
                    }
                }).ConfigureAwait(true);
            }
            catch
            {
                // An open failure resets the panes and the page state to the empty view, then
                // rethrows to the caller.
                ShowNoDocument();
                throw;
            }

            _document = document;
            // Remembers which load this is, so the failure path below can tell whether this
            // document is still the current one.
            loadedGeneration = _documentGeneration;
            PageCount = document.PageCount;
            PageNumber = 1;
        }
        finally
        {
            // The gate is released before rendering, because RenderCurrentPageAsync takes it
            // itself and a SemaphoreSlim with one permit is not reentrant.
            ExitPdfiumGate();
        }

        try
        {
            // Awaited here, unlike the page commands, so a render failure on the first page
            // reaches the caller of LoadAsync.
            await RenderCurrentPageAsync().ConfigureAwait(true);
        }
        catch
        {
            await _pdfiumGate.WaitAsync().ConfigureAwait(true);
            bool showNoDocument;
            try
            {
                // The document is closed only when no newer load has replaced it; otherwise that
                // newer load owns _document and the view.
                showNoDocument = _documentGeneration == loadedGeneration;
                if (showNoDocument)
                    CloseDocument();
            }
            finally
            {
                ExitPdfiumGate();
            }
            if (showNoDocument)
                ShowNoDocument();
            throw;
        }
    }

    /// <summary>
    /// Latest fire-and-forget render or pane task; only LastRenderForTest and PendingWorkForTest
    /// read it.
    /// </summary>
    private Task _lastRender = Task.CompletedTask;

    [RelayCommand(CanExecute = nameof(CanGoForward))]
    private void NextPage()
    {
        // The clamp keeps the page in 1..PageCount even when the command runs without its
        // CanExecute check.
        PageNumber = Math.Clamp(PageNumber + 1, 1, PageCount);
        FireAndForgetRender();
    }

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void PreviousPage()
    {
        PageNumber = Math.Clamp(PageNumber - 1, 1, PageCount);
        FireAndForgetRender();
    }

    [RelayCommand(CanExecute = nameof(CanGoBack))]
    private void FirstPage()
    {
        PageNumber = 1;
        FireAndForgetRender();
    }

    [RelayCommand(CanExecute = nameof(CanGoForward))]
    private void LastPage()
    {
        PageNumber = PageCount;
        FireAndForgetRender();
    }

    /// <summary>Jumps straight to a valid page (e.g. from a job-value page control); no-op when already there.</summary>
    public void GoToPage(int pageNumber)
    {
        var clamped = Math.Clamp(pageNumber, 1, PageCount);
        // An out-of-range request clamps to the nearest end, for example 12 on a 10-page file goes
        // to page 10; when that is the current page, no render is started.
        if (clamped == PageNumber)
            return;
        PageNumber = clamped;
        FireAndForgetRender();
    }

    /// <summary>
    /// Overwrites the earlier reference; older renders keep running and drop themselves through the
    /// generation check.
    /// </summary>
    private void FireAndForgetRender() => _lastRender = RenderCurrentPageSafelyAsync();

    private async Task RenderCurrentPageSafelyAsync()
    {
        try
        {
            await RenderCurrentPageAsync().ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            // Nothing awaits a fire-and-forget render, so a failure is logged rather than
            // rethrown.
            Log.Warning(ex, "Preview render failed.");
        }
    }

    private async Task RenderCurrentPageAsync()
    {
        // Incremented before the wait: the newest request wins, and older ones waiting on the gate
        // return as soon as they enter.
        var generation = ++_renderGeneration;
        await _pdfiumGate.WaitAsync().ConfigureAwait(true);
        try
        {
            if (PdfiumGateEnteredForTest is { } entered)
                await entered().ConfigureAwait(true);
            if (generation != _renderGeneration)
                return;

            var document = _document;
            if (document is null)
                return;
            var documentGeneration = _documentGeneration;
            // Page index and number are captured now, on the UI thread, because the pool lambda
            // must not read PageNumber while it may change.
            var pageIndex = PageNumber - 1;
            var pageNumber = PageNumber;

            var widthPx = _settings.WidthPx;
            var (buffer, hasAlpha, census, key, size) = await Task.Run(() =>
            {
                BackgroundWorkStartedForTest?.Invoke();
                var size = document.GetPageSize(pageIndex);
                var dpi = EffectiveDpi(size);
                var key = new RenderKey(documentGeneration, pageNumber, dpi, widthPx);
                // The pool thread uses _pageCache safely only because the gate is held for the
                // whole render.
                if (!_pageCache.TryGetValue(key, out var buffer))
                {
                    buffer = PdfPageRenderer.Render(document, pageIndex, dpi);
                    // Only the latest page is kept, so paging or a width change never piles up
                    // full-size buffers.
                    _pageCache.Clear();
                    _pageCache[key] = buffer; // cache only what this generation actually rendered
                }
                // The transparency check and the census are computed on the pool thread, together
                // with the render.
                return (buffer, buffer.HasAnyTransparency(), AlphaCensus.Of(buffer), key, size);
            }).ConfigureAwait(true);
            // A render requested during this work has already raised the generation, so this
            // result is dropped before any property changes.
            if (generation != _renderGeneration)
                return;

            CurrentPageSize = size;
            AlphaCensus = census;
            UpdateHasAlpha(hasAlpha);

            // One snapshot serves every pane of this render, so the panes agree on colour, alpha
            // and threshold.
            var inputs = CaptureComposeInputs();
            // Panes are composed one after another and each is published as soon as it is ready; a
            // newer render stops the loop, leaving earlier panes already updated.
            foreach (var pane in Panes)
            {
                var composed = await Task.Run(() =>
                {
                    BackgroundWorkStartedForTest?.Invoke();
                    return ComposeForPane(pane.Kind, buffer, key, inputs);
                }).ConfigureAwait(true);
                if (generation != _renderGeneration)
                    return;
                pane.Image = ToWriteableBitmap(composed.Buffer);
                // IsEstimate is not set here, because UpdateHasAlpha above already set it for the
                // White and Check panes.
                if (pane.Kind == PreviewPaneKind.Underbase)
                    pane.IsTrapCapped = composed.IsTrapCapped;
            }
        }
        finally
        {
            ExitPdfiumGate();
        }
    }

    /// <summary>
    /// If Dispose ran while this caller held the gate, Dispose could not enter and left the
    /// document open. The holder therefore closes it before releasing. It then retakes the gate if
    /// it is free to close again, which covers a Dispose that landed between the first check and
    /// the release.
    /// </summary>
    private void ExitPdfiumGate()
    {
        if (_disposed)
            CloseDocument();
        _pdfiumGate.Release();
        if (_disposed && _pdfiumGate.Wait(0))
        {
            try { CloseDocument(); }
            finally { _pdfiumGate.Release(); }
        }
    }

    /// <summary>
    /// Nulling the field after Dispose means a repeated call finds nothing to dispose.
    /// </summary>
    private void CloseDocument()
    {
        _document?.Dispose();
        _document = null;
    }

    private void ShowNoDocument()
    {
        // PageCount is set before PageNumber so the navigation commands settle on 1 of 1.
        PageCount = 1;
        PageNumber = 1;
        CurrentPageSize = null;
        AlphaCensus = null;
        foreach (var pane in Panes)
        {
            pane.Image = null;
            pane.IsEstimate = false;
            pane.IsTrapCapped = false;
        }
    }

    private double EffectiveDpi(PageSize size)
    {
        // A zero or negative width counts as 1 pt, so the divisions below stay finite.
        var points = size.WidthPoints > 0 ? size.WidthPoints : 1;
        if (!_settings.AutoFit)
            return Math.Max(1, _settings.WidthPx * CensusDpi / points);
        double dpi = PreviewSettings.IsValidDpi(_settings.Dpi) ? _settings.Dpi : Math.Clamp(_settings.Dpi, PreviewSettings.MinDpi, PreviewSettings.MaxDpi);
        var widthPx = PdfPageRenderer.PixelsFor(points, dpi);
        // When the configured DPI makes the page wider than MaxWidthPx, the DPI drops to a fixed
        // 2000 px width; a 612 pt page then renders at 144000/612 ≈ 235.3 DPI.
        if (!PreviewSettings.IsValidWidth(widthPx) && widthPx > PreviewSettings.MaxWidthPx)
            dpi = 144000d / points; // 2000 px across the page width (72 pt per inch)
        return Math.Max(1, dpi);
    }

    /// <summary>
    /// Copies the UI-owned fields at schedule time, so the background composite sees one consistent
    /// set.
    /// </summary>
    private ComposeInputs CaptureComposeInputs() => new(_checkColor, _hasAlpha, _underbaseSpot, _removalThreshold);

    /// <summary>
    /// Value equality over document generation, page, DPI and width: any change among these misses
    /// both caches.
    /// </summary>
    private readonly record struct RenderKey(int DocumentGeneration, int Page, double Dpi, int Width);
    /// <summary>
    /// Value equality lets ShowChosenSpot skip a recompose when the chosen spot yields identical
    /// settings.
    /// </summary>
    internal readonly record struct UnderbaseSpotSettings(SpotModification Modification, int ModifyValuePx, int UnderWhitePercent, int UnderColorPercent, int Fuzziness, double JobDpi)
    {
        public static UnderbaseSpotSettings Default => new(default, 0, DefaultUnderPercent, DefaultUnderPercent, 0, DefaultJobDpi);
    }
    /// <summary>
    /// Includes the removal threshold, because the underbase is built from the cleaned buffer.
    /// </summary>
    private readonly record struct UnderbaseKey(RenderKey Render, UnderbaseSpotSettings Spot, int RemovalThreshold);
    private readonly Dictionary<RenderKey, PixelBuffer> _pageCache = [];
    private readonly Dictionary<UnderbaseKey, PixelBuffer> _underbaseCache = [];
    /// <summary>
    /// Keys in insertion order for oldest-first eviction; a key is enqueued only on a cache miss,
    /// and LoadAsync clears the queue with the cache.
    /// </summary>
    private readonly Queue<UnderbaseKey> _underbaseCacheOrder = [];

    // Snapshot taken at a composite's schedule point so the off-thread work never reads the UI's mutable state.
    private readonly record struct ComposeInputs(Rgb CheckColor, bool HasAlpha, UnderbaseSpotSettings Spot, int RemovalThreshold);

    /// <summary>
    /// A single permit: at most one caller touches the document, the caches and PDFium at any
    /// moment.
    /// </summary>
    private readonly SemaphoreSlim _pdfiumGate = new(1, 1);

    // Defaults track the host: an alpha artwork composites normally; a flat one estimates,
    // and the check colour comes from the active device profile once one is applied.
    private bool _hasAlpha = true;
    private Rgb _checkColor = Rgb.Magenta;
    private UnderbaseSpotSettings _underbaseSpot = UnderbaseSpotSettings.Default;
    /// <summary>
    /// Per-kind counters, so a newer update of one pane kind supersedes an older one of the same
    /// kind without affecting other kinds.
    /// </summary>
    private readonly int[] _paneGenerations = new int[Enum.GetValues<PreviewPaneKind>().Length];

    /// <summary>Applies the active device's simulation colour and recomputes the check panes.</summary>
    public void SetDevice(DeviceProfile device)
    {
        _checkColor = Rgb.Parse(device.Preview.CheckColor);
        FireAndForgetPaneUpdate(PreviewPaneKind.Check);
    }

    /// <summary>Removes sparse transparent fringes from the next preview compose. Zero/null restores raw PDF rendering.</summary>
    public void SetTransparencyRemoval(int? threshold)
    {
        // Null, or any value that TransparencyRemoval.Removes rejects, becomes 0; when the result
        // is unchanged, nothing is recomposed.
        var normalized = threshold is { } value && TransparencyRemoval.Removes(value) ? value : 0;
        if (normalized == _removalThreshold)
            return;
        _removalThreshold = normalized;
        // Every pane is recomposed, because the cleaning feeds each of them.
        foreach (var kind in Panes.Select(p => p.Kind).ToList())
            FireAndForgetPaneUpdate(kind);
    }

    /// <summary>Restores the default check colour when no device profile is active.</summary>
    public void ClearDevice()
    {
        _checkColor = Rgb.Parse(DeviceProfile.DefaultCheckColor);
        FireAndForgetPaneUpdate(PreviewPaneKind.Check);
    }

    /// <summary>Applies the chosen output-ink spot's modification and under-percentages to the next underbase preview.</summary>
    public void SetUnderbaseSpot(SpotModification modification, int modifyValuePx, int underWhitePercent, int underColorPercent, int fuzziness, int jobDpi)
    {
        // jobDpi is kept at least 1, so 0 or a negative value becomes 1.
        _underbaseSpot = new UnderbaseSpotSettings(modification, modifyValuePx, underWhitePercent, underColorPercent, fuzziness, Math.Max(1, jobDpi));
        FireAndForgetPaneUpdate(PreviewPaneKind.Underbase);
    }

    private IReadOnlyList<SpotViewModel> _underbaseSpots = [];
    private int _underbaseJobDpi = DeviceDefaults.FallbackDpi;

    /// <summary>
    /// The output-ink spots the Underbase pane offers as tabs. The previously selected spot stays
    /// selected when it is still in the list; otherwise the first spot is chosen.
    /// Empty → the <see cref="UnderbaseSpotSettings.Default"/> settings.
    /// </summary>
    public void SetUnderbaseSpots(IReadOnlyList<SpotViewModel> spots, int jobDpi)
    {
        // Stored even when there is no underbase pane, so ShowChosenSpot can still fall back to
        // the first spot.
        _underbaseSpots = spots;
        _underbaseJobDpi = jobDpi;
        if (UnderbasePane is not null)
        {
            var openId = UnderbasePane.SelectedSpot?.Id;
            _syncingSpotTabs = true;
            try
            {
                // The tabs are rebuilt only when the element sequence differs, which avoids
                // churning an unchanged tab list.
                if (!UnderbasePane.Spots.SequenceEqual(spots))
                {
                    UnderbasePane.Spots.Clear();
                    foreach (var spot in spots)
                        UnderbasePane.Spots.Add(spot);
                }
                // Keeps the previous spot selected when its Id is still listed; otherwise the
                // first spot is chosen, or null for an empty list.
                UnderbasePane.SelectedSpot = spots.FirstOrDefault(s => s.Id == openId) ?? spots.FirstOrDefault();
            }
            finally
            {
                _syncingSpotTabs = false;
            }
        }
        // Runs once here, because the flag above suppressed the handler during the tab rewrite.
        ShowChosenSpot();
    }

    // ---- Underbase ink-spot switcher: the Underbase pane carries the spot tabs and switching one
    // shows that spot's underbase; the colour panes are untouched ----

    private void OnUnderbasePanePropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(PreviewPaneViewModel.SelectedSpot) && !_syncingSpotTabs)
            ShowChosenSpot();
    }

    private void ShowChosenSpot()
    {
        // With no pane selection, the first stored spot is used. With no spot at all, the settings
        // are built from zero values and 100 percent, using the stored job DPI.
        var chosen = UnderbasePane?.SelectedSpot ?? _underbaseSpots.FirstOrDefault();
        var settings = new UnderbaseSpotSettings(
            chosen?.Modification ?? default, chosen?.ModifyValuePx ?? 0,
            chosen?.UnderWhitePercent ?? DefaultUnderPercent, chosen?.UnderColorPercent ?? DefaultUnderPercent, chosen?.Fuzziness ?? 0,
            Math.Max(1, _underbaseJobDpi));
        if (settings == _underbaseSpot)
            return;
        // only the Underbase pane recomposes
        SetUnderbaseSpot(settings.Modification, settings.ModifyValuePx, settings.UnderWhitePercent, settings.UnderColorPercent, settings.Fuzziness, _underbaseJobDpi);
    }

    private void FireAndForgetPaneUpdate(PreviewPaneKind kind)
    {
        // The task is recorded both as the latest render and in this kind's slot, so tests can
        // wait for it.
        var work = RecomposePaneSafelyAsync(kind);
        _lastRender = work;
        _lastPaneWork[(int)kind] = work;
    }

    private async Task RecomposePaneSafelyAsync(PreviewPaneKind kind)
    {
        try
        {
            await RecomposePaneAsync(kind).ConfigureAwait(true);
        }
        catch (Exception ex)
        {
            Log.Warning(ex, "Preview pane update failed.");
        }
    }

    private async Task RecomposePaneAsync(PreviewPaneKind kind)
    {
        // The render generation is read but not raised: a pane update never cancels a page render,
        // while a page render started later cancels this update.
        var renderGeneration = _renderGeneration;
        var paneGeneration = ++_paneGenerations[(int)kind];
        await _pdfiumGate.WaitAsync().ConfigureAwait(true);
        try
        {
            if (PdfiumGateEnteredForTest is { } entered)
                await entered().ConfigureAwait(true);
            // This check is repeated after each await; a mismatch returns before anything is
            // published.
            if (renderGeneration != _renderGeneration || paneGeneration != _paneGenerations[(int)kind])
                return; // a newer page/document render or same-kind update owns the pane
            var document = _document;
            if (document is null)
                return;
            var pane = Panes.FirstOrDefault(p => p.Kind == kind);
            if (pane is null)
                return; // this document's panes are fixed; a kind it lacks is simply not recomputed
            var documentGeneration = _documentGeneration;
            var pageIndex = PageNumber - 1;
            var pageNumber = PageNumber;
            var widthPx = _settings.WidthPx;
            var inputs = CaptureComposeInputs();
            var (buffer, key) = await Task.Run(() =>
            {
                BackgroundWorkStartedForTest?.Invoke();
                // Uses the same key and single-entry cache as RenderCurrentPageAsync, so the
                // buffer from the last page render is usually reused.
                var dpi = EffectiveDpi(document.GetPageSize(pageIndex));
                var key = new RenderKey(documentGeneration, pageNumber, dpi, widthPx);
                if (!_pageCache.TryGetValue(key, out var buffer))
                {
                    buffer = PdfPageRenderer.Render(document, pageIndex, dpi);
                    _pageCache.Clear();
                    _pageCache[key] = buffer;
                }
                return (buffer, key);
            }).ConfigureAwait(true);
            if (renderGeneration != _renderGeneration || paneGeneration != _paneGenerations[(int)kind])
                return; // a newer page/document render or same-kind update owns the pane
            var composed = await Task.Run(() =>
            {
                BackgroundWorkStartedForTest?.Invoke();
                return ComposeForPane(pane.Kind, buffer, key, inputs);
            }).ConfigureAwait(true);
            if (renderGeneration != _renderGeneration || paneGeneration != _paneGenerations[(int)kind])
                return; // the newer owner recomposes against its own inputs; this stale result must not land
            pane.Image = ToWriteableBitmap(composed.Buffer);
            // The estimate flag follows the snapshot taken when the update was scheduled, not the
            // field's current value.
            if (kind is PreviewPaneKind.White or PreviewPaneKind.Check)
                pane.IsEstimate = !inputs.HasAlpha;
            if (kind == PreviewPaneKind.Underbase)
                pane.IsTrapCapped = composed.IsTrapCapped;
        }
        finally
        {
            ExitPdfiumGate();
        }
    }

    /// <summary>Composites the artwork over <paramref name="backdrop"/>; a page without alpha
    /// falls back to the threshold composite.</summary>
    private static PixelBuffer CompositeBackdrop(PixelBuffer buffer, Rgb backdrop, bool hasAlpha)
        => hasAlpha
            ? BackdropCompositor.Composite(buffer, backdrop)
            : BackdropCompositor.CompositeWithThresholdFallback(buffer, backdrop, ThresholdFallbackValue);

    private (PixelBuffer Buffer, bool IsTrapCapped) ComposeForPane(PreviewPaneKind kind, PixelBuffer buffer, RenderKey key, ComposeInputs inputs)
    {
        // Cleaning happens first, then the pane-specific composite; a kind without a case here
        // shows the cleaned buffer as it is.
        var cleaned = Cleaned(buffer, key, inputs.RemovalThreshold);
        return kind switch
        {
            PreviewPaneKind.White => (CompositeBackdrop(cleaned, Rgb.White, inputs.HasAlpha), false),
            PreviewPaneKind.Check => (CompositeBackdrop(cleaned, inputs.CheckColor, inputs.HasAlpha), false),
            PreviewPaneKind.Underbase => ComposeUnderbase(cleaned, key, inputs.Spot, inputs.RemovalThreshold),
            _ => (cleaned, false)
        };
    }

    private PixelBuffer Cleaned(PixelBuffer buffer, RenderKey key, int threshold)
    {
        // A threshold that removes nothing returns the input unchanged, and the cache is left as
        // it was.
        if (!TransparencyRemoval.Removes(threshold))
            return buffer;
        if (_cleaned is { } cached && cached.Key == key && cached.Threshold == threshold)
            return cached.Buffer;
        var cleaned = TransparencyRemoval.Apply(buffer, threshold);
        _cleaned = (key, threshold, cleaned);
        return cleaned;
    }

    private (PixelBuffer Buffer, bool IsTrapCapped) ComposeUnderbase(PixelBuffer buffer, RenderKey key, UnderbaseSpotSettings spot, int removalThreshold)
    {
        // JobDpi is the spot's own job DPI (already clamped in SetUnderbaseSpot); Dpi is the
        // current page rendering DPI, part of the cache key.
        var settings = new UnderbaseSettings(spot.Fuzziness, spot.Modification, spot.ModifyValuePx, spot.UnderWhitePercent, spot.UnderColorPercent,
            Math.Max(1, spot.JobDpi), Math.Max(1, key.Dpi));
        var cacheKey = new UnderbaseKey(key, spot, removalThreshold);
        if (_underbaseCache.TryGetValue(cacheKey, out var cached))
            return (cached, settings.IsTrapCapped);
        // The ink map is converted into an opaque greyscale buffer before it is cached.
        var composite = ToPixelBuffer(UnderbaseComposer.Compose(buffer, settings));
        _underbaseCache[cacheKey] = composite;
        _underbaseCacheOrder.Enqueue(cacheKey);
        _underbaseCacheBytes += composite.Pixels.Length;
        // Evict oldest first, always keeping the entry just added.
        while (_underbaseCacheOrder.Count > 1
            && (_underbaseCacheOrder.Count > MaxUnderbaseCacheEntries || _underbaseCacheBytes > MaxUnderbaseCacheBytes))
        {
            // Remove reports whether the key was present, and only a removed entry lowers the byte
            // sum.
            if (_underbaseCache.Remove(_underbaseCacheOrder.Dequeue(), out var evicted))
                _underbaseCacheBytes -= evicted.Pixels.Length;
        }
        return (composite, settings.IsTrapCapped);
    }

    /// <summary>
    /// A second call does nothing. Raising the render generation makes in-flight renders drop at
    /// their next check. When the gate is busy, the current holder closes the document in
    /// ExitPdfiumGate.
    /// </summary>
    public void Dispose()
    {
        if (_disposed)
            return;
        _disposed = true;
        _renderGeneration++;
        if (!_pdfiumGate.Wait(0))
            return;
        try { CloseDocument(); }
        finally { _pdfiumGate.Release(); }
    }

    internal void SetPageCountForTest(int pageCount)
    {
        PageCount = pageCount;
        PageNumber = 1;
    }

    internal void SetHasAlphaForTest(bool hasAlpha) => UpdateHasAlpha(hasAlpha);

    internal PdfDocument? DocumentForTest => _document;
    internal Task LastRenderForTest => _lastRender;
    internal int RemovalThresholdForTest => _removalThreshold;
    /// <summary>
    /// Waits for every pane slot, the last render and the census chain together.
    /// </summary>
    internal Task PendingWorkForTest => Task.WhenAll(_lastPaneWork.Append(_lastRender).Append(_censusWork));
    internal double EffectiveDpiForTest(PageSize size) => EffectiveDpi(size);
    internal int UnderbaseCacheCountForTest => _underbaseCache.Count;
    internal UnderbaseSpotSettings UnderbaseSpotForTest => _underbaseSpot;
    internal Func<Task>? PdfiumGateEnteredForTest { private get; set; }
    internal Action? BackgroundWorkStartedForTest { private get; set; }

    /// <summary>
    /// Only the White and Check panes show the estimate flag; the underbase pane does not.
    /// </summary>
    private void UpdateHasAlpha(bool hasAlpha)
    {
        _hasAlpha = hasAlpha;
        foreach (var pane in Panes)
        {
            if (pane.Kind is PreviewPaneKind.White or PreviewPaneKind.Check)
                pane.IsEstimate = !hasAlpha;
        }
    }

    private static PixelBuffer ToPixelBuffer(InkMap map)
    {
        var buffer = PixelBuffer.Create(map.Width, map.Height);
        for (int y = 0; y < map.Height; y++)
            for (int x = 0; x < map.Width; x++)
            {
                // Each ink byte becomes a fully opaque grey pixel; for example, an ink value of
                // 128 is written as (128, 128, 128, 255).
                byte value = map[x, y];
                buffer[x, y] = (value, value, value, 255);
            }
        return buffer;
    }

    private static WriteableBitmap ToWriteableBitmap(PixelBuffer buffer)
    {
        // 96 DPI keeps 1px == 1 WPF device-independent pixel: the zoom transform and
        // overlay geometry are defined in that space.
        var bitmap = new WriteableBitmap(buffer.Width, buffer.Height, 96, 96, PixelFormats.Bgra32, null);
        bitmap.WritePixels(new Int32Rect(0, 0, buffer.Width, buffer.Height), buffer.Pixels, buffer.Stride, 0);
        return bitmap;
    }
}
