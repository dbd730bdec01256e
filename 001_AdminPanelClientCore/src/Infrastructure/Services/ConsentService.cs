namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The user's consent to telemetry; its default is set at registration. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class ConsentService;
