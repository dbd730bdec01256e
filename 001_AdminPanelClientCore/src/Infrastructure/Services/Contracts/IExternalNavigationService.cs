namespace AdminPanel.Client.Core.Infrastructure.Services.Contracts;

/// <summary>
/// Opens addresses outside the app.
/// </summary>
public interface IExternalNavigationService;
