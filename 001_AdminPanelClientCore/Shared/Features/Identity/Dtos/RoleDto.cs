namespace AdminPanel.Shared.Features.Identity.Dtos;

/// <summary>
/// A user group.
/// </summary>
public class RoleDto
{
    public Guid Id { get; set; }

    public string? Name { get; set; }
}
