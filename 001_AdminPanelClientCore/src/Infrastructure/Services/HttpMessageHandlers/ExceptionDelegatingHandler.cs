using System.Text.Json;

namespace AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;

/// <summary>
/// Turns a failed answer into a ServerRequestException with the server's message. A server out of
/// reach or failing (5xx) is also published as SERVER_REQUEST_FAILED.
/// </summary>
public class ExceptionDelegatingHandler(PubSubService pubSubService, HttpMessageHandler handler) : DelegatingHandler(handler)
{
    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        HttpResponseMessage response;
        try
        {
            response = await base.SendAsync(request, cancellationToken);
        }
        catch (HttpRequestException)
        {
            pubSubService.Publish("SERVER_REQUEST_FAILED");
            throw;
        }

        if (response.IsSuccessStatusCode)
        {
            return response;
        }

        if ((int)response.StatusCode >= 500)
        {
            pubSubService.Publish("SERVER_REQUEST_FAILED");
        }

        using (response)
        {
            throw new ServerRequestException(response.StatusCode, await MessageOf(response, cancellationToken));
        }
    }

    /// <summary>
    /// The detail or title of a problem answer, else its text, else its reason phrase.
    /// </summary>
    private static async Task<string> MessageOf(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        var text = await response.Content.ReadAsStringAsync(cancellationToken);
        try
        {
            var problem = JsonSerializer.Deserialize<JsonElement>(text);
            foreach (var name in new[] { "detail", "title" })
            {
                if (problem.ValueKind is JsonValueKind.Object && problem.TryGetProperty(name, out var value) && value.GetString() is { Length: > 0 } message)
                {
                    return message;
                }
            }
        }
        catch (JsonException)
        {
        }
        return string.IsNullOrWhiteSpace(text) ? response.ReasonPhrase ?? response.StatusCode.ToString() : text;
    }
}
