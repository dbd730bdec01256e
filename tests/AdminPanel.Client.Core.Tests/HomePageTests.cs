/*
 * Renders the home page with a HeadOutlet to check the hero figures, the feature cards, the head
 * title and the WebSite JSON-LD, and whether the prompt to pick a tenant appears.
 */
using AdminPanel.Client.Core.Components.Pages.Home;
using Bunit;
using Microsoft.AspNetCore.Components.Web;

namespace AdminPanel.Client.Core.Tests;

public class HomePageTests : ClientCoreContext
{
    [Fact]
    public void ShowsTheHeroFiguresFeaturesAndSiteJsonLdWithTheTenantPromptForAUserWithoutTenant()
    {
        // tenant: false signs in a user with no tenant, the one case that shows the prompt.
        SignIn([], tenant: false);
        // The HeadOutlet must be rendered so the page's head content, its title and JSON-LD, has
        // somewhere to appear for the test to read.
        var head = Render<HeadOutlet>();

        var page = Render<HomePage>();

        page.WaitForAssertion(() => Assert.Contains("Select a tenant to see its data.", page.Markup));
        Assert.Contains("Your admin panel,", page.Find(".hero-title").TextContent);
        Assert.Equal(["350+", "6", "100%"], page.FindAll(".number-value").Select(value => value.TextContent));
        Assert.Equal(6, page.FindAll(".feature-card").Count);
        Assert.DoesNotContain("Kiosk mode", page.Markup);
        head.WaitForAssertion(() => Assert.Contains("\"@type\":\"WebSite\"", head.Find("script[type='application/ld+json']").TextContent));
        Assert.Equal("Home", head.Find("title").TextContent);
    }

    [Fact]
    public void AUserWithATenantGetsNoTenantPrompt()
    {
        SignIn([]);

        var page = Render<HomePage>();

        page.WaitForAssertion(() => Assert.Contains("What you get", page.Markup));
        Assert.DoesNotContain("Select a tenant", page.Markup);
    }
}
