using System;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Bit.Bortable;

/// <summary>
/// Provides core methods for registering BIT drag-and-drop services.
/// </summary>
public static class BitBortable
{
    /// <summary>
    /// Registers the <see cref="BortableService"/> required by <c>&lt;Bortable&gt;</c>, and the shared
    /// <see cref="BortableOptions"/> that <paramref name="configure"/> sets for every list.
    /// </summary>
    public static IServiceCollection AddBitBortableServices(this IServiceCollection services, Action<BortableOptions>? configure = null)
    {
        ArgumentNullException.ThrowIfNull(services);

        if (configure is not null)
        {
            services.AddSingleton(new BortableConfiguration(configure));
        }

        // TryAdd leaves an existing BortableService registration in place, so calling this more
        // than once, or after a custom registration, registers nothing new. Scoped gives one
        // instance per scope.
        services.TryAddScoped<BortableService>();

        return services;
    }
}
