namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Clearing the app's files, the AI chat's ClearAppFiles tool. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class ClearAppFilesService;
