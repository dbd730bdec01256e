using Bit.BlazorUI;

namespace Microsoft.Extensions.DependencyInjection;

// Stand-in for the registration of Bit.BlazorUI's extras: the accent colour settings the call
// sets, one for the app when singleton, else one per scope.
public static class BitBlazorUIExtrasServiceCollectionExtensions
{
    public static IServiceCollection AddBitBlazorUIExtrasServices(this IServiceCollection services, bool singleton, Action<BitAccentColorOptions>? accentColorConfigBuilder = null)
    {
        var options = new BitAccentColorOptions();
        accentColorConfigBuilder?.Invoke(options);
        return singleton ? services.AddSingleton(options) : services.AddScoped(_ => options);
    }
}
