// Stand-in for Bit.Belemetry, a telemetry service that is not rebuilt: its registration and the
// options that part 001 sets, kept in the services.
using Microsoft.Extensions.DependencyInjection;

namespace Bit.Belemetry;

[Flags]
public enum BelemetryFeatures
{
    FunctionalTelemetryEssentials = 1,
    FunctionalTelemetryDiagnostics = 2,
    FunctionalTelemetryUsers = 4,
    FunctionalTelemetryFeatures = 8,
    FunctionalTelemetryPersonalization = 16,
}

public class BelemetryConsentOptions
{
    public BelemetryFeatures Default { get; set; }
}

public class BelemetryDiagnosticsOptions
{
    public bool Enabled { get; set; }
}

public class BelemetryOptions
{
    public BelemetryConsentOptions Consent { get; } = new();
    public BelemetryDiagnosticsOptions Diagnostics { get; } = new();
    public List<object> Processors { get; } = [];

    public void AddProcessor(object processor) => Processors.Add(processor);
}

public static class BelemetryServiceCollectionExtensions
{
    public static IServiceCollection AddBitBelemetryServices(this IServiceCollection services, Action<BelemetryOptions> configure)
    {
        var options = new BelemetryOptions();
        configure(options);
        return services.AddSingleton(options);
    }
}
