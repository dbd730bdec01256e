/*
 * Times each request with Stopwatch timestamps and logs its method, address, status and elapsed
 * milliseconds, or logs a warning with the exception when the handlers below it throw.
 */
using System.Diagnostics;

namespace AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;

/// <summary>
/// Logs each request with its answer and how long it took.
/// </summary>
public class LoggingDelegatingHandler(ILogger<LoggingDelegatingHandler> logger, HttpMessageHandler handler) : DelegatingHandler(handler)
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var started = Stopwatch.GetTimestamp();
        try
        {
            var response = await base.SendAsync(request, cancellationToken);
            // Any status that comes back, even a 500, counts as an answer here and is logged at
            // information level.
            logger.LogInformation("{Method} {Uri} answered {StatusCode} in {Elapsed} ms", request.Method, request.RequestUri, (int)response.StatusCode, Stopwatch.GetElapsedTime(started).TotalMilliseconds);
            return response;
        }
        catch (Exception exception)
        {
            logger.LogWarning(exception, "{Method} {Uri} failed after {Elapsed} ms", request.Method, request.RequestUri, Stopwatch.GetElapsedTime(started).TotalMilliseconds);
            // A bare throw passes the same exception up with its stack trace intact.
            throw;
        }
    }
}
