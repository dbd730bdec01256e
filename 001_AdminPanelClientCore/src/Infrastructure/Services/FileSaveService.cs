namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Saving files from the app; no page of the client core saves any. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class FileSaveService;
