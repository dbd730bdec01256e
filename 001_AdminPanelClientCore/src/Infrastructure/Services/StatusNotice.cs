/*
 * Picks one notice from a status summary for the admin screen, or null when nothing qualifies.
 * Unresolved incidents always win over maintenance; among them the highest impact wins, then the
 * most recent start. Otherwise maintenance that is running comes first, then the soonest window
 * starting within the lead time. Each notice carries a Key built from its identity and latest
 * state, so a changed notice gets a different key.
 */
namespace AdminPanel.Client.Core.Infrastructure.Services;

public record StatusNotice
{
    /// <summary>
    /// Upcoming maintenance is shown only when its start is at most this far ahead.
    /// </summary>
    public static readonly TimeSpan MaintenanceLeadTime = TimeSpan.FromHours(24);

    public required StatusNoticeKind Kind { get; init; }
    public string? Title { get; init; }
    public string? Text { get; init; }
    public DateTimeOffset? StartsAt { get; init; }
    public DateTimeOffset? UpdatedAt { get; init; }
    public DateTimeOffset? EndsAt { get; init; }
    public int? Phase { get; init; }
    public bool InProgress { get; init; }
    public string? Link { get; init; }
    public required string Key { get; init; }

    public static StatusNotice? From(StatusPageSummary? summary, DateTimeOffset now)
    {
        if (summary == null) return null;

        var fallbackLink = HttpLink(summary.Page?.Url);
        // Status is compared case-insensitively, so "Resolved" is excluded as well.
        var activeIncident = (summary.Incidents ?? [])
            .Where(incident => incident is not null && incident.Status?.ToLowerInvariant() is not ("resolved" or "postmortem" or "completed"))
            .OrderByDescending(incident => Severity(incident.Impact))
            .ThenByDescending(incident => incident.StartedAt ?? incident.CreatedAt)
            .FirstOrDefault();
        if (activeIncident != null)
        {
            var latestUpdate = Latest(activeIncident.IncidentUpdates);
            // The latest update's status takes precedence; the incident's own status is used only
            // when there are no updates.
            var status = latestUpdate?.Status ?? activeIncident.Status;
            return new StatusNotice
            {
                Kind = Severity(activeIncident.Impact) >= 2 ? StatusNoticeKind.Outage : StatusNoticeKind.PartialOutage,
                Title = Blank(activeIncident.Name),
                Text = Blank(latestUpdate?.Body),
                StartsAt = activeIncident.StartedAt ?? activeIncident.CreatedAt,
                UpdatedAt = latestUpdate?.DisplayAt ?? latestUpdate?.CreatedAt,
                Phase = status?.ToLowerInvariant() switch
                {
                    "investigating" => 0,
                    "identified" => 1,
                    "monitoring" => 2,
                    "resolved" => 3,
                    _ => null
                },
                Link = HttpLink(activeIncident.Shortlink) ?? fallbackLink,
                Key = $"{activeIncident.Id ?? activeIncident.Name}|{latestUpdate?.CreatedAt?.ToUnixTimeSeconds()}|{status}",
            };
        }

        var maintenance = (summary.ScheduledMaintenances ?? [])
            .Where(maintenance => maintenance is not null && maintenance.Status?.ToLowerInvariant() is not ("completed"))
            .Select(maintenance =>
            {
                var status = maintenance.Status?.ToLowerInvariant();
                // A maintenance counts as running when its status says so, or when now is inside
                // its window. A null ScheduledUntil leaves the window open-ended. A null
                // ScheduledFor makes the time test false.
                var inProgress = status is "in_progress" or "verifying" ||
                    (maintenance.ScheduledFor <= now && (maintenance.ScheduledUntil is null || maintenance.ScheduledUntil > now));
                return (maintenance, inProgress);
            })
            .Where(maintenance => maintenance.inProgress || (
                maintenance.maintenance.ScheduledFor is { } start &&
                start > now &&
                start - now <= MaintenanceLeadTime))
            .OrderByDescending(maintenance => maintenance.inProgress)
            .ThenBy(maintenance => maintenance.maintenance.ScheduledFor)
            .FirstOrDefault();
        // When no maintenance matches, FirstOrDefault returns a default tuple whose maintenance is
        // null.
        if (maintenance.maintenance != null)
        {
            var (activeMaintenance, inProgress) = maintenance;
            return new StatusNotice
            {
                Kind = StatusNoticeKind.Maintenance,
                Title = Blank(activeMaintenance.Name),
                Text = Blank(Latest(activeMaintenance.IncidentUpdates)?.Body),
                StartsAt = activeMaintenance.ScheduledFor,
                EndsAt = activeMaintenance.ScheduledUntil,
                InProgress = inProgress,
                Link = HttpLink(activeMaintenance.Shortlink) ?? fallbackLink,
                Key = $"{activeMaintenance.Id ?? activeMaintenance.Name}|{activeMaintenance.ScheduledFor?.ToUnixTimeSeconds()}|{inProgress}",
            };
        }

        return null;
    }

    private static int Severity(string? impact)
        => impact?.ToLowerInvariant() switch
        {
            "critical" => 3,
            "major" => 2,
            "minor" => 1,
            _ => 0
        };

    /// <summary>
    /// Updates are ranked by DisplayAt, falling back to CreatedAt.
    /// </summary>
    private static StatusPageSummaryUpdate? Latest(StatusPageSummaryUpdate[]? updates)
        => (updates ?? [])
            .Where(update => update is not null)
            .OrderByDescending(update => update.DisplayAt ?? update.CreatedAt)
            .FirstOrDefault();

    /// <summary>
    /// Whitespace-only text becomes null; other text is trimmed.
    /// </summary>
    private static string? Blank(string? text) => string.IsNullOrWhiteSpace(text) ? null : text.Trim();

    /// <summary>
    /// Only absolute http or https URLs pass. Relative links and other schemes give null, so the
    /// caller falls back to the page URL.
    /// </summary>
    private static string? HttpLink(string? url)
        => Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.Scheme is "https" or "http" ? uri.ToString() : null;
}
