using Microsoft.Data.Sqlite;
using GallaRio.Core.Storage;
using System.Data.Common;
using System.Security.Cryptography;

namespace GallaRio.Core.History;

/// <summary>
/// SQLite-backed record of completed jobs. All reads and writes block — call from a background thread.
///
/// The connection is opened with Pooling = false per operation. Pooled connections sit on background
/// threads that keep the test host alive after the last test, so the parallel test run either hangs
/// or gets killed mid-suite. Opening per operation is cheap at this data size and is the honest
/// lifetime: a connection exists only while a query is actually running.
/// </summary>
public sealed class JobHistoryStore
{
    private readonly StoragePaths storagePaths;

    public JobHistoryStore(StoragePaths paths) { storagePaths = paths; }

    private string ConnectionString => new SqliteConnectionStringBuilder
    { DataSource = storagePaths.HistoryDatabase, Pooling = false }.ToString();

    private SqliteConnection Open()
    {
        var connection = new SqliteConnection(ConnectionString);
        connection.Open();
        return connection;
    }

    public string? Unavailable { get; private set; }

    /// <summary>
    /// Create the schema. Returns a user-facing reason if the database cannot be created (read-only
    /// install location, permissions). Everything else keeps working when history is unavailable.
    /// </summary>
    public string? EnsureCreated()
    {
        try
        {
            Create();
            // Cleared on success so a retry after, for example, a permissions change reports the
            // store as working again.
            Unavailable = null;
        }
        catch (Exception e) when (e is DbException or IOException or UnauthorizedAccessException)
        {
            Unavailable =
                $"Job history is unavailable: '{storagePaths.HistoryDatabase}' could not be opened ({e.Message}). " +
                "Everything else in GallaRio keeps working — jobs still process, they are just not recorded.";
        }

        // Unavailable stays set until a later EnsureCreated succeeds; other methods do not check
        // it and will throw on their own if the database cannot be opened.
        return Unavailable;
    }

    private void Create()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            CREATE TABLE IF NOT EXISTS jobs (
                id            INTEGER PRIMARY KEY AUTOINCREMENT,
                started_utc   TEXT    NOT NULL,
                finished_utc  TEXT,
                source_path   TEXT    NOT NULL,
                source_name   TEXT    NOT NULL,
                source_bytes  INTEGER NOT NULL,
                source_sha256 TEXT    NOT NULL,
                page_number   INTEGER NOT NULL,
                dpi           INTEGER NOT NULL,
                device_id     TEXT    NOT NULL,
                device_name   TEXT    NOT NULL,
                settings_json TEXT    NOT NULL,
                output_path   TEXT,
                output_format TEXT    NOT NULL,
                status        TEXT    NOT NULL,
                error_stage   TEXT,
                error_message TEXT,
                duration_ms   INTEGER NOT NULL
            );
            CREATE INDEX IF NOT EXISTS ix_jobs_sha    ON jobs (source_sha256, started_utc DESC);
            CREATE INDEX IF NOT EXISTS ix_jobs_started ON jobs (started_utc DESC);
            """;
        // Both CREATE statements carry IF NOT EXISTS, so running this on every start is harmless
        // against an existing file; it never alters an older table shape.
        command.ExecuteNonQuery();
    }

    public long Record(JobHistoryEntry entry)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            INSERT INTO jobs (started_utc, finished_utc, source_path, source_name, source_bytes,
                              source_sha256, page_number, dpi, device_id, device_name, settings_json,
                              output_path, output_format, status, error_stage, error_message, duration_ms)
            VALUES ($started, $finished, $path, $name, $bytes, $sha, $page, $dpi, $device, $deviceName,
                    $settings, $output, $format, $status, $stage, $error, $duration);
            SELECT last_insert_rowid();
            """;
        // Timestamps are stored as round-trip "O" strings in UTC so that TEXT comparison in
        // started_utc ordering, range filters and Prune agrees with chronological order; every
        // writer and every parameter must use the same format.
        command.Parameters.AddWithValue("$started", entry.StartedUtc.UtcDateTime.ToString("O"));
        command.Parameters.AddWithValue("$finished", (object?)entry.FinishedUtc?.UtcDateTime.ToString("O") ?? DBNull.Value);
        command.Parameters.AddWithValue("$path", entry.SourcePath);
        command.Parameters.AddWithValue("$name", entry.SourceName);
        command.Parameters.AddWithValue("$bytes", entry.SourceBytes);
        command.Parameters.AddWithValue("$sha", entry.SourceSha256);
        command.Parameters.AddWithValue("$page", entry.PageNumber);
        command.Parameters.AddWithValue("$dpi", entry.Dpi);
        command.Parameters.AddWithValue("$device", entry.DeviceId.ToString());
        command.Parameters.AddWithValue("$deviceName", entry.DeviceName);
        command.Parameters.AddWithValue("$settings", entry.SettingsJson);
        command.Parameters.AddWithValue("$output", (object?)entry.OutputPath ?? DBNull.Value);
        command.Parameters.AddWithValue("$format", entry.OutputFormat);
        command.Parameters.AddWithValue("$status", entry.Status);
        command.Parameters.AddWithValue("$stage", (object?)entry.ErrorStage ?? DBNull.Value);
        command.Parameters.AddWithValue("$error", (object?)entry.ErrorMessage ?? DBNull.Value);
        command.Parameters.AddWithValue("$duration", entry.DurationMs);
        // The INSERT and last_insert_rowid run on this one connection, so the id returned is the
        // row just written.
        return (long)command.ExecuteScalar()!;
    }

    /// <summary>
    /// Search, newest first. Every filter is optional; <paramref name="text"/> is a case-insensitive
    /// substring match on the source name.
    ///
    /// <paramref name="limit"/> is a page size, not a total, and pagination is keyset — pass the last row
    /// of the previous page as <paramref name="olderThan"/> to get the next one. Keyset rather than
    /// OFFSET because OFFSET re-scans every row already seen: it is O(n²) over a campaign, and on a busy
    /// line the rows you page past keep moving underneath you.
    ///
    /// Returns at most <paramref name="limit"/> rows, so the caller can ask for one more row than it
    /// shows and use that as the proof that there are more — no separate COUNT(*), which would walk every
    /// matching row on every page.
    /// </summary>
    public IReadOnlyList<JobHistoryEntry> Search(string? text, Guid? deviceId, DateTimeOffset? from,
        DateTimeOffset? to, int limit, JobHistoryEntry? olderThan = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT * FROM jobs
            WHERE ($text IS NULL OR source_name LIKE '%' || $text || '%' ESCAPE '\')
              AND ($device IS NULL OR device_id = $device)
              AND ($from IS NULL OR started_utc >= $from)
              AND ($to   IS NULL OR started_utc <= $to)
              AND ($beforeStarted IS NULL
                   OR started_utc < $beforeStarted
                   OR (started_utc = $beforeStarted AND id < $beforeId))
            ORDER BY started_utc DESC, id DESC
            LIMIT $limit;
            """;
        // The pattern is escaped here and only wrapped in '%' inside the SQL, so a search for
        // "50%" matches the literal percent sign; an empty string matches every name, while null
        // skips the filter.
        command.Parameters.AddWithValue("$text", (object?)EscapeForLike(text) ?? DBNull.Value);
        command.Parameters.AddWithValue("$device", (object?)deviceId?.ToString() ?? DBNull.Value);
        // from and to are converted to UTC in the same "O" form as stored rows; a value with
        // another offset would otherwise compare as text against the wrong instant.
        command.Parameters.AddWithValue("$from", (object?)from?.UtcDateTime.ToString("O") ?? DBNull.Value);
        command.Parameters.AddWithValue("$to", (object?)to?.UtcDateTime.ToString("O") ?? DBNull.Value);
        command.Parameters.AddWithValue("$limit", limit);

        // olderThan is exclusive, so the page boundary itself never repeats. Rows that share one instant
        // are separated by id.
        command.Parameters.AddWithValue("$beforeStarted", (object?)olderThan?.StartedUtc.UtcDateTime.ToString("O") ?? DBNull.Value);
        command.Parameters.AddWithValue("$beforeId", olderThan?.Id ?? 0L);

        using var reader = command.ExecuteReader();
        var entries = new List<JobHistoryEntry>();
        while (reader.Read()) entries.Add(Map(reader));
        return entries;
    }

    /// <summary>
    /// Escape LIKE's three metacharacters for the pattern built in SQL. '%' and '_' are user input here —
    /// a file called "job_42" should search for that, not for "job" plus any one character. Goes with
    /// ESCAPE '\' in the query.
    /// </summary>
    private static string? EscapeForLike(string? text) =>
        text?.Replace("\\", "\\\\", StringComparison.Ordinal)
             .Replace("%", "\\%", StringComparison.Ordinal)
             .Replace("_", "\\_", StringComparison.Ordinal);

    /// <summary>
    /// The most recent job whose source has this checksum, if any. Drives "you already printed this" on
    /// import. <paramref name="status"/> narrows to a single outcome — pass "succeeded" to skip
    /// confirming about a print that never went out.
    /// </summary>
    public JobHistoryEntry? MostRecentForHash(string sha256, string? status = null)
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = """
            SELECT * FROM jobs
            WHERE source_sha256 = $sha AND ($status IS NULL OR status = $status)
            ORDER BY started_utc DESC LIMIT 1;
            """;
        command.Parameters.AddWithValue("$sha", sha256);
        command.Parameters.AddWithValue("$status", (object?)status ?? DBNull.Value);
        using var reader = command.ExecuteReader();
        return reader.Read() ? Map(reader) : null;
    }

    /// <summary>Distinct devices that appear in history, for the filter dropdown and the validation panel.</summary>
    public IReadOnlyList<RecordedDevice> RecordedDevices()
    {
        using var connection = Open();
        using var command = connection.CreateCommand();
        // Rows are grouped by device_id only, so a device renamed between jobs yields one entry
        // whose device_name is the one SQLite takes from the row holding MAX(started_utc).
        command.CommandText = """
            SELECT device_id, device_name, MAX(started_utc) FROM jobs
            GROUP BY device_id
            ORDER BY device_name COLLATE NOCASE;
            """;
        using var reader = command.ExecuteReader();
        var devices = new List<RecordedDevice>();
        while (reader.Read())
            devices.Add(new RecordedDevice(Guid.Parse(reader.GetString(0)), reader.GetString(1)));
        return devices;
    }

    /// <summary>Remove records older than the retention window. Returns the number removed.</summary>
    public int Prune(int retentionMonths)
    {
        // The cutoff is a calendar-month step, so AddMonths clamps the day: on 31 May with 3
        // months the cutoff is 28 or 29 February. A value of 0 removes every job started before
        // now.
        var cutoff = DateTimeOffset.UtcNow.AddMonths(-retentionMonths).UtcDateTime.ToString("O");
        using var connection = Open();
        using var command = connection.CreateCommand();
        command.CommandText = "DELETE FROM jobs WHERE started_utc < $cutoff;";
        command.Parameters.AddWithValue("$cutoff", cutoff);
        return command.ExecuteNonQuery();
    }

    public static string HashFile(string path)
    {
        using var stream = File.OpenRead(path);
        // The stored checksum is lowercase hex, so callers comparing with MostRecentForHash must
        // pass lowercase too, since the SQL equality is case-sensitive.
        return Convert.ToHexStringLower(SHA256.HashData(stream));
    }

    /// <summary>
    /// Columns are looked up by name, so the SELECT * queries do not depend on column order in the
    /// table.
    /// </summary>
    private static JobHistoryEntry Map(SqliteDataReader r) => new(
        Id: r.GetInt64(r.GetOrdinal("id")),
        StartedUtc: DateTimeOffset.Parse(r.GetString(r.GetOrdinal("started_utc"))),
        FinishedUtc: r.IsDBNull(r.GetOrdinal("finished_utc")) ? null
            : DateTimeOffset.Parse(r.GetString(r.GetOrdinal("finished_utc"))),
        SourcePath: r.GetString(r.GetOrdinal("source_path")),
        SourceName: r.GetString(r.GetOrdinal("source_name")),
        SourceBytes: r.GetInt64(r.GetOrdinal("source_bytes")),
        SourceSha256: r.GetString(r.GetOrdinal("source_sha256")),
        PageNumber: r.GetInt32(r.GetOrdinal("page_number")),
        Dpi: r.GetInt32(r.GetOrdinal("dpi")),
        DeviceId: Guid.Parse(r.GetString(r.GetOrdinal("device_id"))),
        DeviceName: r.GetString(r.GetOrdinal("device_name")),
        SettingsJson: r.GetString(r.GetOrdinal("settings_json")),
        OutputPath: r.IsDBNull(r.GetOrdinal("output_path")) ? null : r.GetString(r.GetOrdinal("output_path")),
        OutputFormat: r.GetString(r.GetOrdinal("output_format")),
        Status: r.GetString(r.GetOrdinal("status")),
        ErrorStage: r.IsDBNull(r.GetOrdinal("error_stage")) ? null : r.GetString(r.GetOrdinal("error_stage")),
        ErrorMessage: r.IsDBNull(r.GetOrdinal("error_message")) ? null : r.GetString(r.GetOrdinal("error_message")),
        DurationMs: r.GetInt32(r.GetOrdinal("duration_ms"))
    );
}
