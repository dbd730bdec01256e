namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The user's culture; the pages follow the address's {culture} segment. Registered for the services that take it; nothing of the client core calls it.
/// </summary>
public class CultureService;
