// Stand-in for the admin panel server's database: the data of data.json, kept in memory.
using System.Text.Json;
using AdminPanel.Shared;
using AdminPanel.Shared.Features.Identity;
using AdminPanel.Shared.Features.Identity.Dtos;
using AdminPanel.Shared.Features.Statistics;

namespace AdminPanel.ServerStandIn;

public class StandInData
{
    public List<StandInUser> Users { get; set; } = [];
    public List<StandInRole> Roles { get; set; } = [];
    public List<ClaimDto> QuotaDefaults { get; set; } = [];
    public List<StandInDeviceSession> DeviceSessions { get; set; } = [];
    public List<StandInProduct> Products { get; set; } = [];
    public StandInStatistics Statistics { get; set; } = new();

    /// <summary>
    /// The notifications sent to user groups, as recorded.
    /// </summary>
    public List<SendNotificationToRoleDto> Notifications { get; } = [];

    /// <summary>
    /// The features the user's groups give: their feature claims, and all an admin group implies.
    /// </summary>
    public IEnumerable<string> FeaturesOf(StandInUser user)
        => Roles.Where(role => user.Roles.Contains(role.Name)).SelectMany(role => role.Claims)
            .Where(claim => claim.ClaimType == AppClaimTypes.Features).Select(claim => claim.ClaimValue!)
            .Concat(AppFeatures.GetRoleImpliedFeatures(user.Roles.Contains).Select(feature => feature.Value))
            .Distinct();

    public static StandInData Read(string path) => JsonSerializer.Deserialize<StandInData>(File.ReadAllText(path), JsonSerializerOptions.Web)!;

    public UserDto ToDto(StandInUser user, DateTimeOffset now) => new()
    {
        Id = user.Id,
        UserName = user.UserName,
        Email = user.Email,
        PhoneNumber = user.PhoneNumber,
        FullName = user.FullName,
        LastSeenOn = user.LastSeenMinutesAgo is { } minutes ? now.AddMinutes(-minutes) : null,
    };
}

public class StandInUser
{
    public Guid Id { get; set; }
    public string UserName { get; set; } = "";
    public string? FullName { get; set; }
    public string? Email { get; set; }
    public string? PhoneNumber { get; set; }
    public string Password { get; set; } = "";
    public string? Pin { get; set; }
    public string? TenantId { get; set; }
    public List<string> Roles { get; set; } = [];
    public int? LastSeenMinutesAgo { get; set; }
}

public class StandInRole
{
    public Guid Id { get; set; }
    public string Name { get; set; } = "";
    public List<ClaimDto> Claims { get; set; } = [];
}

public class StandInDeviceSession
{
    public Guid UserId { get; set; }
    public int FailedPinAttempts { get; set; }
}

public class StandInProduct
{
    public Guid Id { get; set; } = Guid.NewGuid();
    public string Name { get; set; } = "";
    public string Category { get; set; } = "";
}

public class StandInStatistics
{
    public Dictionary<string, Datum> Packages { get; set; } = [];
    public Dictionary<string, GitHubStats> Repositories { get; set; } = [];
}
