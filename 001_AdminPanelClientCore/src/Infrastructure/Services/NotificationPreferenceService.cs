namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The user's notification preferences. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class NotificationPreferenceService;
