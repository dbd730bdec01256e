using System.Globalization;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;

namespace Bit.Bortable;

/// <summary>
/// Coordinates the sorts of one render tree: the drag in progress, the composed
/// options and the JS module.
/// </summary>
internal sealed class BortableService : IAsyncDisposable, IDisposable
{
    /// <summary>
    /// Keyed weakly by provider, so a fallback coordination lives only as long as its provider and
    /// each provider gets at most one.
    /// </summary>
    private static readonly ConditionalWeakTable<IServiceProvider, BortableService> OwnCoordinators = new();

    private IJSRuntime _js;
    private IEnumerable<BortableConfiguration> _configurations;
    private BortableOptions _options;
    private Task<IJSObjectReference>? _import;
    private long _lastKey;
    private readonly string _keyPrefix;
    private int _lastDrag;
    private bool _disposed;
    public BortableService(IJSRuntime js, IEnumerable<BortableConfiguration> configurations)
    {
        _js = js;
        _configurations = configurations;
        // Eight hex digits of a fresh GUID keep keys from two coordinations apart even when their
        // counters match.
        _keyPrefix = Guid.NewGuid().ToString("N")[..8] + "-";
        Gate = new SemaphoreSlim(1, 1);
        Zones = new HashSet<IBortableZone>(ReferenceEqualityComparer.Instance);
    }
    // The registered coordination, or - when none is registered and the
    // Bit.Bortable.Unregistered switch is set - one of its own per service provider.
    internal static BortableService Of(IServiceProvider services)
    {
        ArgumentNullException.ThrowIfNull(services);
        if (services.GetService<BortableService>() is { } registered)
        {
            return registered;
        }
        if (!AppContext.TryGetSwitch("Bit.Bortable.Unregistered", out var unregistered) || !unregistered)
        {
            throw new InvalidOperationException("Bit.Bortable's services are not registered: call builder.Services.AddBitBortableServices() in Program.cs - in a Blazor Web App, in both the server and the client project. An app that cannot, as it lazy loads Bit.Bortable on WebAssembly, sets the Bit.Bortable.Unregistered runtime switch instead.");
        }
        // Built with no configurations, so its options are plain defaults.
        return OwnCoordinators.GetValue(services, scope =>
            new BortableService(scope.GetRequiredService<IJSRuntime>(), []));
    }

    // The registered configurations, applied in order to fresh options on first use.
    internal BortableOptions Options => _options ??= Build(_configurations);
    private static BortableOptions Build(IEnumerable<BortableConfiguration> configurations)
    {
        var options = new BortableOptions();
        foreach (var configuration in configurations)
        {
            configuration.Apply(options);
        }
        return options;
    }

    internal BortableDragContext? Context { get; set; }
    internal int Confirming { get; set; }
    // Keys are unique per coordination: a random prefix and a running counter.
    internal string NextKey() => _keyPrefix + (++_lastKey).ToString(CultureInfo.InvariantCulture);
    internal int NextDragId() => ++_lastDrag;
    internal BortableDragContext? ContextOf(int drag)
    {
        // A drag of zero matches whatever drag is current; a finished drag never matches, so late
        // calls for it get null.
        if (Context is not { } ctx || ctx.Finished || drag != 0 && ctx.Id != drag)
        {
            return null;
        }
        return ctx;
    }

    internal SemaphoreSlim Gate { get; }
    internal HashSet<IBortableZone> Zones { get; }
    // The module, imported once - concurrent callers share the import's task.
    // A cancelled import is retried up to three attempts; a disconnected or
    // finally cancelled one yields null.
    internal async Task<IJSObjectReference?> GetModuleAsync()
    {
        for (var attempt = 1; ; attempt++)
        {
            // Concurrent callers reuse the pending task instead of importing twice.
            var import = _import ??= _js.InvokeAsync<IJSObjectReference>("import", "./_content/Bit.Bortable/bit-bortable.js").AsTask();
            try
            {
                return await import;
            }
            catch (Exception e)
            {
                // Only clears the cached task if no other caller has already replaced it with a
                // newer attempt.
                if (_import == import)
                {
                    _import = null; // the attempt dies with it: the module can be imported later
                }
                // After disposal a cancellation is not retried, so the loop ends.
                if (e is TaskCanceledException && !_disposed && attempt < 3)
                {
                    continue; // import again
                }
                // A lost circuit or a third cancellation gives null rather than an exception; any
                // other failure propagates.
                if (e is JSDisconnectedException or TaskCanceledException)
                {
                    return null;
                }
                throw;
            }
        }
    }
    public async ValueTask DisposeAsync()
    {
        _disposed = true;
        var import = _import;
        _import = null;
        // A pending or failed import holds no module to release.
        if (import is null || !import.IsCompletedSuccessfully)
        {
            return; // the module was never requested (or never landed)
        }
        try
        {
            // The outer await cannot throw here because the task already completed successfully.
            await (await import).DisposeAsync();
        }
        catch (JSDisconnectedException) { } // the circuit is gone
        catch (ObjectDisposedException) { } // the runtime is mid-teardown
        catch (TaskCanceledException) { }
    }
    public void Dispose()
    {
        // Marks the service disposed and drops the cached import without releasing the module,
        // since that needs an async call.
        _disposed = true;
        _import = null;
    }
}
