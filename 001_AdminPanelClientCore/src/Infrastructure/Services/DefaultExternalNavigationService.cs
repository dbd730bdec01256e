using AdminPanel.Client.Core.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Leaves outside addresses to the browser's own links.
/// </summary>
public class DefaultExternalNavigationService : IExternalNavigationService;
