namespace AdminPanel.Shared.Features.Identity.Dtos;

public class UserDto
{
    public Guid Id { get; set; }

    public string? UserName { get; set; }

    public string? Email { get; set; }

    public string? PhoneNumber { get; set; }

    public string? FullName { get; set; }

    public bool HasProfilePicture { get; set; }

    /// <summary>
    /// When the user was last active, if ever.
    /// </summary>
    public DateTimeOffset? LastSeenOn { get; set; }

    /// <summary>
    /// The email, else the phone number, else the user name.
    /// </summary>
    public string? DisplayUserName => Email ?? PhoneNumber ?? UserName;

    /// <summary>
    /// The full name, else the display user name.
    /// </summary>
    public string? DisplayName => string.IsNullOrWhiteSpace(FullName) ? DisplayUserName : FullName;
}
