/*
 * Starts the admin panel web project with its server address and its status summary URL both set
 * to the app's own address, then drives one Chromium page through sign-in, the dashboard, the user
 * groups page and the reconnect indicator. Every step waits on a URL or a Playwright expectation
 * before the next one.
 */
using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace Enterprise.BrowserTests;

/// <summary>
/// RunningApp replaces {address} in these settings with the address it picked, so the app calls
/// back to its own host.
/// </summary>
public sealed class AdminPanel() : RunningApp("001_AdminPanelClientCore/Web",
    "--ServerAddress", "{address}/", "--StatusPageSummaryUrl", "{address}/status/api/v2/summary.json");

// Part 001 started with its stand-ins on one host, used as a signed-in user does.
public class AdminPanelTests(AdminPanel app) : IClassFixture<AdminPanel>
{
    [Fact]
    public async Task SignsInAndOpensTheDashboardAndTheUserGroups()
    {
        var page = await app.Browser.NewPageAsync();
        await page.GotoAsync(app.Address + "/dashboard");
        // Opening the dashboard without signing in redirects to sign-in, with the dashboard path
        // URL-encoded as the return URL.
        await page.WaitForURLAsync("**/sign-in?return-url=%2Fdashboard");
        await page.FillAsync("input[name=user]", "admin");
        await page.FillAsync("input[name=password]", "admin");
        await page.ClickAsync("button[type=submit]");

        await page.WaitForURLAsync("**/dashboard");
        await Expect(page.Locator(".category").First).ToContainTextAsync("Crossover");
        await Expect(page.Locator(".kpis")).ToContainTextAsync("$4,826,400");
        // The status notice gets its own 15-second wait instead of the default timeout.
        await Expect(page.Locator(".status-notice .title")).ToHaveTextAsync("Slow dashboard figures", new() { Timeout = 15000 });

        await page.ClickAsync("nav >> text=User groups");
        await page.WaitForURLAsync("**/user-groups");
        await page.Locator("[role=option]", new() { HasText = "sales" }).ClickAsync();
        await Expect(page.Locator(".member-row").First).ToContainTextAsync("Marie Moreau");

        // The reconnect indicator stays hidden until the connection drops, then tells what happened.
        var indicator = page.Locator("#components-reconnect-modal");
        await Expect(indicator).ToBeHiddenAsync();
        // Dispatches the reconnect event with the state 'failed' on the indicator itself, without
        // dropping the connection.
        await page.EvaluateAsync("() => document.getElementById('components-reconnect-modal').dispatchEvent(new CustomEvent('components-reconnect-state-changed', { detail: { state: 'failed' } }))");
        await Expect(indicator.Locator(".when-failed").First).ToBeVisibleAsync();
        await Expect(indicator.Locator(".when-rejected").First).ToBeHiddenAsync();
    }
}
