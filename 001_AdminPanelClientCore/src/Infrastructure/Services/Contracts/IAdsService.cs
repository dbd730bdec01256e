namespace AdminPanel.Client.Core.Infrastructure.Services.Contracts;

/// <summary>
/// Shows ads.
/// </summary>
public interface IAdsService;
