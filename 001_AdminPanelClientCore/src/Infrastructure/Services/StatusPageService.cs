/*
 * Fetches a status-page summary JSON from the configured URL and turns it into a notice. GetNotice
 * checks that the URL is set, records LastCheckedAt, calls Read, and caches the notice built by
 * StatusNotice.From in LastNotice. Read creates a new HttpClient for each call with a ten-second
 * timeout and turns every failure except caller cancellation into null, so callers get either a
 * summary or null. The summary classes below give the JSON shape that GetFromJsonAsync
 * deserializes.
 */
using System.Net.Http.Json;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Reads a Statuspage API v2 summary (<c>/api/v2/summary.json</c>) from the configured URL.
/// </summary>
public class StatusPageService(ClientCoreSettings settings, TimeProvider timeProvider, ILogger<StatusPageService> logger)
{
    public static readonly TimeSpan Timeout = TimeSpan.FromSeconds(10);

    public bool IsEnabled => !string.IsNullOrWhiteSpace(settings.StatusPageSummaryUrl);

    public string? SummaryUrl => settings.StatusPageSummaryUrl;

    public DateTimeOffset? LastCheckedAt { get; private set; }

    public StatusNotice? LastNotice { get; private set; }

    public async Task<StatusNotice?> GetNotice(CancellationToken cancellationToken)
    {
        if (!IsEnabled) return null;

        // This is set before the fetch, so it records an attempt even when Read returns null and
        // LastNotice keeps its previous value.
        LastCheckedAt = timeProvider.GetUtcNow();

        var read = await Read(cancellationToken);
        if (read is null) return null;

        // The notice time is read after the fetch completes, so it can trail LastCheckedAt by up
        // to the request duration.
        var notice = LastNotice = StatusNotice.From(read.Summary, timeProvider.GetUtcNow());
        return notice;
    }

    public async Task<StatusPageRead?> Read(CancellationToken cancellationToken)
    {
        var url = settings.StatusPageSummaryUrl;
        if (string.IsNullOrWhiteSpace(url)) return null;

        try
        {
            var uri = new Uri(url);

            using var http = CreateHttpClient();
            // The timeout is set before any request because HttpClient rejects changes to it once
            // a request has started.
            http.Timeout = Timeout;

            // A JSON null body yields null, while malformed JSON or a non-success status throws
            // and is handled by the logging catch below.
            var summary = await http.GetFromJsonAsync(uri, StatusPageSummaryJsonContext.Default.StatusPageSummary, cancellationToken);
            if (summary is null) return null;

            // Read never fills Error; failures return null instead.
            return new StatusPageRead(timeProvider.GetUtcNow(), summary, Error: null);
        }
        catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
        {
            // Timed out rather than cancelled by the caller: nothing to show.
            return null;
        }
        catch (Exception exception) when (exception is not OperationCanceledException)
        {
            // Status page is purely informational — never let a dead upstream break the app.
            logger.LogWarning(exception, "Could not fetch the admin status summary.");
            return null;
        }
    }

    /// <summary>
    /// This is virtual so a subclass can supply its own client, for example one with a stub
    /// handler, and Read disposes the returned client after each call.
    /// </summary>
    protected virtual HttpClient CreateHttpClient() => new();
}

public record StatusPageRead(DateTimeOffset At, StatusPageSummary Summary, string? Error);

public class StatusPageSummary
{
    public StatusPageSummaryPage? Page { get; set; }
    public StatusPageSummaryStatus? Status { get; set; }
    public StatusPageSummaryComponent[]? Components { get; set; }
    public StatusPageSummaryIncident[]? Incidents { get; set; }
    public StatusPageSummaryIncident[]? ScheduledMaintenances { get; set; }
}

public class StatusPageSummaryPage
{
    public string? Name { get; set; }
    public string? Url { get; set; }
    public DateTimeOffset? UpdatedAt { get; set; }
}

public class StatusPageSummaryStatus
{
    public string? Indicator { get; set; }

    public string? Description { get; set; }
}

public class StatusPageSummaryComponent
{
    public string? Name { get; set; }
    public string? Status { get; set; }
    public bool? Group { get; set; }
}

public class StatusPageSummaryIncident
{
    public string? Id { get; set; }
    public string? Name { get; set; }
    public string? Status { get; set; }
    public string? Impact { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }
    public DateTimeOffset? StartedAt { get; set; }
    public DateTimeOffset? ScheduledFor { get; set; }
    public DateTimeOffset? ScheduledUntil { get; set; }
    public string? Shortlink { get; set; }
    public StatusPageSummaryUpdate[]? IncidentUpdates { get; set; }
}

public class StatusPageSummaryUpdate
{
    public string? Status { get; set; }
    public string? Body { get; set; }
    public DateTimeOffset? CreatedAt { get; set; }
    public DateTimeOffset? DisplayAt { get; set; }
}
