/*
 * Keeps successful GET answers in memory, keyed by the full request address, until now plus the
 * answer's max-age, and builds a fresh response from the kept bytes for each later hit.
 */
using System.Net;

namespace AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;

/// <summary>
/// Answers a GET from memory while the server's earlier answer to it may still be used, as its
/// Cache-Control max-age says.
/// </summary>
public class CacheDelegatingHandler(TimeProvider timeProvider, HttpMessageHandler handler) : DelegatingHandler(handler)
{
    /// <summary>
    /// One map per handler instance, shared by every request through it; the lock guards it.
    /// </summary>
    private readonly Dictionary<string, (DateTimeOffset Until, HttpStatusCode Status, byte[] Body, string? ContentType)> cache = [];

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var key = request.RequestUri!.ToString();
        // Requests other than GET never read the cache or add to it.
        if (request.Method != HttpMethod.Get)
        {
            return await base.SendAsync(request, cancellationToken);
        }

        lock (cache)
        {
            // An expired entry is not removed; it stays until a later successful answer overwrites
            // it.
            if (cache.TryGetValue(key, out var kept) && kept.Until > timeProvider.GetUtcNow())
            {
                // A hit carries only status, body and content type; other headers of the first
                // answer are not kept.
                var content = new ByteArrayContent(kept.Body);
                content.Headers.ContentType = kept.ContentType is null ? null : System.Net.Http.Headers.MediaTypeHeaderValue.Parse(kept.ContentType);
                return new HttpResponseMessage(kept.Status) { Content = content, RequestMessage = request };
            }
        }

        var response = await base.SendAsync(request, cancellationToken);
        // Answers with no max-age or a max-age of zero are never stored; max-age 60 received at
        // 12:00:00 is served from memory until 12:01:00.
        if (response.IsSuccessStatusCode && response.Headers.CacheControl?.MaxAge is { } maxAge && maxAge > TimeSpan.Zero)
        {
            var body = await response.Content.ReadAsByteArrayAsync(cancellationToken);
            lock (cache)
            {
                cache[key] = (timeProvider.GetUtcNow() + maxAge, response.StatusCode, body, response.Content.Headers.ContentType?.ToString());
            }
        }
        return response;
    }
}
