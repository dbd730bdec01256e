using AdminPanel.Client.Core.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Keeps nothing: each render reads its state again.
/// </summary>
public class NoOpPrerenderStateService : IPrerenderStateService;
