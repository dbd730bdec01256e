namespace AdminPanel.Shared.Features.Identity.Dtos;

/// <summary>
/// Another account signed in on this device, which its PIN unlocks.
/// </summary>
public class DeviceUserSessionDto
{
    public Guid UserId { get; set; }

    public string? DisplayName { get; set; }

    public string? Email { get; set; }

    public string? PhoneNumber { get; set; }

    public bool HasProfilePicture { get; set; }

    /// <summary>
    /// Wrong PINs entered in a row; the session is forgotten after ten.
    /// </summary>
    public int FailedPinAttempts { get; set; }
}
