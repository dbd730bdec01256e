using AdminPanel.Client.Core.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The app's telemetry context.
/// </summary>
public class AppTelemetryContext : ITelemetryContext;
