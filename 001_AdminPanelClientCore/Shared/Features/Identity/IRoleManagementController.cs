/*
 * Declares the calls the client makes to manage user groups. By AppControllerRoutes.NameOf they go
 * under api/RoleManagement, with Guid arguments in the query string and DTOs or lists as the JSON
 * body.
 */
using AdminPanel.Shared.Features.Identity.Dtos;
using AdminPanel.Shared.Infrastructure.Dtos;
using AdminPanel.Shared.Infrastructure.Services.Contracts;

namespace AdminPanel.Shared.Features.Identity;

/// <summary>
/// User groups: their members, claims (features and quotas) and notifications. The Get calls that
/// list take the OData query of WithQuery.
/// </summary>
public interface IRoleManagementController : IAppController
{
    /// <summary>
    /// The page, order and filter come from an OData query added with WithQuery just before, which
    /// applies to this next call only.
    /// </summary>
    Task<PagedResponse<RoleDto>> GetRoles(CancellationToken cancellationToken);

    Task<List<ClaimDto>> GetQuotaDefaults(CancellationToken cancellationToken);

    Task<List<ClaimDto>> GetClaims(Guid roleId, CancellationToken cancellationToken);

    /// <summary>
    /// roleId goes in the query string; paging works as in GetRoles.
    /// </summary>
    Task<PagedResponse<UserDto>> GetMembers(Guid roleId, CancellationToken cancellationToken);

    Task<PagedResponse<UserDto>> GetNonMembers(Guid roleId, CancellationToken cancellationToken);

    Task<RoleDto> Create(RoleDto role, CancellationToken cancellationToken);

    Task<RoleDto> Update(RoleDto role, CancellationToken cancellationToken);

    Task Delete(Guid roleId, CancellationToken cancellationToken);

    /// <summary>
    /// roleId goes in the query string and the whole claim list in one JSON body; the same holds
    /// for UpdateClaims and DeleteClaims.
    /// </summary>
    Task AddClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken);

    Task UpdateClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken);

    Task DeleteClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken);

    Task ToggleUserRole(UserRoleDto userRole, CancellationToken cancellationToken);

    Task RemoveAllUsersFromRole(Guid roleId, CancellationToken cancellationToken);

    Task SendNotification(SendNotificationToRoleDto notification, CancellationToken cancellationToken);
}
