// Stand-in for Bit.BevTools, developer tools that are not rebuilt: the loader's registration and
// the options that part 001 sets; dev tools registered at startup are configured there.
using Microsoft.Extensions.DependencyInjection;

namespace Bit.BevTools;

public enum BevToolsAutoStart { Browser }

public class BevToolsOptions;

public class BevToolsLoaderOptions
{
    private Action<object>? configure;

    public bool RegisterAtStartup { get; set; }
    public bool ShowBadge { get; set; }
    public BevToolsAutoStart AutoStart { get; set; }
    public List<string> AdditionalAssemblies { get; } = [];

    public void ConfigureBevTools(Action<object> configure) => this.configure = configure;

    internal BevToolsOptions Configured()
    {
        var options = new BevToolsOptions();
        configure?.Invoke(options);
        return options;
    }
}

public static class BevToolsServiceCollectionExtensions
{
    public static IServiceCollection AddBitBevToolsLoaderServices(this IServiceCollection services, Action<BevToolsLoaderOptions> configure)
    {
        var options = new BevToolsLoaderOptions();
        configure(options);
        services.AddSingleton(options);
        return options.RegisterAtStartup ? services.AddSingleton(options.Configured()) : services;
    }
}
