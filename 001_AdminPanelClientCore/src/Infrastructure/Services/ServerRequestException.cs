using System.Net;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The program's server answered a request with a failure; the message is the server's.
/// </summary>
public class ServerRequestException(HttpStatusCode statusCode, string message) : Exception(message)
{
    public HttpStatusCode StatusCode { get; } = statusCode;
}
