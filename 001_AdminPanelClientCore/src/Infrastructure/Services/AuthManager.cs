/*
 * The signed-in user, read from the access token that the sign-in page keeps in the browser's
 * storage: its claims, while it has not expired. Signing out, switching to another account on this
 * device and entering elevated access go to the server's identity endpoints; a change of user is
 * reported to the components that show it.
 */
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using Microsoft.AspNetCore.Components.Authorization;
using AdminPanel.Client.Core.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services;

public class AuthManager(IAuthTokenProvider tokenProvider, StorageService storageService, IIdentityController identityController,
    TimeProvider timeProvider, ILogger<AuthManager> logger) : AuthenticationStateProvider
{
    private static readonly AuthenticationState Anonymous = new(new ClaimsPrincipal(new ClaimsIdentity()));

    private Task<AuthenticationState>? state;

    /// <summary>
    /// Starts reading the user, so the first consumer finds it under way.
    /// </summary>
    public void OnInit() => state = ReadState();

    public override Task<AuthenticationState> GetAuthenticationStateAsync() => state ??= ReadState();

    public async Task SignOut(CancellationToken cancellationToken)
    {
        if (await tokenProvider.GetAccessToken() is not null)
        {
            try
            {
                await identityController.SignOut(cancellationToken);
            }
            catch (Exception exception) when (exception is not OperationCanceledException)
            {
                // The token is dropped here whatever the server says.
                logger.LogWarning(exception, "The server did not take the sign-out.");
            }
            await storageService.SetItem(ClientSideAuthTokenProvider.StorageKey, null, persist: true);
        }

        Report(Task.FromResult(Anonymous));
    }

    /// <summary>
    /// Signs in as another account of this device with its PIN; false when the PIN is refused.
    /// </summary>
    public async Task<bool> SwitchAccount(Guid userId, string pin)
    {
        var response = await identityController.SwitchAccount(new SwitchAccountRequestDto { UserId = userId, Pin = pin }, CancellationToken.None);
        if (response?.AccessToken is not { } token)
        {
            return false;
        }

        await storageService.SetItem(ClientSideAuthTokenProvider.StorageKey, token, persist: true);
        Report(ReadState());
        return true;
    }

    public Task<DeviceUserSessionDto[]> GetOtherUserSessions() => identityController.GetOtherUserSessions(CancellationToken.None);

    /// <summary>
    /// Asks the server to let the user make privileged changes; false when it refuses.
    /// </summary>
    public Task<bool> TryEnterElevatedAccessMode(CancellationToken cancellationToken) => identityController.EnterElevatedAccessMode(cancellationToken);

    private void Report(Task<AuthenticationState> newState)
    {
        state = newState;
        NotifyAuthenticationStateChanged(newState);
    }

    private async Task<AuthenticationState> ReadState()
    {
        try
        {
            var token = await tokenProvider.GetAccessToken();
            var claims = token is null ? [] : ClaimsOf(token);
            var expires = claims.FirstOrDefault(claim => claim.Type == "exp")?.Value;
            if (claims.Count == 0 || expires is null || DateTimeOffset.FromUnixTimeSeconds(long.Parse(expires)) <= timeProvider.GetUtcNow())
            {
                return Anonymous;
            }

            return new AuthenticationState(new ClaimsPrincipal(new ClaimsIdentity(claims, "Bearer", "name", "role")));
        }
        catch (Exception exception)
        {
            // Before the page is interactive the browser's storage is out of reach: nobody is signed in yet.
            logger.LogDebug(exception, "The access token could not be read.");
            return Anonymous;
        }
    }

    /// <summary>
    /// The claims in the payload of a JSON web token: an array gives a claim per item.
    /// </summary>
    private static List<Claim> ClaimsOf(string token)
    {
        var payload = token.Split('.') is [_, var middle, ..] ? middle.Replace('-', '+').Replace('_', '/') : "";
        var json = Encoding.UTF8.GetString(Convert.FromBase64String(payload.PadRight(payload.Length + (4 - payload.Length % 4) % 4, '=')));
        var claims = new List<Claim>();
        foreach (var property in JsonDocument.Parse(json).RootElement.EnumerateObject())
        {
            var values = property.Value.ValueKind is JsonValueKind.Array ? property.Value.EnumerateArray().ToArray() : [property.Value];
            claims.AddRange(values.Select(value => new Claim(property.Name, value.ValueKind is JsonValueKind.String ? value.GetString()! : value.GetRawText())));
        }
        return claims;
    }
}
