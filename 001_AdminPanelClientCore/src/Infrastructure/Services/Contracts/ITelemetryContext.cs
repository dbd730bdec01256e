namespace AdminPanel.Client.Core.Infrastructure.Services.Contracts;

/// <summary>
/// What telemetry records about the app and its user.
/// </summary>
public interface ITelemetryContext;
