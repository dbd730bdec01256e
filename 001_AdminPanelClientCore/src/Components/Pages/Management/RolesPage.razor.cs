/*
 * Drives the user-groups page: the group list on the left, the selected group's details on the
 * right, and the dialogs that create, rename, delete and fill a group. Three virtualized lists
 * fetch their pages on demand through LoadRoles, LoadMembers and LoadNonMembers. Each builds a
 * query from its own search text and records the total for the count captions. SelectRole drives
 * the details pane: it resets per-group state, then fetches the group's claims, which the feature
 * and quota editors read and the claim methods patch locally after each server call. Every change
 * first calls AuthManager.TryEnterElevatedAccessMode and stops if it returns false.
 */
using AdminPanel.Client.Core.Infrastructure.Services;
using Bit.Butil;
using Bit.BlazorUI;
using Microsoft.JSInterop;
using System.Net.Http.Json;
using AdminPanel.Shared.Features.Identity;
using AdminPanel.Shared.Features.Identity.Dtos;
using AdminPanel.Shared.Infrastructure.Dtos;
using AdminPanel.Shared.Infrastructure.Services;
using AdminPanel.Shared.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Components.Pages.Management;

/// <summary>
/// Admin panel for user groups under the Management menu. Left pane shows the group list,
/// right pane shows the selected group's details with tabs for Members, Features,
/// Quota and Notify.
/// </summary>
[Route("/user-groups")]
[Route("{culture?}/user-groups")]
[Authorize(Policy = PolicyNames.PrivilegedAccess)]
[Authorize(Policy = PolicyNames.TenantSelected)]
[Authorize(Policy = AppFeatures.UserManagement.UserGroupsPage)]
public partial class RolesPage : AppPageBase
{
    private RoleDto? selectedRole;
    /// <summary>
    /// Id of the group whose claims finished loading; null while a load is pending, so it can lag
    /// behind selectedRole.
    /// </summary>
    private Guid? loadedRoleId;
    private string? newRoleName;
    private string? editRoleName;
    private bool isDeleteDialogOpen;
    private bool isNewRoleDialogOpen;
    private bool isRenameDialogOpen;
    private bool isAddMembersDialogOpen;
    private bool canManageRoles;
    private bool isRemoveRoleFromAllUsersDialogOpen;
    /// <summary>
    /// Filled only when canManageRoles is true; otherwise it stays empty, because the quota tab is
    /// not rendered.
    /// </summary>
    private List<ClaimDto> quotaDefaults = [];
    private List<ClaimDto> selectedRoleClaims = [];
    /// <summary>
    /// Owned by the latest SelectRole call; replacing it is how older in-flight loads learn they
    /// are stale.
    /// </summary>
    private CancellationTokenSource? loadRoleDataCts;

    private string? searchText;
    /// <summary>
    /// Null until the first page arrives, which keeps the count caption hidden instead of showing
    /// zero.
    /// </summary>
    private long? rolesCount;

    private string? membersSearchText;
    private long? membersCount;

    private string? nonMembersSearchText;
    private long? nonMembersCount;
    /// <summary>
    /// Users added from the dialog, keyed by their row index in the non-members list, so
    /// LoadNonMembers can keep them in place after the server stops returning them.
    /// </summary>
    private readonly SortedList<int, UserDto> addedUsers = new();

    private BitSearchBox? searchBox;
    private BitVirtualize<RoleDto>? rolesList;
    private BitVirtualize<UserDto>? membersList;
    private BitVirtualize<UserDto>? nonMembersList;
    private ButilSubscription[] searchShortcuts = [];

    [AutoInject] private IRoleManagementController roleManagementController = default!;
    [AutoInject] private Keyboard keyboard = default!;

    /// <summary>
    /// Without the ManageUserGroups feature, the Members, Features and Quota tabs are not rendered and quota
    /// defaults are never fetched.
    /// </summary>
    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        var user = (await AuthenticationStateTask).User;
        canManageRoles = user.HasFeature(AppFeatures.UserManagement.ManageUserGroups);
        if (canManageRoles)
        {
            quotaDefaults = await roleManagementController.GetQuotaDefaults(CurrentCancellationToken);
        }
    }

    protected override async Task OnAfterFirstRenderAsync()
    {
        await base.OnAfterFirstRenderAsync();

        // The subscriptions are made after the first render because the searchBox @ref is assigned
        // only once the component has rendered. Both Ctrl and Meta are bound so the shortcut works
        // with either modifier key.
        Action focusSearch = () => searchBox?.FocusAsync();
        searchShortcuts =
        [
            await keyboard.Subscribe("KeyF", focusSearch, ButilModifiers.Ctrl, true, true),
            await keyboard.Subscribe("KeyF", focusSearch, ButilModifiers.Meta, true, true),
        ];
    }

    private async ValueTask<BitVirtualizeItemsProviderResult<RoleDto>> LoadRoles(BitVirtualizeItemsProviderRequest request)
    {
        try
        {
            // Sorting by Name and then Id gives ties a fixed order, so Skip/Top pages neither
            // repeat nor drop rows when two groups share a name.
            var query = new ODataQuery
            {
                Skip = request.StartIndex,
                Top = request.Count,
                OrderBy = $"{nameof(RoleDto.Name)} asc, {nameof(RoleDto.Id)} asc",
            };

            if (string.IsNullOrWhiteSpace(searchText) is false)
            {
                // The search is trimmed and lower-cased, and single quotes are doubled so the text
                // stays inside the quoted string literal of the filter.
                query.Filter = $"contains(tolower({nameof(RoleDto.Name)}),'{searchText.Trim().ToLowerInvariant().Replace("'", "''")}')";
            }

            var res = await roleManagementController.WithQuery(query.ToString()).GetRoles(request.CancellationToken);

            rolesCount = res.TotalCount;

            // The long total is cast to int, which the virtualizer needs for its item count.
            return new(res.Items, (int)res.TotalCount);
        }
        catch (Exception exp)
        {
            ExceptionHandler.Handle(exp);
            // On failure the list shows as empty after the handler has reported the error.
            return new([], 0);
        }
        finally
        {
            // Runs on success and failure alike, so the count caption re-renders with the new
            // rolesCount.
            StateHasChanged();
        }
    }

    /// <summary>
    /// Marks the row of the selected user group as aria-selected="true". Focusing a row
    /// also switches the details pane to that user group.
    /// </summary>
    private IReadOnlyDictionary<string, object> RoleRowAttributes(RoleDto role)
    {
        // The focus handler lets keyboard navigation through the listbox select groups without a
        // click.
        return new Dictionary<string, object>
        {
            ["aria-selected"] = role.Id == selectedRole?.Id ? "true" : "false",

            ["onfocus"] = EventCallback.Factory.Create(this, WrapHandled(() => SelectRole(role))),
        };
    }

    private async ValueTask<BitVirtualizeItemsProviderResult<UserDto>> LoadMembers(BitVirtualizeItemsProviderRequest request)
    {
        // The members list may ask for items before any group is selected; answering with nothing
        // avoids a request with no id.
        if (selectedRole is null)
            return new([], 0);

        try
        {
            var query = UserDtoExtensions.ListQuery(membersSearchText, request.StartIndex, request.Count);

            var res = await roleManagementController.WithQuery(query).GetMembers(selectedRole.Id, request.CancellationToken);

            membersCount = res.TotalCount;

            return new(res.Items, (int)res.TotalCount);
        }
        catch (Exception exp)
        {
            ExceptionHandler.Handle(exp);
            return new([], 0);
        }
        finally
        {
            StateHasChanged();
        }
    }

    private async ValueTask<BitVirtualizeItemsProviderResult<UserDto>> LoadNonMembers(BitVirtualizeItemsProviderRequest request)
    {
        if (selectedRole is null)
            return new([], 0);

        try
        {
            // Example: window 10..14 with pins at 3 and 12 gives one pin before and one inside.
            // The server is asked for Skip 9, Top 4. Rows 10, 11, 13 and 14 come from the server
            // and row 12 is the pin.
            var end = request.StartIndex + request.Count;
            // Pinned users are now members, so the server's non-member list is shorter by that
            // many rows; shifting Skip back keeps the remaining server rows at their old
            // positions.
            var addedBeforeCount = addedUsers.Keys.Count(index => index < request.StartIndex);
            var addedInWindowCount = addedUsers.Keys.Count(index => index >= request.StartIndex && index < end);

            // Ask the server for just the part of the window that isn't mixed with newly added users.
            var query = UserDtoExtensions.ListQuery(nonMembersSearchText,
                request.StartIndex - addedBeforeCount,
                request.Count - addedInWindowCount);

            var res = await roleManagementController.WithQuery(query).GetNonMembers(selectedRole.Id, request.CancellationToken);

            // Re-insert the pinned users at their original positions so rows the user just added
            // don't move away (or appear/disappear) while the virtualizer re-renders.
            var items = new List<UserDto>();
            var serverIndex = 0;
            for (var index = request.StartIndex; index < end; index++)
            {
                if (addedUsers.TryGetValue(index, out var addedUser))
                {
                    items.Add(addedUser);
                }
                else if (serverIndex < res.Items.Length)
                {
                    items.Add(res.Items[serverIndex++]);
                }
                else
                {
                    // Running out of server rows ends the window early, as happens at the end of
                    // the list.
                    break;
                }
            }

            // The pins are counted back into the total, so the list keeps its length while users
            // are being added.
            nonMembersCount = res.TotalCount + addedUsers.Count;

            return new(items, (int)nonMembersCount.Value);
        }
        catch (Exception exp)
        {
            ExceptionHandler.Handle(exp);
            return new([], 0);
        }
    }

    /// <summary>
    /// Used by the Refresh button and after a delete.
    /// </summary>
    private async Task RefreshData()
    {
        // The selection may disappear from the refreshed list, so leave the details pane first.
        await SelectRole(null);

        // Deleted/renamed user groups must disappear from the list.
        await rolesList!.RefreshDataAsync();
    }

    /// <summary>
    /// Shows a user group's details: its members and its own claims. Passing null goes back to the
    /// list. The claims are re-fetched for the selected user group only.
    /// </summary>
    private async Task SelectRole(RoleDto? role)
    {
        // Cancel the previous selection's loading so its slower response can't overwrite this one.
        if (loadRoleDataCts is not null)
        {
            // Detached from the field before cancelling, so the field no longer refers to this
            // source; the using disposes it when the block ends.
            using var currentCts = loadRoleDataCts;
            loadRoleDataCts = null;
            await currentCts.TryCancel();
        }

        // The members search belongs to the user group the user is browsing; clear it when
        // switching to another user group or closing the detail.
        var reselected = role is not null && role.Id == selectedRole?.Id;
        // Reselecting the same group, such as with the details Refresh button, keeps the members
        // search and count.
        if (reselected is false)
        {
            membersSearchText = null;
            membersCount = null;
        }

        selectedRole = role;
        loadedRoleId = null;
        selectedRoleClaims = [];

        // Claims are cleared before this return, so the editors never show another group's claims.
        if (role is null || canManageRoles is false)
        {
            return;
        }

        // A fresh source for each selection; the field and the local copy are compared after the
        // await.
        var loadCts = loadRoleDataCts = new CancellationTokenSource();

        // Refresh the member list when the same user group is selected again, then fetch its claims.
        if (reselected && membersList is not null)
        {
            // A new group needs no explicit refresh: the BitPivot is keyed by group id, so its
            // member list is rebuilt.
            await membersList.RefreshDataAsync();
        }

        var claims = await roleManagementController.GetClaims(role.Id, loadCts.Token);

        // Another user group was opened while this one's claims were being fetched.
        if (loadRoleDataCts != loadCts)
        {
            return;
        }

        selectedRoleClaims = claims;
        loadedRoleId = role.Id;
    }

    /// <summary>
    /// The razor disables the feature and quota editors until this is true, so edits are never
    /// based on claims that have not loaded yet.
    /// </summary>
    private bool IsSelectedRoleLoaded => loadedRoleId is not null && loadedRoleId == selectedRole?.Id;

    private async Task AddRole()
    {
        if (string.IsNullOrWhiteSpace(newRoleName))
            return;

        // Each change asks for elevated access first; if that is refused, nothing is sent and the
        // dialog input is kept.
        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        var role = await roleManagementController.Create(new RoleDto { Name = newRoleName.Trim() }, CurrentCancellationToken);

        // Cleared only after Create returns; if it throws, the typed name stays for another try.
        newRoleName = null;

        await rolesList!.RefreshDataAsync();

        // Opens the new group's details right away, which also loads its claims.
        await SelectRole(role);
    }

    private async Task EditRole()
    {
        if (string.IsNullOrWhiteSpace(editRoleName) || selectedRole is null)
            return;

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        var role = await roleManagementController.Update(new RoleDto { Id = selectedRole.Id, Name = editRoleName.Trim() }, CurrentCancellationToken);

        // The in-memory selected group takes the name the server returned, so the details header
        // matches the refreshed list.
        selectedRole.Name = role.Name;

        await rolesList!.RefreshDataAsync();
    }

    private async Task DeleteRole()
    {
        // Built-in groups are refused here as well as by the disabled Delete button.
        if (selectedRole is null || AppRoles.IsBuiltInRole(selectedRole.Name))
            return;

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        await roleManagementController.Delete(selectedRole.Id, CurrentCancellationToken);

        // RefreshData clears the selection before reloading, since the deleted group can no longer
        // be shown.
        await RefreshData();
    }

    /// <summary>
    /// Only these two exact names count; for them the feature and quota editors are read-only.
    /// </summary>
    private static bool IsAdminRole(string? roleName) => roleName is AppRoles.GlobalAdmin or AppRoles.TenantAdmin;

    /// <summary>
    /// The features an admin user group implies, shown read-only as feature claims
    /// instead of the stored ones.
    /// </summary>
    private static List<ClaimDto> AdminRoleFeatures(string? roleName)
        => AppFeatures.GetRoleImpliedFeatures(name => name == roleName)
            .Select(f => new ClaimDto { ClaimType = AppClaimTypes.Features, ClaimValue = f.Value })
            .ToList();

    private async Task AddClaims(List<ClaimDto> claims)
    {
        if (selectedRole is null)
            return;

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        await roleManagementController.AddClaims(selectedRole.Id, claims, CurrentCancellationToken);

        // The local list is patched only after the server call succeeds, so a failed call leaves
        // it unchanged.
        selectedRoleClaims.AddRange(claims);
    }

    private async Task UpdateClaims(List<ClaimDto> claims)
    {
        if (selectedRole is null)
            return;

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        await roleManagementController.UpdateClaims(selectedRole.Id, claims, CurrentCancellationToken);

        // Only the superseded claims go.
        selectedRoleClaims.RemoveAll(c => claims.Any(n => n.ClaimType == c.ClaimType));
        // Match is by claim type alone. Example: existing (A,10),(B,5) updated with (A,20) becomes
        // (B,5),(A,20).
        selectedRoleClaims.AddRange(claims);
    }

    private async Task DeleteClaims(List<ClaimDto> claims)
    {
        if (selectedRole is null)
            return;

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        await roleManagementController.DeleteClaims(selectedRole.Id, claims, CurrentCancellationToken);

        // Unlike UpdateClaims, removal needs both type and value to match, so other values of the
        // same type stay.
        selectedRoleClaims.RemoveAll(c => claims.Any(d => d.ClaimType == c.ClaimType && d.ClaimValue == c.ClaimValue));
    }

    /// <summary>
    /// The index is the row's position in the non-members list and becomes the pin's key.
    /// </summary>
    private async Task AddMember(UserDto user, int index)
    {
        if (selectedRole is null)
            return;

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        await roleManagementController.ToggleUserRole(new() { UserId = user.Id, RoleId = selectedRole.Id }, CurrentCancellationToken);

        // Pinning the row keeps it visible with a disabled "added" button, so the same user can't
        // be toggled twice from the dialog.
        addedUsers[index] = user;
    }

    /// <summary>
    /// Clears the pinned additions and the search, then re-syncs the member list with the server
    /// when the add members dialog closes.
    /// </summary>
    private async Task CloseAddMembers()
    {
        // Pins are only valid for the current dialog session and search; leaving them would shift
        // the next session's server paging.
        addedUsers.Clear();
        nonMembersSearchText = null;

        await (membersList?.RefreshDataAsync() ?? Task.CompletedTask);
    }

    private async Task RemoveMember(UserDto user)
    {
        if (selectedRole is null)
            return;

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        // Removing uses the same toggle call as adding; the member list is then reloaded from the
        // server, not patched.
        await roleManagementController.ToggleUserRole(new() { UserId = user.Id, RoleId = selectedRole.Id }, CurrentCancellationToken);

        await (membersList?.RefreshDataAsync() ?? Task.CompletedTask);
    }

    private string? notificationMessage;
    private string? notificationPageUrl;

    /// <summary>
    /// Sends a notification to the members of the selected user group.
    /// </summary>
    private async Task SendNotification()
    {
        if (selectedRole is null)
            return;

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        // An empty or whitespace page URL is sent as null; the fields are cleared only after the
        // send succeeds.
        await roleManagementController.SendNotification(new SendNotificationToRoleDto
        {
            RoleId = selectedRole.Id,
            Message = notificationMessage,
            PageUrl = string.IsNullOrWhiteSpace(notificationPageUrl) ? null : notificationPageUrl
        }, CurrentCancellationToken);

        notificationMessage = null;
        notificationPageUrl = null;
    }

    private async Task RemoveAllUsersFromRole()
    {
        if (selectedRole is null)
            return;

        // This group is refused before the elevated-access prompt, with an error shown instead.
        if (selectedRole.Name == AppRoles.GlobalAdmin)
        {
            SnackBarService.Error(Localizer[nameof(AppStrings.UserCantUnassignAllGlobalAdminsErrorMessage)]);
            return;
        }

        if (await AuthManager.TryEnterElevatedAccessMode(CurrentCancellationToken) is false)
            return;

        await roleManagementController.RemoveAllUsersFromRole(selectedRole.Id, CurrentCancellationToken);

        await (membersList?.RefreshDataAsync() ?? Task.CompletedTask);
    }

    protected override async ValueTask DisposeAsync(bool disposing)
    {
        try
        {
            // If the JS runtime has already disconnected, JSDisconnectedException is ignored, so
            // cancellation and base disposal still run.
            foreach (var subscription in searchShortcuts)
            {
                await subscription.DisposeAsync();
            }
        }
        catch (JSDisconnectedException) { }

        // Stops any claims load still running so it can't touch a disposed component.
        if (loadRoleDataCts is not null)
        {
            await loadRoleDataCts.TryCancel();
            loadRoleDataCts.Dispose();
        }

        await base.DisposeAsync(disposing);
    }
}
