/*
 * Backs the home page markup: it builds the schema.org JSON-LD that the page puts in its head,
 * decides whether the kiosk warning and exit button appear, and supplies the localized figures and
 * feature cards that the markup loops over. Each property is recomputed on every access from
 * NavigationManager, Configuration, the current UI culture and Localizer.
 */
using System.Text.Json;
using System.Text.Json.Nodes;
using AdminPanel.Shared.Infrastructure.Attributes;
using AdminPanel.Shared.Infrastructure.Services;
using Microsoft.AspNetCore.Components;

namespace AdminPanel.Client.Core.Components.Pages.Home;

[Route("/")]
[Route("{culture:nonfile?}/")]
[AppResponseCache(SharedMaxAge = 86400, MaxAge = 300)]
public partial class HomePage : AppPageBase
{
    /// <summary>
    /// Serializes the site's Organization and WebSite as schema.org JSON-LD.
    /// The nodes are built and serialized instead of emitting interpolated
    /// script text, so values pass through the standard JSON string encoder.
    /// </summary>
    private string BuildSiteJsonLd()
    {
        var origin = new Uri(NavigationManager.BaseUri).GetLeftPart(UriPartial.Authority);

        var organization = new JsonObject
        {
            ["@type"] = "Organization",
            ["@id"] = $"{origin}/#organization",
            ["name"] = "AdminPanel",
            ["url"] = origin,
            ["logo"] = $"{origin}/images/icons/bit-icon-512.png"
        };

        var site = new JsonObject
        {
            ["@type"] = "WebSite",
            ["@id"] = $"{origin}/#website",
            ["name"] = "AdminPanel",
            ["url"] = CanonicalUrl,
            ["publisher"] = new JsonObject { ["@id"] = $"{origin}/#organization" }
        };

        // inLanguage is added only when the culture has a non-blank name, so an unnamed culture
        // leaves the property out instead of writing a blank value.
        if (!string.IsNullOrWhiteSpace(System.Globalization.CultureInfo.CurrentUICulture.Name))
        {
            site["inLanguage"] = System.Globalization.CultureInfo.CurrentUICulture.Name;
        }

        var graph = new JsonObject
        {
            ["@context"] = "https://schema.org",
            ["@graph"] = new JsonArray(organization, site)
        };

        return graph.ToJsonString();
    }

    [CascadingParameter] public BitDir? CurrentDir { get; set; }

    /// <summary>
    /// True only on Windows when the Kiosk:Enabled setting is true.
    /// </summary>
    private bool IsKiosk =>
        AppPlatform.IsWindows
        && bool.TryParse(Configuration["Kiosk:Enabled"], out var enabled)
        && enabled;

    /// <summary>
    /// Ends the whole process with exit code 0, not just the page; the markup shows this button
    /// only when IsKiosk is true.
    /// </summary>
    private void ExitApp() => Environment.Exit(0);

    private (string value, string label)[] Numbers =>
    [
        ("350+", Localizer["HomeNumberFeatures"]),
        ("6", Localizer["HomeNumberPlatforms"]),
        ("100%", Localizer["HomeNumberYours"])
    ];

    /// <summary>
    /// The markup adds tone as a CSS class on each feature card.
    /// </summary>
    private (string icon, string title, string text, string tone)[] Features =>
    [
        ("Lock", Localizer["HomeFeaturePrivacy"], Localizer["HomeFeaturePrivacyText"], "primary"),
        ("Deploy", Localizer["HomeFeatureReadyToShip"], Localizer["HomeFeatureReadyToShipText"], "success"),
        ("Fingerprint", Localizer["HomeFeatureIdentity"], Localizer["HomeFeatureIdentityText"], "info"),
        ("Robot", Localizer["WorksWithYourAIAgent"], Localizer["WorksWithYourAIAgentMessage"], "warning"),
        ("Rocket", Localizer["HomeFeatureFast"], Localizer["HomeFeatureFastText"], "info"),
        ("Shield", Localizer["HomeFeatureSecure"], Localizer["HomeFeatureSecureText"], "success")
    ];
}
