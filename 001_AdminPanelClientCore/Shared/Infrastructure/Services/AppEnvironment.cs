namespace AdminPanel.Shared.Infrastructure.Services;

/// <summary>
/// The environment the program runs in; the host sets it from its own, else the environment
/// variables name it, else it is Production.
/// </summary>
public static class AppEnvironment
{
    public static string Current { get; set; } = Environment.GetEnvironmentVariable("ASPNETCORE_ENVIRONMENT")
        ?? Environment.GetEnvironmentVariable("DOTNET_ENVIRONMENT")
        ?? "Production";

    public static bool IsDevelopment() => string.Equals(Current, "Development", StringComparison.OrdinalIgnoreCase);

    public static bool IsProduction() => string.Equals(Current, "Production", StringComparison.OrdinalIgnoreCase);
}
