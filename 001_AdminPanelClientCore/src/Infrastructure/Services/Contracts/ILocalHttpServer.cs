namespace AdminPanel.Client.Core.Infrastructure.Services.Contracts;

/// <summary>
/// A web server on the user's device, for native apps.
/// </summary>
public interface ILocalHttpServer;
