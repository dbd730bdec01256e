namespace Microsoft.Extensions.Configuration;

public static class IConfigurationExtensions
{
    /// <summary>
    /// The address of the program's server: absolute, or relative to the app's own address.
    /// </summary>
    public static string GetServerAddress(this IConfiguration configuration) => configuration["ServerAddress"] ?? "/";
}
