using System.Net;

namespace AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;

/// <summary>
/// Tries a GET again, up to three times in all, when it fails for a passing reason: the server out
/// of reach, busy, or answering late.
/// </summary>
public class RetryDelegatingHandler(HttpMessageHandler handler) : DelegatingHandler(handler)
{
    public const int Attempts = 3;

    public static readonly TimeSpan Pause = TimeSpan.FromMilliseconds(300);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        for (var attempt = 1; ; attempt++)
        {
            try
            {
                return await base.SendAsync(request, cancellationToken);
            }
            catch (Exception exception) when (attempt < Attempts && request.Method == HttpMethod.Get && IsTransient(exception) && !cancellationToken.IsCancellationRequested)
            {
                await Task.Delay(Pause * attempt, cancellationToken);
            }
        }
    }

    private static bool IsTransient(Exception exception) => exception switch
    {
        HttpRequestException => true,
        ServerRequestException { StatusCode: HttpStatusCode.RequestTimeout or HttpStatusCode.TooManyRequests or HttpStatusCode.BadGateway or HttpStatusCode.ServiceUnavailable or HttpStatusCode.GatewayTimeout } => true,
        _ => false,
    };
}
