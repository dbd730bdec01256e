// Stand-ins for the admin panel server's controllers: the contracts of AdminPanel.Shared, doing
// their work on the data kept in memory.
using AdminPanel.Shared;
using AdminPanel.Shared.Features.Dashboard;
using AdminPanel.Shared.Features.Identity;
using AdminPanel.Shared.Features.Identity.Dtos;
using AdminPanel.Shared.Features.Statistics;
using AdminPanel.Shared.Infrastructure.Dtos;
using Microsoft.AspNetCore.Http;

namespace AdminPanel.ServerStandIn;

/// <summary>
/// The base of the stand-in controllers: the OData query comes with the request itself.
/// </summary>
public abstract class StandInController(StandInRequest request, StandInData data)
{
    protected StandInRequest Request { get; } = request;

    protected StandInData Data { get; } = data;

    public void AddQueryString(string query)
    {
    }

    protected StandInRole Role(Guid roleId) => Data.Roles.FirstOrDefault(role => role.Id == roleId) ?? throw NotFound("No such user group.");

    protected static StandInProblem Refused(string title) => new(StatusCodes.Status400BadRequest, title);

    protected static StandInProblem NotFound(string title) => new(StatusCodes.Status404NotFound, title);
}

public class RoleManagementStandIn(StandInRequest request, StandInData data, TimeProvider time) : StandInController(request, data), IRoleManagementController
{
    private Task<T> Read<T>(Func<T> read)
    {
        Request.Require(AppFeatures.UserManagement.UserGroupsPage);
        lock (Data)
        {
            return Task.FromResult(read());
        }
    }

    private Task Change(Action change)
    {
        Request.Require(AppFeatures.UserManagement.ManageUserGroups);
        lock (Data)
        {
            change();
        }
        return Task.CompletedTask;
    }

    private IEnumerable<UserDto> Users(Func<StandInUser, bool> which) => Data.Users.Where(which).Select(user => Data.ToDto(user, time.GetUtcNow()));

    public Task<PagedResponse<RoleDto>> GetRoles(CancellationToken cancellationToken)
        => Read(() => Request.Page(Data.Roles.Select(role => new RoleDto { Id = role.Id, Name = role.Name })));

    public Task<List<ClaimDto>> GetQuotaDefaults(CancellationToken cancellationToken) => Read(() => Data.QuotaDefaults.ToList());

    public Task<List<ClaimDto>> GetClaims(Guid roleId, CancellationToken cancellationToken) => Read(() => Role(roleId).Claims.ToList());

    public Task<PagedResponse<UserDto>> GetMembers(Guid roleId, CancellationToken cancellationToken)
        => Read(() => Request.Page(Users(user => user.Roles.Contains(Role(roleId).Name))));

    public Task<PagedResponse<UserDto>> GetNonMembers(Guid roleId, CancellationToken cancellationToken)
        => Read(() => Request.Page(Users(user => !user.Roles.Contains(Role(roleId).Name))));

    public async Task<RoleDto> Create(RoleDto role, CancellationToken cancellationToken)
    {
        var created = new StandInRole { Id = Guid.NewGuid(), Name = role.Name?.Trim() ?? "" };
        await Change(() =>
        {
            if (created.Name.Length == 0 || Data.Roles.Any(existing => existing.Name == created.Name))
            {
                throw Refused("A user group needs a name of its own.");
            }
            Data.Roles.Add(created);
        });
        return new RoleDto { Id = created.Id, Name = created.Name };
    }

    public async Task<RoleDto> Update(RoleDto role, CancellationToken cancellationToken)
    {
        await Change(() =>
        {
            var existing = Role(role.Id);
            var name = role.Name?.Trim() ?? "";
            if (AppRoles.IsBuiltInRole(existing.Name) || name.Length == 0 || Data.Roles.Any(other => other != existing && other.Name == name))
            {
                throw Refused("This user group cannot take that name.");
            }
            foreach (var user in Data.Users.Where(user => user.Roles.Remove(existing.Name)))
            {
                user.Roles.Add(name);
            }
            existing.Name = name;
        });
        return role;
    }

    public Task Delete(Guid roleId, CancellationToken cancellationToken) => Change(() =>
    {
        var role = Role(roleId);
        if (AppRoles.IsBuiltInRole(role.Name))
        {
            throw Refused("A built-in user group cannot be deleted.");
        }
        Data.Roles.Remove(role);
        Data.Users.ForEach(user => user.Roles.Remove(role.Name));
    });

    public Task AddClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken)
        => Change(() => Role(roleId).Claims.AddRange(claims));

    public Task UpdateClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken) => Change(() =>
    {
        var role = Role(roleId);
        role.Claims.RemoveAll(claim => claims.Any(updated => updated.ClaimType == claim.ClaimType));
        role.Claims.AddRange(claims);
    });

    public Task DeleteClaims(Guid roleId, List<ClaimDto> claims, CancellationToken cancellationToken)
        => Change(() => Role(roleId).Claims.RemoveAll(claim => claims.Any(deleted => deleted.ClaimType == claim.ClaimType && deleted.ClaimValue == claim.ClaimValue)));

    public Task ToggleUserRole(UserRoleDto userRole, CancellationToken cancellationToken) => Change(() =>
    {
        var name = Role(userRole.RoleId).Name;
        var user = Data.Users.FirstOrDefault(user => user.Id == userRole.UserId) ?? throw NotFound("No such user.");
        if (!user.Roles.Remove(name))
        {
            user.Roles.Add(name);
        }
    });

    public Task RemoveAllUsersFromRole(Guid roleId, CancellationToken cancellationToken) => Change(() =>
    {
        var name = Role(roleId).Name;
        if (name == AppRoles.GlobalAdmin)
        {
            throw Refused("The global admins group cannot be emptied.");
        }
        Data.Users.ForEach(user => user.Roles.Remove(name));
    });

    public Task SendNotification(SendNotificationToRoleDto notification, CancellationToken cancellationToken) => Change(() =>
    {
        Role(notification.RoleId);
        Data.Notifications.Add(notification);
    });
}

public class IdentityStandIn(StandInRequest request, StandInData data, StandInTokens tokens) : StandInController(request, data), IIdentityController
{
    /// <summary>
    /// A session is forgotten after this many wrong PINs in a row.
    /// </summary>
    public const int MaxFailedPinAttempts = 10;

    public Task SignOut(CancellationToken cancellationToken)
    {
        _ = Request.User;
        return Task.CompletedTask;
    }

    public Task<SignInResponseDto?> SwitchAccount(SwitchAccountRequestDto request, CancellationToken cancellationToken)
    {
        _ = Request.User;
        lock (Data)
        {
            var session = Data.DeviceSessions.FirstOrDefault(session => session.UserId == request.UserId);
            var user = Data.Users.FirstOrDefault(user => user.Id == request.UserId);
            if (session is null || user is null)
            {
                return Task.FromResult<SignInResponseDto?>(null);
            }
            if (user.Pin is null || user.Pin != request.Pin)
            {
                if (++session.FailedPinAttempts >= MaxFailedPinAttempts)
                {
                    Data.DeviceSessions.Remove(session);
                }
                return Task.FromResult<SignInResponseDto?>(null);
            }
            session.FailedPinAttempts = 0;
            return Task.FromResult<SignInResponseDto?>(new SignInResponseDto { AccessToken = tokens.Issue(user, Data) });
        }
    }

    public Task<DeviceUserSessionDto[]> GetOtherUserSessions(CancellationToken cancellationToken)
    {
        var current = Request.User;
        lock (Data)
        {
            return Task.FromResult(Data.DeviceSessions.Where(session => session.UserId != current.Id)
                .Join(Data.Users, session => session.UserId, user => user.Id, (session, user) => new DeviceUserSessionDto
                {
                    UserId = user.Id,
                    DisplayName = user.FullName ?? user.UserName,
                    Email = user.Email,
                    PhoneNumber = user.PhoneNumber,
                    FailedPinAttempts = session.FailedPinAttempts,
                }).ToArray());
        }
    }

    /// <summary>
    /// A signed-in user is granted elevated access.
    /// </summary>
    public Task<bool> EnterElevatedAccessMode(CancellationToken cancellationToken)
    {
        _ = Request.User;
        return Task.FromResult(true);
    }
}

public class StatisticsStandIn(StandInRequest request, StandInData data) : StandInController(request, data), IStatisticsController
{
    public Task<NugetStatsDto> GetNugetStats(string packageId, CancellationToken cancellationToken)
        => Task.FromResult(new NugetStatsDto { Data = [Data.Statistics.Packages.GetValueOrDefault(packageId) ?? throw NotFound("No such package.")] });

    public Task<GitHubStats> GetGitHubStats(string repository, CancellationToken cancellationToken)
        => Task.FromResult(Data.Statistics.Repositories.GetValueOrDefault(repository) ?? throw NotFound("No such repository."));
}

public class DashboardStandIn(StandInRequest request, StandInData data) : StandInController(request, data), IDashboardController
{
    public Task<ProductsCountPerCategoryDto[]> GetProductsCountPerCategoryStats(CancellationToken cancellationToken)
    {
        Request.Require(AppFeatures.Dashboard.DashboardPage);
        lock (Data)
        {
            return Task.FromResult(Data.Products.GroupBy(product => product.Category).OrderBy(group => group.Key)
                .Select(group => new ProductsCountPerCategoryDto { CategoryName = group.Key, ProductCount = group.Count() }).ToArray());
        }
    }
}
