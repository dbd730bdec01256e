namespace AdminPanel.Shared.Features.Identity.Dtos;

/// <summary>
/// A user and a user group: the user joins the group, or leaves it when already in it.
/// </summary>
public class UserRoleDto
{
    public Guid UserId { get; set; }

    public Guid RoleId { get; set; }
}
