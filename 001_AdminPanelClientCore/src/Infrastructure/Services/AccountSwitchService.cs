namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Switching accounts; AuthManager.SwitchAccount does it. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class AccountSwitchService;
