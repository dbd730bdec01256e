/*
 * Shows a product picture from the given source, with a bundled placeholder image given as the
 * fallback source. Alt text, width and class are passed through unchanged.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Bit.BlazorUI;

namespace AdminPanel.Client.Core.Components.Common;

public class ProductImage : ComponentBase
{
    /// <summary>
    /// Built only from nameof and literals, so it stays a compile-time constant. It resolves to the
    /// static asset path under _content/AdminPanel.Client.Core.
    /// </summary>
    public const string PlaceholderSrc = $"_content/{nameof(AdminPanel)}.{nameof(Client)}.{nameof(Core)}/images/car_placeholder.png";

    [Parameter] public string? Src { get; set; }
    [Parameter] public string? Alt { get; set; }
    [Parameter] public string? Width { get; set; }
    [Parameter] public string? Class { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitImage>(0);
        builder.AddComponentParameter(1, "Src", Src);
        builder.AddComponentParameter(2, "FallbackSrc", PlaceholderSrc);
        builder.AddComponentParameter(3, "Alt", Alt);
        builder.AddComponentParameter(4, "Width", Width);
        builder.AddComponentParameter(5, "Class", Class);
        builder.AddComponentParameter(6, "StartVisible", true);
        builder.CloseComponent();
    }
}
