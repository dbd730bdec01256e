using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Bit.BlazorUI;

// Stand-in for Bit.BlazorUI's BitStack: a flex box of its children, a column unless Horizontal.
public class BitStack : BitComponentBase
{
    [Parameter] public BitAlignment? Alignment { get; set; }
    [Parameter] public string? AriaLabel { get; set; }
    [Parameter] public bool AutoHeight { get; set; }
    [Parameter] public bool AutoSize { get; set; }
    [Parameter] public bool AutoWidth { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public string? Element { get; set; }
    [Parameter] public bool FitHeight { get; set; }
    [Parameter] public bool FitWidth { get; set; }
    [Parameter] public string? Gap { get; set; }
    [Parameter] public bool Grows { get; set; }
    [Parameter] public bool Horizontal { get; set; }
    [Parameter] public BitAlignment? HorizontalAlign { get; set; }
    [Parameter] public string? Padding { get; set; }
    [Parameter] public bool Shrinkable { get; set; }
    [Parameter] public BitAlignment? VerticalAlign { get; set; }
    [Parameter] public bool Wrap { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var main = Horizontal ? HorizontalAlign : VerticalAlign;
        var cross = Horizontal ? VerticalAlign : HorizontalAlign;
        var style = string.Join(';', new[]
        {
            "display:flex",
            Horizontal ? "flex-direction:row" : "flex-direction:column",
            Gap is null ? null : "gap:" + Gap,
            Padding is null ? null : "padding:" + Padding,
            Wrap ? "flex-wrap:wrap" : null,
            Grows ? "flex-grow:1" : null,
            Shrinkable ? "min-width:0;flex-shrink:1" : null,
            FitWidth || AutoWidth || AutoSize ? "width:auto" : null,
            FitHeight ? "height:100%" : AutoHeight || AutoSize ? "height:auto" : null,
            Css("justify-content", main ?? Alignment),
            Css("align-items", cross ?? Alignment),
        }.Where(part => part is not null));

        builder.OpenElement(0, Element ?? "div");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "class", BitCss.Join("bit-stack", Class));
        builder.AddAttribute(3, "style", style);
        builder.AddAttribute(4, "aria-label", AriaLabel);
        builder.AddContent(5, ChildContent);
        builder.CloseElement();
    }

    private static string? Css(string property, BitAlignment? alignment) => alignment switch
    {
        BitAlignment.Start => property + ":flex-start",
        BitAlignment.End => property + ":flex-end",
        BitAlignment.Center => property + ":center",
        BitAlignment.SpaceBetween => property + ":space-between",
        BitAlignment.Stretch => property + ":stretch",
        _ => null,
    };
}
