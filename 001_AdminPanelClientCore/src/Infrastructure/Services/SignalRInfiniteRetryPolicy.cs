using Microsoft.AspNetCore.SignalR.Client;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Reconnects to the server's hub for as long as it takes: after 1, 2, 4, … seconds, at most 30.
/// </summary>
public class SignalRInfiniteRetryPolicy : IRetryPolicy
{
    public TimeSpan? NextRetryDelay(RetryContext retryContext) => TimeSpan.FromSeconds(Math.Min(Math.Pow(2, retryContext.PreviousRetryCount), 30));
}
