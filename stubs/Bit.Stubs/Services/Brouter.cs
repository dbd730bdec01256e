// Stand-in for Bit.Brouter, a router that is not rebuilt: its registration call, which part 001's
// own router does not need.
using Microsoft.Extensions.DependencyInjection;

namespace Bit.Brouter;

public static class BrouterServiceCollectionExtensions
{
    public static IServiceCollection AddBitBrouterServices(this IServiceCollection services) => services;
}
