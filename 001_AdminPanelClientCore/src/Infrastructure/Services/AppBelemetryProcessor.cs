namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The app's processor of telemetry, added to Bit.Belemetry's options in the browser and the hybrid
/// app; telemetry itself is not rebuilt.
/// </summary>
public class AppBelemetryProcessor(bool isDevelopment, bool isBlazorHybrid)
{
    public bool IsDevelopment { get; } = isDevelopment;

    public bool IsBlazorHybrid { get; } = isBlazorHybrid;
}
