/*
 * Swaps the status-page HTTP client for a fake handler and drives the status notice and the
 * diagnostic panel on the fake clock. The notice's first fetch waits for FirstCheckDelay; later
 * fetches come from a failed-request event or from the page becoming visible. The tests count
 * handler reads to see when a fetch did or did not happen. Closing the notice stores a key under
 * DismissedStorageKey, which the reload test puts back into storage to check that the notice stays
 * closed.
 */
using System.Net;
using System.Net.Http.Json;
using AdminPanel.Client.Core.Components.Layout;
using AdminPanel.Client.Core.Components.Layout.Diagnostic;
using AdminPanel.Client.Core.Infrastructure.Services;
using Bunit;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace AdminPanel.Client.Core.Tests;

// The public status page, answering with Summary (in its snake_case JSON), or failing when it is null.
public sealed class FakeStatusPage : HttpMessageHandler
{
    public object? Summary { get; set; }

    /// <summary>
    /// Counts every request, failed or not, so the tests can tell when a fetch happened.
    /// </summary>
    public int Reads { get; private set; }

    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        Reads++;
        // The default web JSON settings only lower a name's first letter, so the anonymous
        // summaries spell their snake_case names directly.
        return Task.FromResult(Summary is null
            ? new HttpResponseMessage(HttpStatusCode.BadGateway)
            : new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(Summary) });
    }
}

public class StatusPageServiceOf(ClientCoreSettings settings, TimeProvider time, ILogger<StatusPageService> logger, FakeStatusPage page)
    : StatusPageService(settings, time, logger)
{
    /// <summary>
    /// Every client the service creates sends through the shared fake handler.
    /// </summary>
    protected override HttpClient CreateHttpClient() => new(page);
}

public class StatusTests() : ClientCoreContext(
    new() { ["StatusPageSummaryUrl"] = "http://status.test/api/v2/summary.json" },
    services => services.AddScoped<StatusPageService, StatusPageServiceOf>().AddSingleton<FakeStatusPage>())
{
    // The same singleton the service was given, so Summary changes made here reach the next fetch.
    private FakeStatusPage Page => Services.GetRequiredService<FakeStatusPage>();

    // Times follow the fake clock: the incident started 40 minutes ago, its update came 10 minutes
    // ago, and the maintenance runs from 3 to 4 hours ahead. update becomes the latest update's
    // body.
    private object Incident(string update) => new
    {
        page = new { name = "Cars", url = "https://status.example" },
        status = new { indicator = "major", description = "Partial system outage" },
        components = new[] { new { name = "API", status = "major_outage" }, new { name = "Site", status = "operational" } },
        incidents = new[] { new { id = "i1", name = "Orders fail", status = "identified", impact = "major", started_at = Time.GetUtcNow().AddMinutes(-40), incident_updates = new[] { new { status = "identified", body = update, created_at = Time.GetUtcNow().AddMinutes(-10) } } } },
        scheduled_maintenances = new[] { new { id = "m1", name = "Database upgrade", status = "scheduled", scheduled_for = Time.GetUtcNow().AddHours(3), scheduled_until = Time.GetUtcNow().AddHours(4) } },
    };

    [Fact]
    public async Task TheNoticeShowsAfterTheFirstDelayAndStaysClosedUntilItsKeyChanges()
    {
        SignIn([]);
        Page.Summary = Incident("We found the cause.");
        var notice = Render<StatusPageNotice>();
        // Nothing shows before the first check delay passes.
        Assert.Empty(notice.Markup.Trim());

        Time.Advance(StatusPageNotice.FirstCheckDelay);
        notice.WaitForAssertion(() => Assert.Contains("Orders fail", notice.Markup));
        Assert.Contains("We found the cause.", notice.Markup);
        Assert.Contains("outage", notice.Find("section").ClassName);
        // The current step of the progress display is the incident status, "Identified".
        Assert.Equal("Identified", notice.Find("[aria-current=step]").TextContent.Trim());

        notice.Find("button.close").Click();
        Assert.Empty(notice.Markup.Trim());
        // Closing the notice stores a key for it.
        var key = Stored(StatusPageNotice.DismissedStorageKey);
        Assert.NotNull(key);

        // A reload with the same notice keeps it closed; a new update brings it back.
        await DisposeComponentsAsync();
        Storage[StatusPageNotice.DismissedStorageKey] = key;
        UseStorage();
        var reloaded = Render<StatusPageNotice>();
        // The second fetch happens but returns the same notice, so it stays closed.
        Time.Advance(StatusPageNotice.AskAgainAfter);
        reloaded.WaitForAssertion(() => Assert.Equal(2, Page.Reads));
        Assert.Empty(reloaded.Markup.Trim());

        // Once AskAgainAfter has passed, the failed-request event triggers a fetch, and the
        // changed update text is enough to show the notice again.
        Page.Summary = Incident("Fixed, watching.");
        Time.Advance(StatusPageNotice.AskAgainAfter);
        Services.GetRequiredService<PubSubService>().Publish("SERVER_REQUEST_FAILED");
        reloaded.WaitForAssertion(() => Assert.Contains("Fixed, watching.", reloaded.Markup));
    }

    [Fact]
    public async Task ItChecksAgainAfterAFailedRequestOrALongHiddenStretchButNotWithinTheGap()
    {
        SignIn([]);
        Page.Summary = new { incidents = Array.Empty<object>() };
        var notice = Render<StatusPageNotice>();
        Time.Advance(StatusPageNotice.FirstCheckDelay);
        notice.WaitForAssertion(() => Assert.Equal(1, Page.Reads));
        var pubSub = Services.GetRequiredService<PubSubService>();

        // Neither a failed request nor a 4-minute hidden stretch, all within 8 minutes of the
        // first read, triggers a fetch.
        pubSub.Publish("SERVER_REQUEST_FAILED");
        Time.Advance(TimeSpan.FromMinutes(4));
        await Visibility(notice, "hidden");
        Time.Advance(TimeSpan.FromMinutes(4));
        await Visibility(notice, "visible");
        Assert.Equal(1, Page.Reads);

        Page.Summary = Incident("Looking into it.");
        // After a hidden stretch of AskAgainAfter, becoming visible fetches again and shows the
        // new incident.
        await Visibility(notice, "hidden");
        Time.Advance(StatusPageNotice.AskAgainAfter);
        await Visibility(notice, "visible");
        notice.WaitForAssertion(() => Assert.Contains("Looking into it.", notice.Markup));
    }

    // The browser reports the page's visibility to the subscription, as butil.js does.
    private async Task Visibility(IRenderedComponent<StatusPageNotice> notice, string state)
    {
        // Waits for the component to subscribe, then calls the handler of the latest subscription
        // by reflection with the state string.
        notice.WaitForAssertion(() => Assert.NotEmpty(JSInterop.Invocations.Where(call => call.Identifier == "subscribeVisibility")));
        var reference = JSInterop.Invocations.Last(call => call.Identifier == "subscribeVisibility").Arguments[0]!;
        var handler = reference.GetType().GetProperty("Value")!.GetValue(reference)!;
        await notice.InvokeAsync(() => handler.GetType().GetMethod("Invoke")!.Invoke(handler, [state]));
    }

    [Fact]
    public void ThePanelShowsWhatTheStatusPageSaysAndChecksAgain()
    {
        SignIn([]);
        Page.Summary = Incident("We found the cause.");
        var panel = Render<AppStatusPagePanel>();

        panel.WaitForAssertion(() => Assert.Contains("Partial system outage", panel.Markup));
        Assert.Contains("Outage: Orders fail", panel.Markup);
        Assert.Equal(["API", "Site"], panel.FindAll(".row .name").Select(name => name.TextContent));
        Assert.Contains("Database upgrade", panel.Markup);

        // A null summary makes the fake answer 502. After Check again, the second read fails, yet
        // the last good summary stays on show.
        Page.Summary = null;
        panel.Find("button.check-again").Click();
        panel.WaitForAssertion(() => Assert.Equal(2, Page.Reads));
        Assert.Contains("Partial system outage", panel.Markup);
    }
}
