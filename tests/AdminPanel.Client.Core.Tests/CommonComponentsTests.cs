/*
 * Renders the client core's shared components against ClientCoreContext's fake server, browser
 * storage and clock, then checks their markup, the navigation they cause and the server calls they
 * make. Each test sets up server answers or a sign-in before rendering. Components that load data
 * after their first render are checked with WaitForAssertion, which retries until the assertion
 * holds or the context's ten-second wait runs out. The AppHead test changes the process-wide
 * AppEnvironment.Current, so it sets it back to Production in a finally block.
 */
using AdminPanel.Client.Core.Components;
using AdminPanel.Client.Core.Components.Common;
using AdminPanel.Client.Core.Components.Layout;
using AdminPanel.Client.Core.Components.Layout.AiChat;
using AdminPanel.Shared.Features.Statistics;
using AdminPanel.Shared.Infrastructure.Services;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;

namespace AdminPanel.Client.Core.Tests;

public class CommonComponentsTests : ClientCoreContext
{
    [Fact]
    public void APageTheUserMayNotSeeSignsThemOutAndSendsThemToSignInWithTheReturnAddress()
    {
        // The token carries an empty features claim, so this user holds no feature; the assertions
        // below expect the page to refuse them.
        SignIn(features: []);
        // Without this answer FakeServer would give 404 for the sign-out call; with it the server
        // answers 200 with a JSON null body.
        Server.Answer("Identity/SignOut", _ => null);
        var navigation = Services.GetRequiredService<NavigationManager>();
        navigation.NavigateTo("/user-groups?tab=1");

        var routes = Render<Routes>();

        routes.WaitForAssertion(() => Assert.Equal("http://localhost/sign-in?return-url=%2Fuser-groups%3Ftab%3D1", navigation.Uri));
        Assert.Single(Server.CallsOf("Identity/SignOut"));
        // Signing out must also drop the stored token, or the next render would read the same user
        // back from storage.
        Assert.Contains(JSInterop.Invocations["localStorage.removeItem"], call => (string)call.Arguments[0]! == "access_token");
    }

    [Fact]
    public void AppHeadRendersTheContentSecurityPolicyAndNoIndexOutsideProduction()
    {
        try
        {
            // AppEnvironment.Current is static and shared by every test in the process, hence the
            // finally block below.
            AppEnvironment.Current = "Staging";
            var staging = Render<AppHead>();
            AppEnvironment.Current = "Production";
            var production = Render<AppHead>();

            var policy = production.Find("meta[http-equiv='Content-Security-Policy']").GetAttribute("content")!;
            Assert.Contains("default-src 'self'", policy);
            Assert.Contains("connect-src 'self' http://server.test ws://server.test", policy);
            Assert.NotNull(staging.Find("meta[name='robots']"));
            Assert.Empty(production.FindAll("meta[name='robots']"));
        }
        finally
        {
            AppEnvironment.Current = "Production";
        }
    }

    [Fact]
    public void ProductImageFallsBackToThePlaceholder()
    {
        // With no Src the image starts on the placeholder straight away; with a Src it keeps that
        // address until the browser reports a load error.
        var missing = Render<ProductImage>(parameters => parameters.Add(image => image.Alt, "Car"));
        var broken = Render<ProductImage>(parameters => parameters.Add(image => image.Src, "cars/1.png"));

        Assert.Equal(ProductImage.PlaceholderSrc, missing.Find("img").GetAttribute("src"));
        Assert.Equal("cars/1.png", broken.Find("img").GetAttribute("src"));
        // A failing load raises onerror, and the component swaps in the placeholder path.
        broken.Find("img").TriggerEvent("onerror", new Microsoft.AspNetCore.Components.Web.ErrorEventArgs());
        Assert.Equal("_content/AdminPanel.Client.Core/images/car_placeholder.png", broken.Find("img").GetAttribute("src"));
    }

    [Fact]
    public void AiChatApprovalDetailsListTheClearAppFilesConsequencesOnly()
    {
        var details = Render<AiChatApprovalDetails>(parameters => parameters.Add(d => d.ToolName, "ClearAppFiles"));
        Assert.Equal(3, details.FindAll("li").Count);

        // Re-rendering with only IsInVoiceCall keeps ToolName as "ClearAppFiles", because unset
        // parameters keep their earlier values; the list grows from three items to four.
        details.Render(parameters => parameters.Add(d => d.IsInVoiceCall, true));
        Assert.Equal("The voice call ends.", details.FindAll("li")[3].TextContent.Trim());

        // For a tool other than ClearAppFiles the component renders nothing at all, not an empty
        // list.
        details.Render(parameters => parameters.Add(d => d.ToolName, "SearchProducts"));
        Assert.Empty(details.Markup.Trim());
    }

    [Fact]
    public void AppInfoCardShowsTheMonogramVersionEnvironmentAndTheRowsGiven()
    {
        // The leading spaces in AppName are dropped and the first letter is shown upper-cased
        // ("A"). A ProcessId of only whitespace counts as absent, so its row is left out. Platform
        // is the only row given, which is why just "Operating system" appears.
        var card = Render<AppInfoCard>(parameters => parameters
            .Add(c => c.AppName, "  admin")
            .Add(c => c.AppVersion, "2.4.1")
            .Add(c => c.Environment, "PROD")
            .Add(c => c.Platform, "Linux")
            .Add(c => c.ProcessId, " "));

        Assert.Equal("A", card.Find(".app-monogram").TextContent);
        Assert.Contains("Version 2.4.1", card.Markup);
        Assert.Contains("bit-color-success", card.Find(".bit-tag").ClassName);
        Assert.Equal(["Operating system"], card.FindAll(".info-label").Select(label => label.TextContent));
    }

    [Fact]
    public void BuiltWithCardShowsTheStatisticsAndADashWhereOneFails()
    {
        Server.Answer("Statistics/GetNugetStats", _ => new NugetStatsDto { Data = [new Datum { Version = "9.1.0", TotalDownloads = 123456 }] });
        // Only a query naming the bitfabric repository gets stars. Any other GitHub query throws,
        // and FakeServer turns that into a 400 answer, which the card shows as a dash.
        Server.Answer("Statistics/GetGitHubStats", request => request.Query().Contains("bitfabric")
            ? new GitHubStats { StargazersCount = 1500 }
            : throw new HttpRequestException("down", null, System.Net.HttpStatusCode.BadRequest));

        var card = Render<BuiltWithCard>();

        // Counts are shown with thousands separators (123456 becomes "123,456"). The failed GitHub
        // call shows "—" in place of a number, while the other statistics still load.
        card.WaitForAssertion(() => Assert.Equal(["123,456", "1,500", "—"], card.FindAll(".stat-number").Select(number => number.TextContent)));
        Assert.Contains("Version 9.1.0 on nuget.org", card.Markup);
    }
}
