using System.Globalization;

namespace AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;

/// <summary>
/// Tells the server the user's language, so that its messages come in it.
/// </summary>
public class RequestHeadersDelegatingHandler(HttpMessageHandler handler) : DelegatingHandler(handler)
{
    protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        if (!string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name))
        {
            request.Headers.AcceptLanguage.ParseAdd(CultureInfo.CurrentUICulture.Name);
        }
        return base.SendAsync(request, cancellationToken);
    }
}
