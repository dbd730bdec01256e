namespace AdminPanel.Client.Core.Infrastructure.Services.Contracts;

/// <summary>
/// Keeps state from prerendering for the interactive render.
/// </summary>
public interface IPrerenderStateService;
