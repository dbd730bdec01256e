// Stand-in for Bit.Butil: the page's visibility changes and keyboard shortcuts, heard in the
// browser by wwwroot/butil.js and handed to .NET handlers.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Bit.Butil;

public enum VisibilityState { Visible, Hidden }

[Flags]
public enum ButilModifiers { None = 0, Ctrl = 1, Meta = 2 }

// A subscription in the browser; disposing it ends it.
public sealed class ButilSubscription(IJSObjectReference module, int id, IDisposable handler) : IAsyncDisposable
{
    public async ValueTask DisposeAsync()
    {
        try
        {
            await module.InvokeVoidAsync("unsubscribe", id);
        }
        finally
        {
            handler.Dispose();
        }
    }
}

// Receives what the browser heard.
internal sealed class ButilHandler(Action<string> handle)
{
    [JSInvokable]
    public void Invoke(string value) => handle(value);
}

public abstract class ButilService(IJSRuntime js)
{
    private Task<IJSObjectReference>? module;

    private protected async Task<ButilSubscription> SubscribeAsync(string identifier, Action<string> handle, params object?[] args)
    {
        var script = await (module ??= js.InvokeAsync<IJSObjectReference>("import", "./_content/Bit.Stubs/butil.js").AsTask());
        var handler = DotNetObjectReference.Create(new ButilHandler(handle));
        var id = await script.InvokeAsync<int>(identifier, [handler, .. args]);
        return new ButilSubscription(script, id, handler);
    }
}

public sealed class Document(IJSRuntime js) : ButilService(js)
{
    public Task<ButilSubscription> SubscribeVisibilityChange(Action<VisibilityState> handler)
        => SubscribeAsync("subscribeVisibility", state => handler(state == "hidden" ? VisibilityState.Hidden : VisibilityState.Visible));
}

public sealed class Keyboard(IJSRuntime js) : ButilService(js)
{
    // Calls the handler when the key with this code is pressed with exactly these modifiers.
    public Task<ButilSubscription> Subscribe(string code, Action handler, ButilModifiers modifiers, bool preventDefault, bool stopPropagation)
        => SubscribeAsync("subscribeKey", _ => handler(), code, modifiers.HasFlag(ButilModifiers.Ctrl), modifiers.HasFlag(ButilModifiers.Meta), preventDefault, stopPropagation);
}

public static class ButilServiceCollectionExtensions
{
    public static IServiceCollection AddBitButilServices(this IServiceCollection services)
        => services.AddScoped<Document>().AddScoped<Keyboard>();
}
