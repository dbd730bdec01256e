/*
 * Renders the features editor and the quotas editor on their own, passing own claims, group claims
 * and defaults as parameters, and records every callback they raise as a string. The callbacks do
 * not feed back into the Claims parameter, so the first test re-renders with new claims to model a
 * parent that has saved a grant. Each assertion reads only the recorded callbacks and the markup.
 */
using AdminPanel.Client.Core.Components.Pages.Management;
using AdminPanel.Shared.Features.Identity.Dtos;
using AngleSharp.Dom;
using Bunit;
using Microsoft.AspNetCore.Components;

namespace AdminPanel.Client.Core.Tests;

public class EditorsTests : ClientCoreContext
{
    private static ClaimDto Claim(string type, string value) => new() { ClaimType = type, ClaimValue = value };

    private static UserGroupClaimDto GroupClaim(string type, string value, string role) => new() { ClaimType = type, ClaimValue = value, RoleName = role };

    [Fact]
    public void FeaturesEditorGrantsAndRevokesOwnFeaturesOneByOneOrByGroup()
    {
        // The editor counts 4 features here; own "1.1" plus "3.0" from the viewers group make the
        // 2 granted.
        SignIn(["1.1", "1.5", "3.0", "3.2"]);
        var granted = new List<string>();
        var revoked = new List<string>();
        var editor = Render<FeaturesEditor>(parameters => parameters
            .Add(e => e.Claims, [Claim("features", "1.1")])
            .Add(e => e.GroupClaims, [GroupClaim("features", "3.0", "viewers")])
            .Add(e => e.OnGrant, claims => granted.Add(string.Join(",", claims.Select(c => c.ClaimValue))))
            .Add(e => e.OnRevoke, claims => revoked.Add(string.Join(",", claims.Select(c => c.ClaimValue)))));
        // Single throws unless exactly one feature's text contains the name. "Dashboard" does not
        // match "Customize the dashboard" because Contains is case-sensitive.
        IElement Feature(string name) => editor.FindAll(".feature").Single(f => f.TextContent.Contains(name)).QuerySelector("input")!;
        IElement Group(string name) => editor.FindAll(".group").Single(g => g.QuerySelector(".bit-accordion-title")!.TextContent == name).QuerySelector(".group-checkbox input")!;

        editor.WaitForAssertion(() => Assert.Contains("2 of 4 features granted", editor.Markup));
        // The group-granted feature is expected to be disabled, and its source group named.
        Assert.True(Feature("Dashboard").HasAttribute("disabled"));
        Assert.Contains("From viewers", editor.Markup);
        // The second group is only partly granted, so its checkbox is indeterminate.
        Assert.Contains("bit-checkbox-indeterminate", editor.FindAll(".group-checkbox .bit-checkbox")[1].ClassName);

        Feature("User groups page").Change(true);
        Feature("Manage user groups").Change(false);
        // Checking the Dashboard group grants only "3.2", because "3.0" already comes from the
        // viewers group; each change raises a single callback, recorded as its comma-joined
        // values.
        Group("Dashboard").Change(true);
        Assert.Equal(["1.5", "3.2"], granted);
        Assert.Equal(["1.1"], revoked);

        // Own claims are now "1.1" and "1.5", so unchecking the User management group revokes both
        // in one callback, "1.1,1.5".
        editor.Render(parameters => parameters.Add(e => e.Claims, [Claim("features", "1.1"), Claim("features", "1.5")]));
        Group("User management").Change(false);
        Assert.Equal(["1.1", "1.1,1.5"], revoked);

        // The search matches case-insensitively: "customize" leaves only "Customize the
        // dashboard".
        editor.Find("input[type=search]").Input("customize");
        editor.WaitForAssertion(() => Assert.Equal(["Customize the dashboard"], editor.FindAll(".feature label").Select(f => f.TextContent.Trim())));
    }

    [Fact]
    public void QuotasEditorAddsUpdatesClearsAndUnlimitsAndShowsTheBestGroupGrant()
    {
        SignIn(["3.2"]);
        var calls = new List<string>();
        // Each recorded call must carry exactly one claim, since Single throws otherwise.
        EventCallback<List<ClaimDto>> Record(string kind) => EventCallback.Factory.Create<List<ClaimDto>>(this, claims => calls.Add($"{kind} {claims.Single().ClaimType}={claims.Single().ClaimValue}"));
        // Sessions quota: own 5, default 3, group grants 8 and -1. Widgets quota: no own claim,
        // group grants 4, 6 and 6.
        var editor = Render<QuotasEditor>(parameters => parameters
            .Add(e => e.Claims, [Claim("max-privileged-sessions", "5")])
            .Add(e => e.Defaults, [Claim("max-privileged-sessions", "3")])
            .Add(e => e.GroupClaims, [GroupClaim("max-privileged-sessions", "8", "staff"), GroupClaim("max-privileged-sessions", "-1", "admins"), GroupClaim("max-dashboard-widgets", "4", "a"), GroupClaim("max-dashboard-widgets", "6", "b"), GroupClaim("max-dashboard-widgets", "6", "c")])
            .Add(e => e.OnAdd, Record("add"))
            .Add(e => e.OnUpdate, Record("update"))
            .Add(e => e.OnDelete, Record("delete")));
        IElement Field(int quota) => editor.FindAll("section.quota")[quota].QuerySelector(".bit-number-field input")!;
        IElement Save(int quota) => editor.FindAll("section.quota")[quota].QuerySelector("button.save")!;

        editor.WaitForAssertion(() => Assert.Equal(2, editor.FindAll("section.quota").Count));
        Assert.Equal("5", Field(0).GetAttribute("value"));
        // -1 means no limit and beats 8 as the best group grant; tied best grants list every
        // group, as in "6 from b, c".
        Assert.Contains("No limit from admins", editor.Markup);
        Assert.Contains("6 from b, c", editor.Markup);
        // Save stays disabled while the field still shows the stored value.
        Assert.True(Save(0).HasAttribute("disabled"));

        // Typing 50 is saved as 10, so the entry is capped there.
        Field(0).Input("50");
        Save(0).Click();
        // The no-limit checkbox disables the field and is saved as -1.
        editor.FindAll("section.quota")[0].QuerySelector(".bit-checkbox input")!.Change(true);
        Assert.True(Field(0).HasAttribute("disabled"));
        Save(0).Click();
        editor.FindAll("section.quota")[0].QuerySelector(".bit-checkbox input")!.Change(false);
        // An emptied field deletes the claim, and the delete carries the stored value 5 because
        // Claims was never re-rendered.
        Field(0).Input("");
        Save(0).Click();
        // The second quota has no own claim, so saving 5 is an add rather than an update.
        Field(1).Input("5");
        Save(1).Click();

        Assert.Equal(["update max-privileged-sessions=10", "update max-privileged-sessions=-1", "delete max-privileged-sessions=5", "add max-dashboard-widgets=5"], calls);
    }
}
