/*
 * Drives the user-groups page against a fake server whose answers the constructor installs: two
 * groups, one granted feature, one member and one non-member. Write actions answer null, and
 * Create echoes the request body. Open renders the page, selects a group by focusing its row and
 * waits for the detail tabs. The tests check the OData query strings the page sends, the bodies of
 * the write calls, the elevated-access step before a claim change, and the rules that keep
 * "g-admin" from being emptied or deleted.
 */
using AdminPanel.Client.Core.Components.Pages.Management;
using AdminPanel.Shared.Features.Identity.Dtos;
using AdminPanel.Shared.Infrastructure.Dtos;
using AdminPanel.Client.Core.Infrastructure.Services;
using Bit.BlazorUI;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace AdminPanel.Client.Core.Tests;

public class RolesPageTests : ClientCoreContext
{
    /// <summary>
    /// The first group, "g-admin", is the one shown as built-in and protected in the last test.
    /// </summary>
    private readonly List<RoleDto> roles = [new() { Id = Guid.NewGuid(), Name = "g-admin" }, new() { Id = Guid.NewGuid(), Name = "sales" }];
    private readonly UserDto ada = new() { Id = Guid.NewGuid(), FullName = "Ada Lovelace", Email = "ada@example.com" };
    private readonly UserDto alan = new() { Id = Guid.NewGuid(), FullName = "Alan Turing", Email = "alan@example.com" };
    /// <summary>
    /// The elevated-access answer reads this on every call, so flipping it decides whether the next
    /// claim change may go ahead.
    /// </summary>
    private bool elevated = true;

    public RolesPageTests()
    {
        Server.Answer("RoleManagement/GetQuotaDefaults", _ => new List<ClaimDto>());
        Server.Answer("RoleManagement/GetRoles", _ => new PagedResponse<RoleDto> { Items = [.. roles], TotalCount = roles.Count });
        Server.Answer("RoleManagement/GetClaims", _ => new List<ClaimDto> { new() { ClaimType = "features", ClaimValue = "1.5" } });
        Server.Answer("RoleManagement/GetMembers", _ => new PagedResponse<UserDto> { Items = [ada], TotalCount = 1 });
        Server.Answer("RoleManagement/GetNonMembers", _ => new PagedResponse<UserDto> { Items = [alan], TotalCount = 1 });
        Server.Answer("Identity/EnterElevatedAccessMode", _ => elevated);
        foreach (var action in new[] { "AddClaims", "UpdateClaims", "DeleteClaims", "ToggleUserRole", "SendNotification", "RemoveAllUsersFromRole", "Delete" })
        {
            // Write calls answer null, and the page goes on as after a successful write.
            Server.Answer("RoleManagement/" + action, _ => null);
        }
        // Create returns the posted group, as a server returning the saved record would.
        Server.Answer("RoleManagement/Create", request => request.Body<RoleDto>());
        SignIn(["1.1", "1.5", "3.0", "3.2"]);
    }

    private IRenderedComponent<RolesPage> Open(string role)
    {
        var page = Render<RolesPage>();
        page.WaitForAssertion(() => Assert.Contains("2 user groups", page.Markup));
        // Focusing a row selects it; Single requires exactly one row whose text contains the name.
        page.FindAll("[role=option]").Single(row => row.TextContent.Contains(role)).Focus();
        page.WaitForAssertion(() => Assert.Contains("details-tabs", page.Markup));
        return page;
    }

    private void Tab(IRenderedComponent<RolesPage> page, string name) => page.FindAll("[role=tab]").Single(tab => tab.TextContent == name).Click();

    [Fact]
    public void ListsSearchesAndPagesGroupsAndCreatesOne()
    {
        var page = Render<RolesPage>();

        page.WaitForAssertion(() => Assert.Contains("2 user groups", page.Markup));
        // The page size is read from the query itself, so only the skip, the parameter order and
        // the sort by Name then Id are asserted.
        Assert.Equal("?$skip=0&$top=" + Server.CallsOf("RoleManagement/GetRoles").First().Query().Split("$top=")[1].Split('&')[0] + "&$orderby=Name asc, Id asc", Server.CallsOf("RoleManagement/GetRoles").First().Query());
        Assert.Contains("Built-in", page.FindAll("[role=option]")[0].TextContent);

        page.Find("input[type=search]").Input("O'Neil");
        // The search is lowercased and its single quote doubled for the OData literal, so "O'Neil"
        // becomes 'o''neil'.
        page.WaitForAssertion(() => Assert.EndsWith("&$filter=contains(tolower(Name),'o''neil')", Server.CallsOf("RoleManagement/GetRoles").Last().Query()));

        page.Find("button[title='Add user group']").Click();
        // Surrounding spaces are trimmed before Create, so "  support " is sent as "support".
        page.WaitForElement(".bit-dialog input").Input("  support ");
        page.WaitForAssertion(() => Assert.False(page.Find(".bit-dialog-ok").HasAttribute("disabled")));
        page.Find(".bit-dialog-ok").Click();
        page.WaitForAssertion(() => Assert.Equal("support", Server.CallsOf("RoleManagement/Create").Single().Body<RoleDto>().Name));
        // A successful create closes the dialog.
        Assert.Empty(page.FindAll(".bit-dialog"));
    }

    [Fact]
    public void FeatureChangesAskForElevatedAccessAndPatchTheGroupsClaims()
    {
        var page = Open("sales");
        Tab(page, "Features");
        // The fake claims answer grants only "1.5", giving 1 of 4.
        page.WaitForAssertion(() => Assert.Contains("1 of 4 features granted", page.Markup));

        // With elevation refused, the change asks for it once and sends no claim.
        elevated = false;
        page.FindAll(".feature input")[0].Change(true);
        page.WaitForAssertion(() => Assert.Single(Server.CallsOf("Identity/EnterElevatedAccessMode")));
        Assert.Empty(Server.CallsOf("RoleManagement/AddClaims"));

        elevated = true;
        // Checking the same feature again, with elevation granted, adds "1.1" for the sales group,
        // which the query names by its id.
        page.FindAll(".feature input")[0].Change(true);
        // 2 of 4 can only come from the local change, since the claims answer still returns just
        // "1.5".
        page.WaitForAssertion(() => Assert.Contains("2 of 4 features granted", page.Markup));
        Assert.Equal("1.1", Server.CallsOf("RoleManagement/AddClaims").Single().Body<List<ClaimDto>>().Single().ClaimValue);
        Assert.Contains("roleId=" + roles[1].Id, Server.CallsOf("RoleManagement/AddClaims").Single().Query());

        page.FindAll(".feature input")[1].Change(false);
        page.WaitForAssertion(() => Assert.Contains("1 of 4 features granted", page.Markup));
    }

    [Fact]
    public void MembersAreAddedRemovedAndNotifiedAndTheGlobalAdminsCannotBeEmptied()
    {
        var page = Open("sales");
        page.WaitForAssertion(() => Assert.Contains("Ada Lovelace", page.Markup));

        page.Find("button[title='Remove Ada Lovelace from the group']").Click();
        // Removing a member calls ToggleUserRole with that user's id.
        page.WaitForAssertion(() => Assert.Equal(ada.Id, Server.CallsOf("RoleManagement/ToggleUserRole").Single().Body<UserRoleDto>().UserId));

        page.FindAll("button").Single(button => button.TextContent.Trim() == "Add members").Click();
        page.WaitForAssertion(() => Assert.Contains("Alan Turing", page.Find(".bit-dialog").TextContent));
        page.Find("button[title='Add Alan Turing to the group']").Click();
        // Adding from the dialog also goes through ToggleUserRole, and the row's button then reads
        // Added.
        page.WaitForAssertion(() => Assert.Contains("Added", page.Find("button[title='Add Alan Turing to the group']").TextContent));
        Assert.Equal(alan.Id, Server.CallsOf("RoleManagement/ToggleUserRole").Last().Body<UserRoleDto>().UserId);
        page.Find(".bit-dialog-cancel").Click();

        Tab(page, "Notify");
        page.WaitForElement("textarea").Input("Meeting at noon");
        // Send stays disabled until the message has text.
        page.WaitForAssertion(() => Assert.False(page.FindAll("button").Single(button => button.TextContent.Trim() == "Send").HasAttribute("disabled")));
        page.FindAll("button").Single(button => button.TextContent.Trim() == "Send").Click();
        page.WaitForAssertion(() => Assert.Equal("Meeting at noon", Server.CallsOf("RoleManagement/SendNotification").Single().Body<SendNotificationToRoleDto>().Message));

        var admins = Open("g-admin");
        admins.Find("button[title='Remove everyone from the group']").Click();
        admins.WaitForElement(".bit-dialog-ok").Click();
        // The confirmation is accepted, but no call is made for the global admins group.
        Assert.Empty(Server.CallsOf("RoleManagement/RemoveAllUsersFromRole"));
        object? snack = null;
        // The subscription is made after the message was sent, so the check depends on the snack
        // being kept for later subscribers. The payload is a tuple of text, an empty second text
        // and a color.
        Services.GetRequiredService<PubSubService>().Subscribe("SHOW_SNACK", payload => Task.FromResult(snack = payload));
        Assert.Equal(("The global admins group cannot be emptied.", "", BitColor.Error), snack);
        // The built-in group cannot be deleted either.
        Assert.True(admins.FindAll(".details-header button").Single(button => button.TextContent.Contains("Delete")).HasAttribute("disabled"));
    }
}
