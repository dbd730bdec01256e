using Microsoft.JSInterop;

namespace Bit.Bortable;

/// <summary>
/// Bridge object handed to the JS library: it forwards each callback (start, over, end, key, focus) to its zone.
/// </summary>
internal sealed class BortableBridge
{
    private readonly IBortableZone zone;

    public BortableBridge(IBortableZone zone) => this.zone = zone;

    /// <summary>
    /// Each JSInvokable method is called from JS by its method name, so renaming one breaks the
    /// library's calls.
    /// </summary>
    [JSInvokable]
    public Task<BortableStartResult> Start(string key, string input)
        => zone.StartAsync(key, input);

    [JSInvokable]
    public Task<int> Over(int index, int drag)
        => zone.OverAsync(index, drag);

    [JSInvokable]
    public Task<string> End(string how, int drag)
        => zone.EndAsync(how, drag);

    [JSInvokable]
    public Task<BortableKeyResult> Key(string key, string action, string list, int index, int drag)
        => zone.KeyAsync(key, action, list, index, drag);

    /// <summary>
    /// Focus returns nothing, so JS gets no result back.
    /// </summary>
    [JSInvokable]
    public void Focus(string key)
        => zone.Focus(key);
}
