/*
 * Checks the job history store against a fresh data folder for each test. Rows go in through
 * Record, which returns the new id. They come back through Search, MostRecentForHash,
 * RecordedDevices and Prune. Entry leaves the id at 0 for the store to assign, so tests that
 * compare whole entries put the returned id back with a with-expression. Search takes text,
 * device, a from/to range, a page size and an optional last entry to page from, and results come
 * back newest first. The constructor calls EnsureCreated before every test, and a null result
 * there means the database is usable.
 */
using GallaRio.Core.History;
using GallaRio.Core.Storage;

namespace GallaRio.Tests.Core;

public sealed class JobHistoryStoreTests : TempFolderTest
{
    /// <summary>
    /// Fixed base instant in UTC; every test places its rows at offsets from it.
    /// </summary>
    private static readonly DateTimeOffset T0 = new(2026, 3, 1, 12, 0, 0, TimeSpan.Zero);
    /// <summary>
    /// Random per run and shared by every test in the class, so tests only compare these two ids
    /// with each other.
    /// </summary>
    private static readonly Guid DeviceA = Guid.NewGuid(), DeviceB = Guid.NewGuid();

    private readonly JobHistoryStore store;

    public JobHistoryStoreTests()
    {
        store = new JobHistoryStore(Paths);
        // EnsureCreated returns null on success and a reason string on failure, as the last test
        // shows.
        Assert.Null(store.EnsureCreated());
    }

    /// <summary>
    /// Only the name, start, device, hash, status and device name vary. The finish is always 5 s
    /// after the start, the source path is "/in/" plus the name and the output is "/out/" plus the
    /// name plus ".tif".
    /// </summary>
    private static JobHistoryEntry Entry(string name, DateTimeOffset started, Guid? device = null,
        string sha = "aa", string status = "succeeded", string deviceName = "DTF") => new(
        0, started, started.AddSeconds(5), "/in/" + name, name, 1234, sha, 1, 600, device ?? DeviceA, deviceName,
        """{"schema":1}""", "/out/" + name + ".tif", "Tiff", status, null, null, 5000);

    /// <summary>
    /// Ids come back in the same order as the arguments, so ids[i] belongs to entries[i].
    /// </summary>
    private long[] Record(params JobHistoryEntry[] entries) => entries.Select(store.Record).ToArray();

    /// <summary>
    /// Returns the source names of at most 50 matches, which lets the tests assert order by name.
    /// </summary>
    private IEnumerable<string> Names(string? text = null, Guid? device = null, DateTimeOffset? from = null,
        DateTimeOffset? to = null) => store.Search(text, device, from, to, 50).Select(e => e.SourceName);

    [Fact]
    public void RecordThenSearchNewestFirst()
    {
        // A failed job with an error stage and message, so those fields must also survive the
        // round trip.
        var older = Entry("older.pdf", T0) with { ErrorStage = "save", ErrorMessage = "disk full", Status = "failed" };
        var newer = Entry("newer.pdf", T0.AddHours(1));
        var ids = Record(older, newer);

        var found = store.Search(null, null, null, null, 10);

        // Whole-record equality shows that newest comes first and that every field, including the
        // error fields, is read back unchanged.
        Assert.Equal([newer with { Id = ids[1] }, older with { Id = ids[0] }], found);
    }

    /// <summary>
    /// The four names make '%' and '_' matter: if they acted as wildcards, "50%" would also hit
    /// "500 off.pdf" and "job_42" would hit "jobA42.pdf". "JOB" finds both job names, so case is
    /// ignored, and empty text applies no filter.
    /// </summary>
    [Theory]
    [InlineData("50%", new[] { "50% off.pdf" })]
    [InlineData("job_42", new[] { "job_42.pdf" })]
    [InlineData("JOB", new[] { "jobA42.pdf", "job_42.pdf" })]
    [InlineData("", new[] { "jobA42.pdf", "job_42.pdf", "500 off.pdf", "50% off.pdf" })]
    public void TextMatchesLiterallyAndIgnoresCase(string text, string[] expected)
    {
        Record(Entry("50% off.pdf", T0), Entry("500 off.pdf", T0.AddMinutes(1)),
            Entry("job_42.pdf", T0.AddMinutes(2)), Entry("jobA42.pdf", T0.AddMinutes(3)));

        Assert.Equal(expected, Names(text));
    }

    [Fact]
    public void DeviceAndDateFilters()
    {
        // a1, a2 and a3 are on DeviceA at days 0, 2 and 3; b1 is on DeviceB at day 1.
        Record(Entry("a1", T0), Entry("b1", T0.AddDays(1), DeviceB), Entry("a2", T0.AddDays(2)), Entry("a3", T0.AddDays(3)));
        // Bounds are passed at +02:00. Each is the same instant as its UTC form, so the filters
        // must compare instants, not wall-clock values.
        var plusTwo = TimeSpan.FromHours(2);

        Assert.Equal(["b1"], Names(device: DeviceB));
        // from is inclusive: a2 starts exactly at the bound and is returned.
        Assert.Equal(["a3", "a2"], Names(device: DeviceA, from: T0.AddDays(2).ToOffset(plusTwo)));
        // to is inclusive too: b1 at day 1 is returned.
        Assert.Equal(["b1", "a1"], Names(to: T0.AddDays(1).ToOffset(plusTwo)));
        // Starting one hour after a1 drops it, while a2 at the to bound stays.
        Assert.Equal(["a2", "b1"], Names(from: T0.AddHours(1), to: T0.AddDays(2)));
    }

    [Fact]
    public void KeysetPagingWalksRowsThatShareAnInstantOnce()
    {
        // b, c and d share one start instant, so time alone cannot order them. With pages of 2 the
        // walk is e,d | c,b | a, which puts a page boundary inside the tie.
        var ids = Record(Entry("a", T0), Entry("b", T0.AddMinutes(1)), Entry("c", T0.AddMinutes(1)),
            Entry("d", T0.AddMinutes(1)), Entry("e", T0.AddMinutes(2)));

        var seen = new List<long>();
        JobHistoryEntry? last = null;
        IReadOnlyList<JobHistoryEntry> page;
        do
        {
            // The last entry of the previous page is the cursor; null fetches the first page.
            page = store.Search(null, null, null, null, 2, last);
            seen.AddRange(page.Select(e => e.Id));
            last = page.LastOrDefault();
        }
        while (page.Count == 2);

        // Every id appears exactly once in descending id order, so rows that share an instant are
        // ordered by id, newest insert first.
        Assert.Equal(ids.Reverse(), seen);
    }

    /// <summary>
    /// Rows: first.pdf succeeded at T0 and retry.pdf failed at T0+1h, both with hash "aa";
    /// other.pdf has hash "cc". A null status accepts any status, so the newest "aa" row,
    /// retry.pdf, wins. "succeeded" skips the failure and returns first.pdf, and "bb" has no rows,
    /// giving null.
    /// </summary>
    [Theory]
    [InlineData("aa", null, "retry.pdf")]
    [InlineData("aa", "succeeded", "first.pdf")]
    [InlineData("bb", null, null)]
    public void MostRecentForHash(string sha, string? status, string? expected)
    {
        Record(Entry("first.pdf", T0), Entry("other.pdf", T0.AddHours(2), sha: "cc"),
            Entry("retry.pdf", T0.AddHours(1), status: "failed"));

        Assert.Equal(expected, store.MostRecentForHash(sha, status)?.SourceName);
    }

    [Fact]
    public void RecordedDevicesAreDistinctUnderTheirLatestName()
    {
        // DeviceA is recorded as "Zeta old" at T0 and as "Zeta" at T0+2h; DeviceB is recorded as
        // "alpha" at T0+1h.
        Record(Entry("1", T0, deviceName: "Zeta old"), Entry("2", T0.AddHours(2), deviceName: "Zeta"),
            Entry("3", T0.AddHours(1), DeviceB, deviceName: "alpha"));

        // One RecordedDevice per id, named after its latest entry, with "alpha" expected before
        // "Zeta".
        Assert.Equal([new RecordedDevice(DeviceB, "alpha"), new RecordedDevice(DeviceA, "Zeta")], store.RecordedDevices());
    }

    [Fact]
    public void PruneRemovesJobsOlderThanTheRetention()
    {
        // Uses the real clock because Prune measures age from the current time.
        var now = DateTimeOffset.UtcNow;
        // 13 and 11 months old, one on each side of a 12-month retention.
        Record(Entry("old", now.AddMonths(-13)), Entry("recent", now.AddMonths(-11)));

        // Prune returns the number of rows it removed.
        Assert.Equal(1, store.Prune(12));
        Assert.Equal(["recent"], Names());
    }

    [Fact]
    public void DatabaseUnderARegularFileIsUnavailable()
    {
        // A regular file sits where the data root should be, so the database path below it cannot
        // be created.
        var file = Path.Combine(Paths.Root, "not-a-folder");
        File.WriteAllText(file, "");
        var blocked = new JobHistoryStore(new StoragePaths(file));

        // The failure comes back as a message rather than an exception.
        var reason = blocked.EnsureCreated();

        // The message names the database file, history.db under the root.
        Assert.StartsWith($"Job history is unavailable: '{Path.Combine(file, "history.db")}'", reason);
        Assert.Equal(reason, blocked.Unavailable);
    }
}
