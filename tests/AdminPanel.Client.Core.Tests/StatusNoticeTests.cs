/*
 * Builds status-page summaries relative to a fixed instant and checks which incident or
 * maintenance StatusNotice.From picks, along with its kind, phase, in-progress flag and key.
 */
using AdminPanel.Client.Core.Infrastructure.Services;

namespace AdminPanel.Client.Core.Tests;

public class StatusNoticeTests
{
    private static readonly DateTimeOffset Now = new(2026, 12, 18, 10, 0, 0, TimeSpan.Zero);

    /// <summary>
    /// Incidents default to 30 minutes old; maintenance times are hours from Now, with no end when
    /// endsInHours is null.
    /// </summary>
    private static StatusPageSummaryIncident Incident(string id, string impact, string status = "investigating", int startedMinutesAgo = 30) => new()
    {
        Id = id, Name = "Incident " + id, Impact = impact, Status = status, StartedAt = Now.AddMinutes(-startedMinutesAgo),
    };

    private static StatusPageSummaryIncident Maintenance(string id, double startsInHours, double? endsInHours = null, string status = "scheduled") => new()
    {
        Id = id, Name = "Maintenance " + id, Status = status, ScheduledFor = Now.AddHours(startsInHours), ScheduledUntil = endsInHours is { } ends ? Now.AddHours(ends) : null,
    };

    [Fact]
    public void AnUnresolvedIncidentWinsByImpactThenByTheLatestStart()
    {
        // The critical incident is resolved and skipped. Both majors outrank the minor, the one
        // started 10 minutes ago beats the one from 90, and an incident wins over the maintenance
        // under way.
        var notice = StatusNotice.From(new StatusPageSummary
        {
            Incidents = [Incident("old-major", "major", startedMinutesAgo: 90), Incident("minor", "minor"), Incident("new-major", "major", startedMinutesAgo: 10), Incident("critical-done", "critical", "resolved")],
            ScheduledMaintenances = [Maintenance("now", -1, 1)],
        }, Now)!;

        Assert.Equal(StatusNoticeKind.Outage, notice.Kind);
        Assert.Equal("Incident new-major", notice.Title);
        // Phase is 0 for "investigating" and 1 for "identified".
        Assert.Equal(0, notice.Phase);
        // An incident's key is its id, an empty middle part and its status, joined by "|".
        Assert.Equal("new-major||investigating", notice.Key);

        var minor = StatusNotice.From(new StatusPageSummary { Incidents = [Incident("minor", "minor", "identified")] }, Now)!;
        Assert.Equal(StatusNoticeKind.PartialOutage, minor.Kind);
        Assert.Equal(1, minor.Phase);
    }

    [Fact]
    public void MaintenanceUnderWayComesFirstThenTheSoonestWithinTheLeadTime()
    {
        // The window from one hour ago to one hour ahead is under way, so it beats one starting in
        // 2 hours.
        var running = StatusNotice.From(new StatusPageSummary { ScheduledMaintenances = [Maintenance("soon", 2), Maintenance("now", -1, 1)] }, Now)!;
        Assert.Equal(StatusNoticeKind.Maintenance, running.Kind);
        Assert.True(running.InProgress);
        // A maintenance key is its id, its start in Unix seconds and the in-progress flag.
        Assert.Equal($"now|{Now.AddHours(-1).ToUnixTimeSeconds()}|True", running.Key);

        // The completed one is skipped, and 2 hours ahead beats 5.
        var soonest = StatusNotice.From(new StatusPageSummary { ScheduledMaintenances = [Maintenance("later", 5), Maintenance("soon", 2), Maintenance("done", -2, -1, "completed")] }, Now)!;
        Assert.Equal("Maintenance soon", soonest.Title);
        Assert.False(soonest.InProgress);

        // 25 hours ahead is outside the lead time, and a null summary gives no notice.
        Assert.Null(StatusNotice.From(new StatusPageSummary { ScheduledMaintenances = [Maintenance("far", 25)] }, Now));
        Assert.Null(StatusNotice.From(null, Now));
    }
}
