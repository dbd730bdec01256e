using Microsoft.JSInterop;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// The browser's storage: local storage for what persists, session storage for what lasts as long
/// as the tab.
/// </summary>
public class StorageService(IJSRuntime js)
{
    public async Task<string?> GetItem(string key)
        => await js.InvokeAsync<string?>("localStorage.getItem", key) ?? await js.InvokeAsync<string?>("sessionStorage.getItem", key);

    /// <summary>
    /// Keeps the value in one storage and drops it from the other; a null value removes it.
    /// </summary>
    public async Task SetItem(string key, string? value, bool persist)
    {
        var (keep, drop) = persist ? ("localStorage", "sessionStorage") : ("sessionStorage", "localStorage");
        await js.InvokeVoidAsync(drop + ".removeItem", key);
        if (value is null)
        {
            await js.InvokeVoidAsync(keep + ".removeItem", key);
        }
        else
        {
            await js.InvokeVoidAsync(keep + ".setItem", key, value);
        }
    }
}
