using Microsoft.AspNetCore.Components;

namespace Bit.BlazorUI;

// Stand-in base of the Bit.BlazorUI components: a CSS class and every other attribute given,
// passed on to the root element.
public abstract class BitComponentBase : ComponentBase
{
    [Parameter] public string? Class { get; set; }

    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object>? AdditionalAttributes { get; set; }
}
