using System.Globalization;
using System.Text.Json;
using GallaRio.Core.History;
using GallaRio.Core.Storage;
using GallaRio.Photoshop;

namespace GallaRio.App.ViewModels;

/// <summary>
/// <para>Plain-language wording for the per-printer history. Nothing here touches a window, a brush, or the
/// clock — only a timestamp it is handed.</para>
/// <para>Every sentence here is deliberately bounded by the facts it was recorded on.</para>
/// </summary>
public static class JobHistoryText
{
    public const string SucceededStatus = "succeeded";

    /// <summary>
    /// <para>One sentence on the last thing this printer can do for you. Null when it has never run a job here.</para>
    /// <para>A success is shown in preference to a failure: a later failure must never erase what still prints
    /// fine. The sentence then names the failure too, so the window does not claim a clean bill of health either.</para>
    /// <para>The stage name is shown verbatim, because that is exactly what the operator needs to go and fix it.</para>
    /// </summary>
    public static string? ProcessedBefore(
        JobHistoryEntry? lastSuccess, JobHistoryEntry? lastAttempt, DateTimeOffset now)
    {
        if (lastSuccess is null)
        {
            // With no success at all, only a failure sentence remains, and null is returned only
            // when neither entry exists.
            return lastAttempt is null ? null : $"Last attempt {Failure(lastAttempt, now)}";
        }

        var day = Day(lastSuccess.StartedUtc, now);
        var sentence = SpotSummary(lastSuccess.SettingsJson)
            is { } spots
            ? $"Processed {day} on {lastSuccess.DeviceName} · {spots}"
            : $"Processed {day} on {lastSuccess.DeviceName}";

        // The success was the latest attempt too: there is nothing more to add.
        if (lastAttempt is null || lastAttempt.Id == lastSuccess.Id || lastAttempt.Status == SucceededStatus)
        {
            return sentence;
        }

        // This clause relies on the check above, so it never reports a success as a failed
        // attempt.
        return $"{sentence} — a later attempt {Failure(lastAttempt, now)}";
    }

    private static string Failure(JobHistoryEntry attempt, DateTimeOffset now)
        => attempt.ErrorStage is null
            ? $"{Day(attempt.StartedUtc, now)} on {attempt.DeviceName} failed"
            : $"{Day(attempt.StartedUtc, now)} on {attempt.DeviceName} failed at '{attempt.ErrorStage}'";

    /// <summary>
    /// <para>The day the run started, taken from the run's own start and in the machine's clock.</para>
    /// <para>The year is written only when it is not this one, so a window full of current dates stays short.</para>
    /// </summary>
    public static string Day(DateTimeOffset utc, DateTimeOffset now)
    {
        var local = utc.ToLocalTime();
        // Both sides are compared in local time, so a run late on 31 December UTC still counts as
        // this year when the machine is already past midnight locally.
        var format = local.Year == now.ToLocalTime().Year ? "d MMM" : "d MMM yyyy";
        // Invariant culture keeps the month abbreviation fixed, as in "3 Mar" or "3 Mar 2023",
        // whatever the machine's locale.
        return local.ToString(format, CultureInfo.InvariantCulture);
    }

    // -------------------------------------------------------------------------
    // The record
    // -------------------------------------------------------------------------

    /// <summary>
    /// <para>The per-spot percentages, under white then under colour. One entry per spot, in the order they
    /// were recorded, so a two-spot pass reads <c>85/0, 96/94</c>.</para>
    /// <para>Null when no usable record survives or it holds no spots; the sentence then simply names the run
    /// without numbers.</para>
    /// </summary>
    public static string? SpotSummary(string? settingsJson)
    {
        var request = RecordedRequest(settingsJson);
        // An empty spot list returns null rather than an empty string, so the sentence never ends
        // in a dangling separator.
        if (request?.Spots is not { Count: > 0 })
        {
            return null;
        }

        return string.Join(", ", request.Spots.Select(
            s => $"{s.UnderWhitePercent}/{s.UnderColorPercent}"));
    }

    /// <summary>
    /// The recorded request, or null when there is nothing usable there.
    /// </summary>
    public static PhotoshopRequest? RecordedRequest(string? settingsJson)
    {
        if (string.IsNullOrWhiteSpace(settingsJson))
        {
            return null;
        }

        try
        {
            // Anything that does not carry the schema-1 shape with an output and spots is treated as not-recorded.
            var request = JsonSerializer.Deserialize<PhotoshopRequest>(settingsJson, JsonStore.Options);
            // A record that parses but lacks schema 1, an output or a spot list counts the same as
            // no record, so a malformed or newer entry drops the numbers instead of showing half
            // of them.
            return request is { Schema: PhotoshopRequest.CurrentSchema, Output: not null, Spots: not null } ? request : null;
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
