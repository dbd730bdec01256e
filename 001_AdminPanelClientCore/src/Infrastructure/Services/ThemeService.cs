namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The app's theme; the pages use the stylesheet's own. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class ThemeService;
