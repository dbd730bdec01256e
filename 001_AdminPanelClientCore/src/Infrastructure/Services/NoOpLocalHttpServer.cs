using AdminPanel.Client.Core.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Runs none: this web program needs none.
/// </summary>
public class NoOpLocalHttpServer : ILocalHttpServer;
