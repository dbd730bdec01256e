namespace AdminPanel.Shared.Features.Identity.Dtos;

/// <summary>
/// A claim a user has through one of their user groups.
/// </summary>
public class UserGroupClaimDto : ClaimDto
{
    public string? RoleName { get; set; }
}
