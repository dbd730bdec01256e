using AdminPanel.Client.Core.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The access token that the sign-in page keeps in the browser's storage.
/// </summary>
public class ClientSideAuthTokenProvider(StorageService storageService) : IAuthTokenProvider
{
    public const string StorageKey = "access_token";

    public Task<string?> GetAccessToken() => storageService.GetItem(StorageKey);
}
