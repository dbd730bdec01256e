/*
 * The device account to switch to, and the PIN that unlocks it.
 */
namespace AdminPanel.Shared.Features.Identity.Dtos;

public class SwitchAccountRequestDto
{
    public Guid UserId { get; set; }

    public string? Pin { get; set; }
}
