/*
 * Waits a short delay after the first render, then shows the status service's notice, reusing a
 * recent answer instead of asking again, and keeps the result in notice for the markup to render.
 * After that it listens for failed server requests and for the page coming back into view after a
 * long hidden stretch. Both lead through CheckAgain, which skips a check while the last answer is
 * younger than AskAgainAfter. Check lets one request run at a time, and Show drops a notice whose
 * key matches the one stored when the user closed it.
 */
using Microsoft.JSInterop;
using Bit.BlazorUI;
using Bit.Butil;
using AdminPanel.Client.Core.Infrastructure.Services;

namespace AdminPanel.Client.Core.Components.Layout;

/// <summary>
/// Shows an incident or planned maintenance from the status page, pinned at
/// the very top of the page, above everything, while one is under way.
/// </summary>
public partial class StatusPageNotice
{
    /// <summary>
    /// When this gap comes to an end, and the page is open again or no longer hidden, the status
    /// page is asked again. An answer younger than this gap is reused instead.
    /// </summary>
    public static readonly TimeSpan AskAgainAfter = TimeSpan.FromMinutes(5);

    /// <summary>
    /// The first check doesn't happen when the page is opened. A notice shouldn't arrive together
    /// with the loading screen, and by then a check that was already made is reused.
    /// </summary>
    public static readonly TimeSpan FirstCheckDelay = TimeSpan.FromSeconds(5);

    /// <summary>
    /// The key of the notice the user has closed, in the <see cref="StorageService"/>, so it stays
    /// closed when the page is reloaded. A new notice carries another key, and shows up even if
    /// the old one was closed.
    /// </summary>
    public const string DismissedStorageKey = "status-notice-dismissed";

    [AutoInject] private Document document = default!;
    [AutoInject] private StatusPageService statusPageService = default!;

    /// <summary>
    /// The notice on screen; null renders nothing, and Show and Close are the only places that
    /// replace it.
    /// </summary>
    private StatusNotice? notice;
    /// <summary>
    /// When the page was last hidden; it is cleared every time the page becomes visible, so each
    /// hidden stretch is measured once.
    /// </summary>
    private DateTimeOffset? hiddenAt;
    /// <summary>
    /// Holds 1 while a request is in flight; Check swaps in 1 with Interlocked.Exchange, so a
    /// second caller reads 1 back and returns.
    /// </summary>
    private int checking;

    /// <summary>
    /// Both subscriptions are set only once Start gets past its first check, so DisposeAsync has to
    /// cope with them still being null.
    /// </summary>
    private Action? unsubscribe;
    private ButilSubscription? visibilitySubscription;

    protected override async Task OnAfterFirstRenderAsync()
    {
        await base.OnAfterFirstRenderAsync();

        // Without a status page, nothing is fetched.
        if (statusPageService.IsEnabled is false) return;

        // It never blocks the first render.
        Start(CurrentCancellationToken);
    }

    private async Task Start(CancellationToken cancellationToken)
    {
        try
        {
            // Cancelling during this wait ends Start quietly, before any subscription is made.
            await Task.Delay(FirstCheckDelay, TimeProvider, cancellationToken);

            // A check that just happened is reused, instead of opening the page with a request.
            if (statusPageService.LastCheckedAt is { } lastCheckedAt && TimeProvider.GetUtcNow() - lastCheckedAt < AskAgainAfter)
            {
                // LastNotice may be null, and then Show clears the notice.
                await InvokeAsync(() => Show(statusPageService.LastNotice));
            }
            else
            {
                await InvokeAsync(() => Check(cancellationToken));
            }

            // Check ends quietly when cancelled, so a page left during the first check ends Start here.
            cancellationToken.ThrowIfCancellationRequested();

            // A failed server request triggers another check, so the user hears about an outage
            // even if it happens after a quiet first check.
            unsubscribe = PubSubService.Subscribe("SERVER_REQUEST_FAILED", async _ =>
            {
                try
                {
                    // A burst of failures within AskAgainAfter of the service's last recorded
                    // check makes no request here.
                    await InvokeAsync(() => CheckAgain(cancellationToken));
                }
                catch (Exception exp) when (exp is not OperationCanceledException and not ObjectDisposedException)
                {
                    // The filter leaves out cancellation and disposal, so leaving the page reports
                    // no error.
                    ExceptionHandler.Handle(exp, ExceptionDisplayKind.None);
                }
            });

            // And when the application comes back from the background, into view.
            visibilitySubscription = await document.SubscribeVisibilityChange(state =>
            {
                var now = TimeProvider.GetUtcNow();

                if (state is VisibilityState.Hidden)
                {
                    hiddenAt = now;
                    return;
                }

                // Only a hidden stretch of at least AskAgainAfter counts: hidden for 4 minutes
                // gives no check, 5 minutes gives one, and a visible event with no hidden one
                // before it gives none.
                var wasHidden = hiddenAt is { } at && now - at >= AskAgainAfter;
                hiddenAt = null;

                if (wasHidden)
                {
                    InvokeAsync(() => CheckAgain(cancellationToken));
                }
            });
        }
        catch (OperationCanceledException) { }
        catch (Exception exp)
        {
            ExceptionHandler.Handle(exp, ExceptionDisplayKind.None);
        }
    }

    private async Task CheckAgain(CancellationToken cancellationToken)
    {
        // With AskAgainAfter at five minutes, a check three minutes ago returns here without a
        // request.
        if (statusPageService.LastCheckedAt is { } lastCheckedAt && TimeProvider.GetUtcNow() - lastCheckedAt < AskAgainAfter)
        {
            return;
        }

        await Check(cancellationToken);
    }

    private async Task Check(CancellationToken cancellationToken)
    {
        // A completion or a subscription shouldn't make two requests at once.
        if (Interlocked.Exchange(ref checking, 1) is 1)
        {
            return;
        }

        try
        {
            await Show(await statusPageService.GetNotice(cancellationToken));
        }
        catch (OperationCanceledException) { }
        catch (Exception exp)
        {
            // A failure to check never shows a message: it would be wrong to present it as an incident.
            ExceptionHandler.Handle(exp, ExceptionDisplayKind.None);
        }
        finally
        {
            // Reset in finally, so a failed or cancelled request doesn't block every later check.
            checking = 0;
        }
    }

    private async Task Show(StatusNotice? found)
    {
        // A notice the user has closed stays closed. A new notice carries another key,
        // and shows up.
        if (found is not null && await StorageService.GetItem(DismissedStorageKey) == found.Key)
        {
            found = null;
        }

        notice = found;
        StateHasChanged();
    }

    private async Task Close()
    {
        if (notice is null) return;

        var key = notice.Key;
        // Clearing the notice before the storage write hides it even if saving the key fails.
        notice = null;

        // Only one key is stored, so closing a newer notice replaces the older key, and Show
        // compares every notice against it.
        await StorageService.SetItem(DismissedStorageKey, key, true);
    }

    /// <summary>
    /// Anything but an outage or partial outage, including no notice at all, falls to the
    /// maintenance look; the icon properties below follow the same rule.
    /// </summary>
    private string KindClass => notice?.Kind switch
    {
        StatusNoticeKind.Outage => "outage",
        StatusNoticeKind.PartialOutage => "partial",
        _ => "maintenance",
    };

    private string IconName => notice?.Kind switch
    {
        StatusNoticeKind.Outage => "ErrorBadge",
        StatusNoticeKind.PartialOutage => "Warning",
        _ => "Repair",
    };

    private BitColor IconColor => notice?.Kind switch
    {
        StatusNoticeKind.Outage => BitColor.Error,
        StatusNoticeKind.PartialOutage => BitColor.Warning,
        _ => BitColor.Primary,
    };

    /// <summary>
    /// A notice without its own title gets a generic one chosen by its kind.
    /// </summary>
    private string Title => notice?.Title
        ?? (notice?.Kind is StatusNoticeKind.Maintenance
            ? Localizer["StatusNoticeMaintenanceTitle"]
            : Localizer["StatusNoticeIncidentTitle"]);

    /// <summary>
    /// Listed in phase order, because the markup uses the phase as an index into this array, and
    /// phase 3 marks every step done.
    /// </summary>
    private string[] Phases =>
    [
        Localizer["StatusNoticeInvestigating"],
        Localizer["StatusNoticeIdentified"],
        Localizer["StatusNoticeMonitoring"],
        Localizer["StatusNoticeResolved"],
    ];

    /// <summary>
    /// For an incident, the update time is added only when it is at least a minute after the start.
    /// An incident that started 40 minutes ago and was updated 10 minutes ago shows both, and an
    /// update 30 seconds after the start shows only the start.
    /// </summary>
    private string? When
    {
        get
        {
            if (notice is null) return null;

            // A planned window — a start and an end, or only one of them.
            if (notice.Kind is StatusNoticeKind.Maintenance)
            {
                // An ongoing window with an end reads "until" that end, and one not yet started
                // shows its range or only its start. An ongoing window without an end, or a window
                // with no start, shows no line.
                return (notice.InProgress, notice.StartsAt, notice.EndsAt) switch
                {
                    (true, _, { } ends) => Localizer["StatusNoticeMaintenanceUntil", Time(ends)],
                    (false, { } starts, { } ends) => Localizer["StatusNoticeMaintenanceFromTo", Time(starts), Time(ends, sameDayAs: starts)],
                    (false, { } starts, _) => Time(starts),
                    _ => null,
                };
            }

            // Otherwise, the latest thing the status page said.
            return notice.StartsAt switch
            {
                { } began when notice.UpdatedAt is { } updatedAt && updatedAt - began >= TimeSpan.FromMinutes(1)
                    => Localizer["StatusNoticeStartedAndUpdated", Ago(began), Ago(updatedAt)],
                { } began => Localizer["StatusNoticeStarted", Ago(began)],
                _ => null,
            };
        }
    }

    private string Ago(DateTimeOffset at)
    {
        // A time in the future gives a negative gap, so it reads as just now.
        var gap = TimeProvider.GetUtcNow() - at;

        if (gap < TimeSpan.FromMinutes(1)) return Localizer["StatusNoticeJustNow"];
        if (gap < TimeSpan.FromHours(1)) return Localizer["StatusNoticeMinutesAgo", (int)gap.TotalMinutes];
        // Counts are truncated, so 119 minutes ago reads as 1 hour, and from one day on the time
        // or date from Time is shown.
        if (gap < TimeSpan.FromDays(1)) return Localizer["StatusNoticeHoursAgo", (int)gap.TotalHours];

        return Time(at);
    }

    private string Time(DateTimeOffset at, DateTimeOffset? sameDayAs = null)
    {
        var date = TimeZoneService.ToLocalTime(at);

        // A planned window usually sits on one date, and naming it in every part would only crowd the line.
        var sameDay = TimeZoneService.ToLocalTime(sameDayAs ?? TimeProvider.GetUtcNow()).Date;

        // "t" gives only the time when the local date matches the comparison day, and "g" gives
        // short date and time otherwise. A window from 22:00 to 02:00 the next day therefore shows
        // its end with the date.
        return date.ToString(date.Date == sameDay ? "t" : "g", System.Globalization.CultureInfo.CurrentCulture);
    }

    protected override async ValueTask DisposeAsync(bool disposing)
    {
        unsubscribe?.Invoke();

        if (visibilitySubscription is not null)
        {
            try
            {
                // Disposing goes through JavaScript, so a connection that is already lost throws
                // JSDisconnectedException, which is ignored here.
                await visibilitySubscription.DisposeAsync();
            }
            catch (JSDisconnectedException)
            {
                // The connection is already gone.
            }
        }

        await base.DisposeAsync(disposing);
    }
}
