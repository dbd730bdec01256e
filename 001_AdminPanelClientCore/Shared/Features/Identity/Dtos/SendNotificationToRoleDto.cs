/*
 * A message sent to one user group, with an optional page address.
 */
namespace AdminPanel.Shared.Features.Identity.Dtos;

public class SendNotificationToRoleDto
{
    public Guid RoleId { get; set; }

    public string? Message { get; set; }

    public string? PageUrl { get; set; }
}
