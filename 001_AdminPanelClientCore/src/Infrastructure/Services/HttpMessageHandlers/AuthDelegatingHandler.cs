/*
 * Adds the token provider's access token to each request as a bearer Authorization header, then
 * passes the request on down the chain.
 */
using System.Net.Http.Headers;
using AdminPanel.Client.Core.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;

/// <summary>
/// Sends the signed-in user's access token as a bearer token.
/// </summary>
public class AuthDelegatingHandler(IAuthTokenProvider tokenProvider, HttpMessageHandler handler) : DelegatingHandler(handler)
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // A header the caller already set is kept as it is, and when there is no token (nobody
        // signed in) the request goes on without one.
        if (request.Headers.Authorization is null && await tokenProvider.GetAccessToken() is { } token)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        }
        return await base.SendAsync(request, cancellationToken);
    }
}
