/*
 * A claim's type and value, such as a feature or quota.
 */
namespace AdminPanel.Shared.Features.Identity.Dtos;

public class ClaimDto
{
    public string? ClaimType { get; set; }

    public string? ClaimValue { get; set; }
}
