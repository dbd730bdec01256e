namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Editing profile pictures; no page of the client core edits them. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class ImageEditorService;
