using Microsoft.AspNetCore.Components;

namespace Bit.BlazorUI;

// Stand-in base of Bit.BlazorUI's text fields: the value, bound two-way, is taken on every
// keystroke when Immediate (once DebounceTime milliseconds pass without another), else when the
// field changes.
public abstract class BitInputBase<TValue> : BitComponentBase
{
    private CancellationTokenSource? debounce;

    protected ElementReference Input;

    [Parameter] public string? AriaLabel { get; set; }
    [Parameter] public int DebounceTime { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public bool Immediate { get; set; }
    [Parameter] public string? Placeholder { get; set; }
    [Parameter] public TValue? Value { get; set; }
    [Parameter] public EventCallback<TValue?> ValueChanged { get; set; }

    public ValueTask FocusAsync() => Input.FocusAsync();

    protected Task Typed(ChangeEventArgs e) => Immediate ? TakeAsync(e.Value?.ToString(), DebounceTime) : Task.CompletedTask;

    protected Task Changed(ChangeEventArgs e) => Immediate ? Task.CompletedTask : TakeAsync(e.Value?.ToString(), 0);

    protected async Task TakeAsync(string? text, int delay)
    {
        debounce?.Cancel();
        if (delay > 0)
        {
            var wait = debounce = new CancellationTokenSource();
            try
            {
                await Task.Delay(delay, wait.Token);
            }
            catch (TaskCanceledException)
            {
                return; // a later keystroke takes over
            }
        }

        if (!TryParse(text, out var value))
        {
            return;
        }

        Value = value;
        await ValueChanged.InvokeAsync(value);
        await OnTakenAsync(value);
    }

    protected abstract bool TryParse(string? text, out TValue? value);

    protected virtual Task OnTakenAsync(TValue? value) => Task.CompletedTask;
}
