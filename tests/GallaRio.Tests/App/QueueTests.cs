/*
 * Each test builds its own AppGraph through Queue, optionally with an engine factory. The device's
 * output folder may be created, left missing, or empty, and the Sources stub supplies the picked
 * PDFs. The tests cover a successful run with its history record, refusal when there is no output
 * folder, stopping when Photoshop cannot be reached, and retrying and clearing rows.
 */
using GallaRio.App.Services;
using GallaRio.App.ViewModels;
using GallaRio.Core.History;
using GallaRio.Photoshop;

namespace GallaRio.Tests.App;

public sealed class QueueTests : IDisposable
{
    private readonly Sources _sources = new();
    /// <summary>
    /// Stays null until Queue runs, so Dispose has to tolerate a test that never built a graph.
    /// </summary>
    private AppGraph? _graph;

    public void Dispose() => _graph?.Dispose();

    private QueueViewModel Queue(IPhotoshopEngineFactory? engines = null, string folder = "out", bool createFolder = true)
    {
        _graph = new AppGraph(engines, _sources);
        // An empty folder name gives the device an empty output folder rather than the graph root.
        // With createFolder false, the folder is left missing.
        var device = _graph.Device(folder.Length == 0 ? "" : Path.Combine(_graph.Root, folder), createFolder);
        var queue = _graph.Get<QueueViewModel>();
        queue.DeviceSource = () => device;
        return queue;
    }

    /// <summary>
    /// Needs Queue to have run first, because it writes under that graph's root.
    /// </summary>
    private string Pdf(string name) => TestPdf.Write(Path.Combine(_graph!.Root, name));

    [Fact]
    public async Task Added_files_run_to_succeeded_rows_and_a_summary()
    {
        var queue = Queue();
        _sources.Files = [Pdf("a.pdf"), Pdf("b.pdf")];

        queue.AddFilesCommand.Execute(null);
        Assert.Equal([QueueItemState.Queued, QueueItemState.Queued], queue.Items.Select(i => i.State));
        // ExecuteAsync below still runs the queue, as the succeeded rows show.
        Assert.False(queue.RunCommand.CanExecute(null)); // no licence: the gate holds

        await queue.RunCommand.ExecuteAsync(null);

        Assert.All(queue.Items, i => Assert.True(File.Exists(i.OutputPath)));
        Assert.Equal([QueueItemState.Succeeded, QueueItemState.Succeeded], queue.Items.Select(i => i.State));
        Assert.Equal("2 succeeded, 0 failed", queue.Summary);
        // The first source's hash finds a succeeded row in history.
        Assert.NotNull(_graph!.Get<JobHistoryStore>()
            .MostRecentForHash(JobHistoryStore.HashFile(_sources.Files[0]), JobHistoryText.SucceededStatus));
    }

    [Theory]
    [InlineData("")]
    [InlineData("missing")]
    public void A_device_without_an_output_folder_is_refused(string folder)
    {
        var queue = Queue(folder: folder, createFolder: false);
        // The file need not exist: Asked staying 0 shows that the refusal comes before the file
        // dialog opens.
        _sources.Files = ["a.pdf"];

        queue.AddFilesCommand.Execute(null);

        Assert.Empty(queue.Items);
        Assert.Equal(0, _sources.Asked);
        Assert.Equal(PrintJobMapper.Problem(queue.DeviceSource()!), queue.Message);
        Assert.NotNull(queue.Message);
    }

    [Fact]
    public async Task An_unreachable_photoshop_stops_the_queue_and_leaves_later_rows_queued()
    {
        var queue = Queue(new UnreachableEngines());
        _sources.Files = [Pdf("a.pdf"), Pdf("b.pdf"), Pdf("c.pdf")];
        queue.AddFilesCommand.Execute(null);

        await queue.RunCommand.ExecuteAsync(null);

        // The first row fails at the "unavailable" stage and the queue stops there, so the later
        // rows stay queued and the summary counts them.
        Assert.Equal([QueueItemState.Failed, QueueItemState.Queued, QueueItemState.Queued], queue.Items.Select(i => i.State));
        Assert.Equal("unavailable", queue.Items[0].FailingStage);
        Assert.Contains("Photoshop could not be reached", queue.StoppedMessage);
        Assert.Equal("0 succeeded, 1 failed, 2 still queued", queue.Summary);
    }

    [Fact]
    public async Task Retry_failed_requeues_and_clear_finished_removes_only_finished_rows()
    {
        var queue = Queue();
        // gone.pdf is never written, so it fails at the "open" stage.
        _sources.Files = [Pdf("a.pdf"), Path.Combine(_graph!.Root, "gone.pdf")];
        queue.AddFilesCommand.Execute(null);
        await queue.RunCommand.ExecuteAsync(null);
        Assert.Equal("1 succeeded, 1 failed", queue.Summary);
        Assert.Equal("open", queue.Items[1].FailingStage);

        // Retry requeues the failed row and clears its error. Clear finished then removes only the
        // succeeded row.
        queue.RetryFailedCommand.Execute(null);
        queue.ClearFinishedCommand.Execute(null);

        var left = Assert.Single(queue.Items);
        Assert.Equal("gone.pdf", left.SourceName);
        Assert.Equal(QueueItemState.Queued, left.State);
        Assert.Null(left.Error);
    }

    private sealed class Sources : IQueueSourceDialog
    {
        public IReadOnlyList<string> Files { get; set; } = [];

        public int Asked { get; private set; }

        public IReadOnlyList<string> PickPdfFiles()
        {
            Asked++;
            return Files;
        }

        public string? PickFolder() => null;
    }

    private sealed class UnreachableEngines : IPhotoshopEngineFactory
    {
        /// <summary>
        /// The engine keeps the selection's installation, but every job sent to it throws
        /// PhotoshopUnavailableException.
        /// </summary>
        public IPhotoshopEngine Create(PhotoshopSelection selection) => new Engine(selection.Installation);

        private sealed class Engine(PhotoshopInstallation? installation) : IPhotoshopEngine
        {
            public PhotoshopInstallation? Installation => installation;

            public Task<PhotoshopResponse> ProcessAsync(PhotoshopRequest request, CancellationToken ct) =>
                throw new PhotoshopUnavailableException("Photoshop is not answering.");
        }
    }
}
