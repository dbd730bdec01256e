using AdminPanel.Client.Core.Infrastructure.Services.Contracts;
using Microsoft.AspNetCore.SignalR.Client;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The connection to the server's hub (app-hub): each message the server publishes there, such as
/// DASHBOARD_DATA_CHANGED, is published again through the PubSubService.
/// </summary>
public class AppHubConnection(AbsoluteServerAddressProvider serverAddress, IAuthTokenProvider tokenProvider, IRetryPolicy retryPolicy, PubSubService pubSubService) : IAsyncDisposable
{
    private HubConnection? connection;

    public async Task Start(CancellationToken cancellationToken)
    {
        if (connection is not null)
        {
            return;
        }

        connection = new HubConnectionBuilder()
            .WithUrl(new Uri((Uri)serverAddress, "app-hub"), options => options.AccessTokenProvider = tokenProvider.GetAccessToken)
            .WithAutomaticReconnect(retryPolicy)
            .Build();
        connection.On<string, object?>("Publish", (message, payload) => pubSubService.Publish(message, payload));
        await connection.StartAsync(cancellationToken);
    }

    public async ValueTask DisposeAsync()
    {
        if (connection is not null)
        {
            await connection.DisposeAsync();
        }
    }
}
