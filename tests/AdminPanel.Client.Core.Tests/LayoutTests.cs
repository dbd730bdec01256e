/*
 * Renders the main layout around a stub body and checks that snack bar messages reach it,
 * including one sent before the layout existed. It also checks that local times use the time zone
 * reported by the app script.
 */
using AdminPanel.Client.Core.Components.Layout;
using AdminPanel.Client.Core.Infrastructure.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace AdminPanel.Client.Core.Tests;

public class LayoutTests : ClientCoreContext
{
    [Fact]
    public void TheLayoutShowsThePageAndTheSnackBarMessagesInTheBrowsersTimeZone()
    {
        // The stubbed module reports "Asia/Tokyo", so the expected local time carries a +9 hour
        // offset.
        JSInterop.SetupModule("./_content/AdminPanel.Client.Core/app.js").Setup<string>("timeZone").SetResult("Asia/Tokyo");
        SignIn([]);
        var snacks = Services.GetRequiredService<SnackBarService>();
        // Sent before rendering, yet still expected in the snack bar once the layout is up.
        snacks.Success("Saved before the layout");

        var layout = Render<MainLayout>(parameters => parameters.Add(l => l.Body, (RenderFragment)(body => body.AddMarkupContent(0, "<p id='page'>The page</p>"))));

        Assert.NotNull(layout.Find("#page"));
        layout.WaitForAssertion(() => Assert.Contains("Saved before the layout", layout.Find(".bit-snack-bar").TextContent));
        snacks.Error("Could not save", "Try again later.");
        layout.WaitForAssertion(() => Assert.Contains("bit-color-error", layout.FindAll(".bit-snack").Last().ClassName));
        Assert.Contains("Try again later.", layout.Find(".bit-snack-bar").TextContent);
        Assert.Equal(new DateTimeOffset(2026, 12, 18, 19, 0, 0, TimeSpan.FromHours(9)), Services.GetRequiredService<TimeZoneService>().ToLocalTime(Time.GetUtcNow()));
    }
}
