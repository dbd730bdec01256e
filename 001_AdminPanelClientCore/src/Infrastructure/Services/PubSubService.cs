namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Passes messages with a payload from publishers to the handlers subscribed to them. A persistent
/// message is also kept, so that later subscribers get its last payload when they subscribe.
/// </summary>
public class PubSubService(ILogger<PubSubService> logger)
{
    private readonly Dictionary<string, List<Func<object?, Task>>> handlers = [];
    private readonly Dictionary<string, object?> kept = [];

    public void Publish(string message, object? payload = null, bool persistent = false)
    {
        Func<object?, Task>[] subscribed;
        lock (handlers)
        {
            if (persistent)
            {
                kept[message] = payload;
            }
            subscribed = handlers.TryGetValue(message, out var list) ? [.. list] : [];
        }

        foreach (var handler in subscribed)
        {
            _ = DeliverAsync(message, handler, payload);
        }
    }

    /// <summary>
    /// Subscribes the handler to the message; the returned action unsubscribes it.
    /// </summary>
    public Action Subscribe(string message, Func<object?, Task> handler)
    {
        bool hasKept;
        object? payload;
        lock (handlers)
        {
            if (!handlers.TryGetValue(message, out var list))
            {
                handlers[message] = list = [];
            }
            list.Add(handler);
            hasKept = kept.TryGetValue(message, out payload);
        }

        if (hasKept)
        {
            _ = DeliverAsync(message, handler, payload);
        }

        return () =>
        {
            lock (handlers)
            {
                handlers[message].Remove(handler);
            }
        };
    }

    private async Task DeliverAsync(string message, Func<object?, Task> handler, object? payload)
    {
        try
        {
            await handler(payload);
        }
        catch (Exception exception)
        {
            logger.LogError(exception, "A handler of {Message} failed.", message);
        }
    }
}
