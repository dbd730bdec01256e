/*
 * Renders the content in Element if set, else h3–h6 by typography, span for Caption1 or p, adding
 * typography and color classes and inline styles only for centered text, no-wrap and semibold.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Bit.BlazorUI;

// Stand-in for Bit.BlazorUI's BitText: its content in a heading for the heading typographies, a
// span for captions, a paragraph otherwise, or in the element given.
public class BitText : BitComponentBase
{
    [Parameter] public BitTextAlign? Align { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public BitColor? Color { get; set; }
    [Parameter] public BitDir? Dir { get; set; }
    [Parameter] public string? Element { get; set; }
    [Parameter] public string? Id { get; set; }
    [Parameter] public bool NoWrap { get; set; }
    [Parameter] public BitTypography? Typography { get; set; }
    [Parameter] public BitFontWeight? Weight { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var element = Element ?? Typography switch
        {
            BitTypography.H3 => "h3",
            BitTypography.H4 => "h4",
            BitTypography.H5 => "h5",
            BitTypography.H6 => "h6",
            BitTypography.Caption1 => "span",
            _ => "p",
        };
        var style = string.Join(';', new[]
        {
            Align is BitTextAlign.Center ? "text-align:center" : null,
            NoWrap ? "white-space:nowrap;overflow:hidden;text-overflow:ellipsis" : null,
            Weight is BitFontWeight.Semibold ? "font-weight:600" : null,
        }.Where(part => part is not null));

        builder.OpenElement(0, element);
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "id", Id);
        builder.AddAttribute(3, "class", BitCss.Join("bit-text", BitCss.Of("bit-text-", Typography), BitCss.Of("bit-color-", Color), Class));
        builder.AddAttribute(4, "style", style.Length == 0 ? null : style);
        builder.AddAttribute(5, "dir", Dir?.ToString().ToLowerInvariant());
        builder.AddContent(6, ChildContent);
        builder.CloseElement();
    }
}
