namespace AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;

/// <summary>
/// Builds the chain of delegating handlers that every request to the server passes through, over
/// the given transport handler (or the platform's own when null).
/// </summary>
public delegate HttpMessageHandler HttpMessageHandlersChainFactory(HttpMessageHandler? transportHandler);
