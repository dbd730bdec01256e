/*
 * Registers, per scope, one HttpClient aimed at the program's server, plus four controller proxies
 * that all share that client.
 */
using AdminPanel.Client.Core.Infrastructure.Services;
using AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;
using AdminPanel.Shared.Features.Dashboard;
using AdminPanel.Shared.Features.Statistics;
using Microsoft.Extensions.Configuration;

namespace Microsoft.Extensions.DependencyInjection;

public static class TypedHttpClientsServiceCollectionExtensions
{
    /// <summary>
    /// The HttpClient of the program's server, through the handler chain, and the clients of the
    /// server's controller contracts.
    /// </summary>
    public static IServiceCollection AddTypedHttpClients(this IServiceCollection services)
    {
        services.AddScoped(sp =>
        {
            var address = sp.GetRequiredService<IConfiguration>().GetServerAddress();
            // An absolute configured address is used as it is; a relative one is resolved against
            // the app's base URI.
            var server = Uri.TryCreate(address, UriKind.Absolute, out var absolute)
                ? absolute
                : new Uri(new Uri(sp.GetRequiredService<NavigationManager>().BaseUri), address);
            // Passing null lets the chain factory fall back to the platform's own transport
            // handler.
            return new HttpClient(sp.GetRequiredService<HttpMessageHandlersChainFactory>()(null))
            {
                BaseAddress = server.AbsoluteUri.EndsWith('/') ? server : new Uri(server.AbsoluteUri + "/"),
            };
        });

        // Each proxy is built within the scope from that scope's HttpClient, so it sends through
        // the same handler chain.
        services.AddScoped(sp => AppControllerClient.Create<IIdentityController>(sp.GetRequiredService<HttpClient>()));
        services.AddScoped(sp => AppControllerClient.Create<IRoleManagementController>(sp.GetRequiredService<HttpClient>()));
        services.AddScoped(sp => AppControllerClient.Create<IStatisticsController>(sp.GetRequiredService<HttpClient>()));
        services.AddScoped(sp => AppControllerClient.Create<IDashboardController>(sp.GetRequiredService<HttpClient>()));

        return services;
    }
}
