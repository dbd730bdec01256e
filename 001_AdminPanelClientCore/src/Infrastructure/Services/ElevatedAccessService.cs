namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Elevated access; AuthManager.TryEnterElevatedAccessMode asks the server for it. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class ElevatedAccessService;
