using AdminPanel.Shared.Infrastructure.Dtos;

namespace AdminPanel.Client.Core.Extensions;

public static class UserDtoExtensions
{
    /// <summary>
    /// Active in the last five minutes is online, in the last hour away.
    /// </summary>
    public static readonly TimeSpan OnlineFor = TimeSpan.FromMinutes(5), AwayFor = TimeSpan.FromHours(1);

    /// <summary>
    /// The address of the user's picture on the server, or null when the user has none.
    /// </summary>
    public static string? GetProfileImageUrl(this UserDto user, Uri serverAddress) => ProfileImageUrl(user.Id, user.HasProfilePicture, serverAddress);

    public static string? GetProfileImageUrl(this DeviceUserSessionDto session, Uri serverAddress) => ProfileImageUrl(session.UserId, session.HasProfilePicture, serverAddress);

    private static string? ProfileImageUrl(Guid userId, bool hasPicture, Uri serverAddress)
        => hasPicture ? new Uri(serverAddress, $"api/Attachment/GetProfileImage/{userId}").ToString() : null;

    public static BitPersonaPresence GetPresence(this UserDto user, DateTimeOffset now) => (now - user.LastSeenOn) switch
    {
        { } gap when gap <= OnlineFor => BitPersonaPresence.Online,
        { } gap when gap <= AwayFor => BitPersonaPresence.Away,
        _ => BitPersonaPresence.Offline,
    };

    /// <summary>
    /// The OData query of a page of users, ordered by name, matching the search in the name, email
    /// or user name.
    /// </summary>
    public static string ListQuery(string? search, int skip, int top)
    {
        var query = new ODataQuery { Skip = skip, Top = top, OrderBy = $"{nameof(UserDto.FullName)} asc, {nameof(UserDto.Id)} asc" };
        if (!string.IsNullOrWhiteSpace(search))
        {
            var text = search.Trim().ToLowerInvariant().Replace("'", "''");
            query.Filter = string.Join(" or ", new[] { nameof(UserDto.FullName), nameof(UserDto.Email), nameof(UserDto.UserName) }
                .Select(property => $"contains(tolower({property}),'{text}')"));
        }
        return query.ToString();
    }
}
