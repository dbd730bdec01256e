using AdminPanel.Shared.Features.Identity.Dtos;
using AdminPanel.Shared.Infrastructure.Services.Contracts;

namespace AdminPanel.Shared.Features.Identity;

/// <summary>
/// The signed-in user's session and the other accounts signed in on this device.
/// </summary>
public interface IIdentityController : IAppController
{
    Task SignOut(CancellationToken cancellationToken);

    /// <summary>
    /// A token of the other account, or null when the PIN is wrong or the session is forgotten.
    /// </summary>
    Task<SignInResponseDto?> SwitchAccount(SwitchAccountRequestDto request, CancellationToken cancellationToken);

    Task<DeviceUserSessionDto[]> GetOtherUserSessions(CancellationToken cancellationToken);

    /// <summary>
    /// Whether the signed-in user may now make privileged changes.
    /// </summary>
    Task<bool> EnterElevatedAccessMode(CancellationToken cancellationToken);
}
