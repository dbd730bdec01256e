/*
 * Registers what the client and server share: SharedSettings from configuration, the system clock,
 * localization, and authorization policies that check the user's claims.
 */
using AdminPanel.Shared;
using AdminPanel.Shared.Features.Identity;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Microsoft.Extensions.DependencyInjection;

public static class ISharedServiceCollectionExtensions
{
    /// <summary>
    /// The settings, the clock, the localized strings and the authorization policies that the
    /// client and the server share.
    /// </summary>
    public static IServiceCollection AddSharedProjectServices(this IServiceCollection services, IConfiguration configuration)
    {
        var settings = new SharedSettings();
        // Keys missing from the section leave the property defaults, so MaxPrivilegedSessionsQuota
        // stays 10 when unset.
        configuration.GetSection(nameof(SharedSettings)).Bind(settings);
        // TryAdd keeps any settings or clock registered earlier.
        services.TryAddSingleton(settings);
        services.TryAddSingleton(TimeProvider.System);
        services.AddLocalization();

        services.AddAuthorizationCore(options =>
        {
            options.AddPolicy(PolicyNames.PrivilegedAccess, policy => policy.RequireClaim(AppClaimTypes.PrivilegedAccess, "true"));
            // Any tenant_id value satisfies this policy.
            options.AddPolicy(PolicyNames.TenantSelected, policy => policy.RequireClaim(AppClaimTypes.TenantId));
            // Each feature gets one policy named by its value: policy "3.2" needs a "features"
            // claim of "3.2".
            foreach (var feature in AppFeatures.GetGlobalAdminFeatures())
            {
                options.AddPolicy(feature.Value, policy => policy.RequireClaim(AppClaimTypes.Features, feature.Value));
            }
        });

        return services;
    }
}
