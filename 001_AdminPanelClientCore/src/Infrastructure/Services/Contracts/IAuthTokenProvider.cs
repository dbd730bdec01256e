namespace AdminPanel.Client.Core.Infrastructure.Services.Contracts;

public interface IAuthTokenProvider
{
    /// <summary>
    /// The signed-in user's access token, or null when nobody is signed in.
    /// </summary>
    Task<string?> GetAccessToken();
}
