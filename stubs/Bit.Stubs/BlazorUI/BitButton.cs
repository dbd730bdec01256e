using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace Bit.BlazorUI;

// Stand-in for Bit.BlazorUI's BitButton: a button, or a link when it has an address. It is busy
// while Loading, and with AutoLoading while its click handler runs.
public class BitButton : BitComponentBase
{
    private bool clicking;

    [Parameter] public string? AriaLabel { get; set; }
    [Parameter] public bool AutoLoading { get; set; }
    [Parameter] public BitButtonType? ButtonType { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }
    [Parameter] public BitColor? Color { get; set; }
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Href { get; set; }
    [Parameter] public string? IconName { get; set; }
    [Parameter] public bool IconOnly { get; set; }
    [Parameter] public BitPlacement? IconPlacement { get; set; }
    [Parameter] public bool Loading { get; set; }
    [Parameter] public EventCallback<bool> OnClick { get; set; }
    [Parameter] public BitLinkRels? Rel { get; set; }
    [Parameter] public BitSize? Size { get; set; }
    [Parameter] public string? Target { get; set; }
    [Parameter] public string? Title { get; set; }
    [Parameter] public BitVariant? Variant { get; set; }

    private bool Busy => Loading || clicking;

    private async Task Click()
    {
        clicking = AutoLoading;
        try
        {
            await OnClick.InvokeAsync(true);
        }
        finally
        {
            clicking = false;
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var link = Href is not null;
        var iconAfter = IconPlacement is BitPlacement.End or BitPlacement.Right;

        builder.OpenElement(0, link ? "a" : "button");
        builder.AddMultipleAttributes(1, AdditionalAttributes);
        builder.AddAttribute(2, "class", BitCss.Join("bit-btn", BitCss.Of("bit-btn-", Variant ?? BitVariant.Fill), BitCss.Of("bit-color-", Color), BitCss.Of("bit-size-", Size), IconOnly ? "bit-btn-icon-only" : null, Class));
        builder.AddAttribute(3, "title", Title);
        builder.AddAttribute(4, "aria-label", AriaLabel);
        if (link)
        {
            builder.AddAttribute(5, "href", Href);
            builder.AddAttribute(6, "target", Target);
            builder.AddAttribute(7, "rel", Rel?.HasFlag(BitLinkRels.NoOpener) == true ? "noopener" : null);
        }
        else
        {
            // This stub ignores ButtonType and always writes type button, whereas Bit.BlazorUI's
            // BitButton writes the type it is given (Button, Submit or Reset).
            builder.AddAttribute(8, "type", "button");
            builder.AddAttribute(9, "disabled", Disabled || Busy);
            builder.AddAttribute(10, "aria-busy", Busy ? "true" : null);
            builder.AddAttribute(11, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Click));
        }
        if (Busy)
        {
            builder.AddMarkupContent(12, "<span class=\"bit-btn-spinner\" aria-hidden=\"true\"></span>");
        }
        if (IconName is not null && !iconAfter)
        {
            builder.OpenComponent<BitIcon>(13);
            builder.AddComponentParameter(14, nameof(BitIcon.IconName), IconName);
            builder.CloseComponent();
        }
        builder.AddContent(15, ChildContent);
        if (IconName is not null && iconAfter)
        {
            builder.OpenComponent<BitIcon>(16);
            builder.AddComponentParameter(17, nameof(BitIcon.IconName), IconName);
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
