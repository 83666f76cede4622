/*
 * MainViewModel is driven inside an AppGraph whose PDF dialog, device editor, device file dialogs,
 * collision prompt, warning prompt and Photoshop engine factory are all the nested Script, so each
 * test sets answers on Script before acting. The constructor saves one device and records it as
 * the last device, so every MainViewModel starts with it selected. The tests follow preview data
 * into the layout and job values, opening and processing PDFs into history, the Photoshop
 * selection lock, a settings file from a newer version, and device create, import, export, delete
 * and layout edits.
 */
using GallaRio.App.Services;
using GallaRio.App.ViewModels;
using GallaRio.Core.Devices;
using GallaRio.Core.History;
using GallaRio.Core.Settings;
using GallaRio.Core.Storage;
using GallaRio.Imaging;
using GallaRio.Photoshop;
using GallaRio.Stubs;

namespace GallaRio.Tests.App;

public sealed class MainViewModelTests : IDisposable
{
    private readonly Script _script = new();
    private readonly AppGraph _graph;
    private readonly DeviceProfile _device;

    public MainViewModelTests()
    {
        _graph = new AppGraph(_script, pdf: _script, editor: _script, deviceFiles: _script, collisions: _script, warnings: _script);
        // Root exists only once the graph is built. Export paths are combined with this folder.
        _script.Folder = _graph.Root;
        // The device writes its output to the "out" folder under the graph root.
        _device = _graph.Device(Path.Combine(_graph.Root, "out"));
        _graph.Get<DeviceRepository>().Save(_device);
        // Saving LastDeviceId makes the MainViewModel select this device when it is created.
        new SettingsStore(_graph.Paths).Save(_graph.Settings with { LastDeviceId = _device.Id });
    }

    public void Dispose() => _graph.Dispose();

    private MainViewModel Main => _graph.Get<MainViewModel>();

    private DeviceRepository Repository => _graph.Get<DeviceRepository>();

    /// <summary>
    /// Sets the open PDF as a successful OpenPdf would. That cannot run here: the render's state machine names WPF's
    /// WriteableBitmap, and PresentationCore is not on Linux, so OpenPdf reports every PDF as failed to open.
    /// </summary>
    private MainViewModel Opened(string name)
    {
        // TestPdf.Write puts a test PDF at the path, and the returned path becomes the open
        // source.
        Main.SourcePath = TestPdf.Write(Path.Combine(_graph.Root, name));
        return Main;
    }

    [Fact]
    public async Task The_preview_page_size_and_census_reach_the_layout_and_the_job_values()
    {
        var main = Opened("a.pdf");
        Assert.False(main.Layout.HasLayout);

        // A page height of 100 points gives 100 × 25.4 / 72 ≈ 35.277778 mm, checked to six
        // decimals.
        main.Preview.CurrentPageSize = new PageSize(200, 100);
        main.Preview.AlphaCensus = await main.Preview.CensusOfAsync(main.SourcePath!, 1);

        Assert.True(main.Layout.HasLayout);
        Assert.Equal(100 * 25.4 / 72, main.Layout.WidthDiagramHeightMm, 6);
        Assert.StartsWith("This artwork has semi-transparent areas", main.JobSettings.SoftAreaMessage);
        // With removal on, the message names the current threshold, which is 255 here.
        main.JobSettings.RemoveTransparentPixels = true;
        Assert.StartsWith("Threshold 255 removes about ", main.JobSettings.SoftAreaMessage);
    }

    [Fact]
    public async Task A_damaged_pdf_shows_why_and_leaves_nothing_to_process()
    {
        var main = Opened("a.pdf");
        // PickPdf returns this file. It starts like a PDF but has no readable body.
        _script.Pdf = Path.Combine(_graph.Root, "bad.pdf");
        File.WriteAllText(_script.Pdf, "%PDF-1.4\nthis is no PDF");

        await main.OpenPdfCommand.ExecuteAsync(null);

        // A failed open clears SourcePath and ProcessedBefore, so nothing is left to process.
        Assert.Equal($"'{_script.Pdf}' could not be opened: it is not a PDF or it is damaged.", main.Preview.LoadFailureMessage);
        Assert.Null(main.SourcePath);
        Assert.Null(main.ProcessedBefore);
    }

    [Theory]
    [InlineData(false, "Saved to ", 1)]
    [InlineData(true, "Failed at 'open': The source PDF", 0)]
    public async Task Processing_the_open_pdf_reports_and_records_the_outcome(bool sourceGone, string status, int outputs)
    {
        var main = Opened("a.pdf");
        // ExecuteAsync below still runs the job, as the outcomes asserted after it show.
        Assert.False(main.ProcessCommand.CanExecute(null)); // no licence: the gate holds
        // Deleting the source makes the job fail at the 'open' stage, with no output file and no
        // history row.
        if (sourceGone)
            File.Delete(main.SourcePath!);

        await main.ProcessCommand.ExecuteAsync(null);

        Assert.StartsWith(status, main.StatusMessage);
        Assert.False(main.IsJobInFlight);
        Assert.False(main.Queue.OtherJobInFlight);
        Assert.Equal(outputs, Directory.GetFiles(Path.Combine(_graph.Root, "out")).Length);
        // A source that is gone cannot be hashed, so its failure is only logged.
        var rows = _graph.Get<JobHistoryStore>().Search(null, null, null, null, 10);
        Assert.Equal(outputs, rows.Count);
        foreach (var row in rows)
        {
            // The success message names the output path stored in the history row.
            Assert.Equal($"Saved to {row.OutputPath}", main.StatusMessage);
            Assert.Equal((JobHistoryText.SucceededStatus, _device.Id), (row.Status, row.DeviceId));
            Assert.Equal(main.SourcePath, JobHistoryText.RecordedRequest(row.SettingsJson)?.SourcePdfPath);
            // "60/40" is the spot summary of the device's single spot.
            Assert.Equal("60/40", JobHistoryText.SpotSummary(row.SettingsJson));
            // What OpenPdf shows when this file is opened again.
            var store = _graph.Get<JobHistoryStore>();
            // ProcessedBefore gets the latest successful row for the hash and the latest row of
            // any status for the file's current hash, and ends with the device name and spot
            // summary.
            Assert.EndsWith(" on Epson F2100 · 60/40", JobHistoryText.ProcessedBefore(
                store.MostRecentForHash(row.SourceSha256, JobHistoryText.SucceededStatus),
                store.MostRecentForHash(JobHistoryStore.HashFile(main.SourcePath!)), DateTimeOffset.Now));
        }
    }

    [Theory]
    [InlineData(1, null)]
    [InlineData(2, 2)]
    public async Task Only_a_threshold_the_preview_removes_with_is_sent_to_photoshop(int threshold, int? sent)
    {
        // With threshold 1, the recorded request carries no removal threshold; with 2, it carries
        // 2.
        var main = Opened("a.pdf");
        main.JobSettings.RemoveTransparentPixels = true;
        main.JobSettings.TransparencyThreshold = threshold;

        await main.ProcessCommand.ExecuteAsync(null);

        var row = Assert.Single(_graph.Get<JobHistoryStore>().Search(null, null, null, null, 10));
        Assert.Equal(sent, JobHistoryText.RecordedRequest(row.SettingsJson)?.RemovalThreshold);
    }

    [Fact]
    public async Task The_photoshop_selection_is_locked_while_a_job_is_in_flight()
    {
        // This is set before Opened first resolves Main, so Script.Create hands the graph a
        // HeldEngine.
        _script.Answer = new TaskCompletionSource<PhotoshopResponse>();
        var main = Opened("a.pdf");

        // The job is not awaited, so it stays in flight until the answer below is completed.
        var job = main.ProcessCommand.ExecuteAsync(null);
        Assert.True(main.Photoshop.IsSelectionLocked);
        Assert.False(main.Photoshop.RedetectCommand.CanExecute(null));
        Assert.False(main.Photoshop.BrowseCommand.CanExecute(null));
        Assert.False(main.Photoshop.SelectCandidateCommand.CanExecute(main.Photoshop.Candidates[1]));

        // Completing the held answer lets the job finish, after which the selection unlocks.
        _script.Answer.SetResult(new PhotoshopResponse(true, null, [], null, null));
        await job;

        Assert.False(main.Photoshop.IsSelectionLocked);
        Assert.True(main.Photoshop.RedetectCommand.CanExecute(null));
    }

    [Fact]
    public void Settings_from_a_newer_version_are_reported_and_kept_when_the_rail_is_toggled()
    {
        // The settings file is written before Main is first resolved, so loading it reports the
        // newer-version warning.
        const string newer = """{ "schemaVersion": 2, "layout": { "navRailCollapsed": true } }""";
        File.WriteAllText(_graph.Paths.SettingsFile, newer);
        var main = Main;
        Assert.StartsWith("Your settings were saved by a newer version of GallaRio", main.StatusMessage);
        var warning = main.StatusMessage;
        // The message is cleared so the assertion below shows that the toggle itself reports the
        // warning again.
        main.StatusMessage = null;

        main.ToggleNavRailCommand.Execute(null);

        // The file is left byte for byte as written: the toggle does not overwrite settings from a
        // newer version.
        Assert.Equal(newer, File.ReadAllText(_graph.Paths.SettingsFile));
        Assert.Equal(warning, main.StatusMessage);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void A_new_device_is_listed_and_selected_only_when_saved(bool save)
    {
        var main = Main;
        // Edit runs when the editor window is opened. Only when save is true does the editor's
        // SaveCommand run.
        _script.Edit = editor =>
        {
            editor.Name = "Mimaki";
            editor.PaperWidthMm = 1200;
            if (save)
                editor.SaveCommand.Execute(null);
        };

        main.NewDeviceCommand.Execute(null);

        Assert.Equal(save ? ["Epson F2100", "Mimaki"] : ["Epson F2100"], main.Devices.Select(d => d.Name).Order());
        Assert.Equal(save ? "Mimaki" : "Epson F2100", main.SelectedDevice?.Name);
        // Without a save, the original device stays selected with the fallback paper width.
        Assert.Equal(save ? 1200 : DeviceMedia.FallbackPaperWidthMm, main.Layout.PaperWidthMm);
        // The last device saved in settings follows the selection.
        Assert.Equal(main.SelectedDevice?.Id, _graph.Settings.LastDeviceId);
    }

    [Theory]
    [InlineData(ImportCollisionDecision.Replace, new[] { "Epson F2100" }, "Epson F2100", 1500)]
    [InlineData(ImportCollisionDecision.KeepBoth, new[] { "Epson F2100", "Epson F2100 (2)" }, "Epson F2100 (2)", 1500)]
    [InlineData(ImportCollisionDecision.Cancel, new[] { "Epson F2100" }, "Epson F2100", DeviceMedia.FallbackPaperWidthMm)]
    public void An_import_colliding_by_id_follows_the_decision(
        ImportCollisionDecision decision, string[] names, string selected, int paperWidthMm)
    {
        var main = Main;
        _script.Decision = decision;
        _script.ImportPath = Path.Combine(_graph.Root, "import.json");
        // The imported profile has the existing device's id but a 1500 mm paper width. Replace
        // overwrites the device, KeepBoth adds a copy named "(2)" with a new id, and Cancel leaves
        // the fallback width.
        JsonStore.Write(_script.ImportPath, _device with { Media = new DeviceMedia(1500, 5) });

        main.ImportDeviceCommand.Execute(null);

        // The collision prompt is asked exactly once.
        Assert.Equal(1, _script.Collisions);
        Assert.Equal(names, main.Devices.Select(d => d.Name).Order());
        Assert.Equal(selected, main.SelectedDevice?.Name);
        Assert.Equal(decision == ImportCollisionDecision.KeepBoth, main.SelectedDevice?.Id != _device.Id);
        Assert.Equal(paperWidthMm, Repository.Find(main.SelectedDevice!.Id)?.Media.PaperWidthMm);
        Assert.Equal(paperWidthMm, main.Layout.PaperWidthMm);
    }

    [Fact]
    public void An_invalid_device_file_is_not_imported_and_its_problems_are_shown()
    {
        var main = Main;
        _script.ImportPath = Path.Combine(_graph.Root, "bad.json");
        // A new id rules out a collision. The blank name and zero width give two problems, joined
        // into one message.
        JsonStore.Write(_script.ImportPath, _device with { Id = Guid.NewGuid(), Name = " ", Media = new DeviceMedia(0, 5) });

        main.ImportDeviceCommand.Execute(null);

        Assert.Equal("'bad.json' was not imported: The profile has no device name. "
            + "Paper width must be between 1 and 5000 mm (was 0).", main.StatusMessage);
        Assert.Single(main.Devices);
        Assert.Equal(0, _script.Collisions);
    }

    [Fact]
    public void An_exported_device_imports_again_after_it_was_deleted()
    {
        var main = Main;
        main.ExportDeviceCommand.Execute(null);
        // PickExportPath joins Folder with the suggested name, which is the device name plus
        // ".json".
        Assert.Equal(Path.Combine(_graph.Root, "Epson F2100.json"), _script.ExportPath);

        // Confirms defaults to true, so the delete goes ahead. The original is then gone, so
        // re-importing the same id raises no collision.
        main.DeleteDeviceCommand.Execute(null);
        Assert.Empty(main.Devices);
        _script.ImportPath = _script.ExportPath;
        main.ImportDeviceCommand.Execute(null);

        Assert.Equal("Imported the device 'Epson F2100'.", main.StatusMessage);
        Assert.Equal(0, _script.Collisions);
        Assert.Equal(_device.Id, main.SelectedDevice?.Id);
        Assert.Equal(_device.Output, main.SelectedDevice?.Output);
        Assert.Equal(_device.Spots, main.SelectedDevice?.Spots);
    }

    [Fact]
    public void A_declined_delete_keeps_the_device()
    {
        var main = Main;
        _script.Confirms = false;

        main.DeleteDeviceCommand.Execute(null);

        Assert.True(Repository.Exists(_device.Id));
        Assert.Equal(_device.Id, main.SelectedDevice?.Id);
    }

    [Fact]
    public void A_layout_change_saves_the_media_without_reloading_the_job_values()
    {
        var main = Main;
        // DPI is changed before the layout edits. It is still 300 afterwards, so saving the media
        // does not reload the job values from the device.
        main.JobSettings.Dpi = 300;

        main.Layout.PaperWidthMm = 640;
        main.Layout.DesignDistanceMm = 12;

        Assert.Equal(new DeviceMedia(640, 12), Repository.Find(_device.Id)?.Media);
        Assert.Equal(new DeviceMedia(640, 12), main.SelectedDevice?.Media);
        // The updated device is the very instance held as the only list entry.
        Assert.Same(main.SelectedDevice, Assert.Single(main.Devices));
        Assert.Equal(300, main.JobSettings.Dpi);
    }

    /// <summary>
    /// One object plays every dialog, prompt and engine factory role. Each answer comes from a
    /// property the test sets, and Collisions and ExportPath record what was asked.
    /// </summary>
    private sealed class Script : IPdfOpenDialog, IDeviceEditorWindowLauncher, IDeviceFileDialog, IImportCollisionPrompt,
        IWarningPrompt, IPhotoshopEngineFactory
    {
        /// <summary>Set before the graph builds its engine: Photoshop answers only when the test completes it.</summary>
        public TaskCompletionSource<PhotoshopResponse>? Answer { get; set; }
        public string Folder { get; set; } = "";
        public string? Pdf { get; set; }
        public string? ImportPath { get; set; }
        public string? ExportPath { get; private set; }
        public Action<DeviceEditorViewModel> Edit { get; set; } = _ => { };
        public ImportCollisionDecision Decision { get; set; }
        public int Collisions { get; private set; }
        public bool Confirms { get; set; } = true;

        public string? PickPdf() => Pdf;

        public void Open(DeviceEditorViewModel viewModel) => Edit(viewModel);

        public string? PickImportPath() => ImportPath;

        /// <summary>
        /// Stores the path it returns so tests can reuse it as an import path.
        /// </summary>
        public string? PickExportPath(string suggestedName) => ExportPath = Path.Combine(Folder, suggestedName);

        public ImportCollisionDecision Resolve(DeviceProfile existing, DeviceProfile incoming)
        {
            Collisions++;
            return Decision;
        }

        /// <summary>
        /// Any call here fails the test, since only readable devices are set up.
        /// </summary>
        public ImportCollisionDecision ResolveUnreadableExisting(Guid existingId, DeviceProfile incoming) =>
            throw new InvalidOperationException("Every device here is readable.");

        public bool Confirm(string message) => Confirms;

        public IPhotoshopEngine Create(PhotoshopSelection selection) =>
            Answer is { } answer ? new HeldEngine(answer.Task) : new StandInPhotoshopEngine(selection);

        /// <summary>
        /// Returns the same held task for every request, so each job waits until the test completes
        /// it.
        /// </summary>
        private sealed class HeldEngine(Task<PhotoshopResponse> answer) : IPhotoshopEngine
        {
            public PhotoshopInstallation? Installation => null;

            public Task<PhotoshopResponse> ProcessAsync(PhotoshopRequest request, CancellationToken ct) => answer;
        }
    }
}
