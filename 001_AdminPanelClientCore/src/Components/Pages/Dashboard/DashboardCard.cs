/*
 * Draws a dashboard card by building its render tree by hand. A full-size BitCard holds a vertical
 * stack: first a header row, then either a busy region or the caller's content. Every render reads
 * the parameters afresh and keeps no state between renders, so the card always matches what the
 * parent passed last. IsLoading alone decides which body appears.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Bit.BlazorUI;

namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

/// <summary>
/// A consistent card shell for the dashboard. The title and subtitle stack
/// inside one column. Placeholder replaces the default shimmer while the
/// card's data section is still loading.
/// </summary>
public class DashboardCard : AppComponentBase
{
    /// <summary>
    /// EditorRequired only makes tooling warn when a caller leaves Title out; at run time the
    /// default! initializer leaves it null.
    /// </summary>
    [Parameter][EditorRequired] public string Title { get; set; } = default!;
    [Parameter] public string? Subtitle { get; set; }
    [Parameter] public RenderFragment? Actions { get; set; }
    [Parameter] public bool IsLoading { get; set; }
    [Parameter] public RenderFragment? Placeholder { get; set; }
    [Parameter] public RenderFragment? ChildContent { get; set; }

    /// <summary>
    /// Each sequence number is a fixed literal tied to one call site, so Blazor's diff can pair
    /// frames across renders. The loading and content branches use separate numbers, so switching
    /// between them swaps one subtree for the other.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitCard>(0);
        builder.AddComponentParameter(1, "FullSize", true);
        builder.AddComponentParameter(2, "MinHeight", "100%");
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(cardBuilder =>
        {
            cardBuilder.OpenComponent<BitStack>(4);
            cardBuilder.AddComponentParameter(5, "Gap", "1rem");
            cardBuilder.AddComponentParameter(6, "FitHeight", true);
            cardBuilder.AddComponentParameter(7, "HorizontalAlign", (BitAlignment?)BitAlignment.Stretch);
            cardBuilder.AddAttribute(8, "ChildContent", (RenderFragment)(bodyBuilder =>
            {
                bodyBuilder.OpenComponent<BitStack>(9);
                bodyBuilder.AddComponentParameter(10, "Horizontal", true);
                bodyBuilder.AddComponentParameter(11, "AutoHeight", true);
                bodyBuilder.AddComponentParameter(12, "VerticalAlign", (BitAlignment?)BitAlignment.Start);
                // SpaceBetween pushes the title column to the start of the row and whatever
                // Actions renders to the far end.
                bodyBuilder.AddComponentParameter(13, "HorizontalAlign", (BitAlignment?)BitAlignment.SpaceBetween);
                bodyBuilder.AddAttribute(14, "ChildContent", (RenderFragment)(headerBuilder =>
                {
                    headerBuilder.OpenComponent<BitStack>(15);
                    headerBuilder.AddComponentParameter(16, "Gap", "0.125rem");
                    headerBuilder.AddComponentParameter(17, "AutoWidth", true);
                    headerBuilder.AddAttribute(18, "ChildContent", (RenderFragment)(titleBuilder =>
                    {
                        titleBuilder.OpenComponent<BitText>(19);
                        titleBuilder.AddComponentParameter(20, "Typography", (BitTypography?)BitTypography.Subtitle1);
                        titleBuilder.AddComponentParameter(21, "Element", "h2");
                        titleBuilder.AddComponentParameter(22, "Weight", (BitFontWeight?)BitFontWeight.Semibold);
                        titleBuilder.AddAttribute(23, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(24, Title)));
                        titleBuilder.CloseComponent();

                        // Only a null Subtitle leaves out the second line; an empty string still
                        // renders an empty BitText.
                        if (Subtitle is not null)
                        {
                            titleBuilder.OpenComponent<BitText>(25);
                            titleBuilder.AddComponentParameter(26, "Typography", (BitTypography?)BitTypography.Body2);
                            titleBuilder.AddComponentParameter(27, "Color", (BitColor?)BitColor.SecondaryForeground);
                            titleBuilder.AddAttribute(28, "ChildContent", (RenderFragment)(textBuilder => textBuilder.AddContent(29, Subtitle)));
                            titleBuilder.CloseComponent();
                        }
                    }));
                    headerBuilder.CloseComponent();
                    // This whitespace separates the title column from Actions. When Actions is
                    // null, AddContent adds nothing, so the title column sits alone in the row.
                    headerBuilder.AddMarkupContent(30, "\n            ");
                    headerBuilder.AddContent(31, Actions);
                }));
                bodyBuilder.CloseComponent();

                // ChildContent is left out of the tree while loading, so components inside it are
                // removed and later built again, losing any state they held.
                if (IsLoading)
                {
                    bodyBuilder.OpenElement(32, "div");
                    bodyBuilder.AddAttribute(33, "aria-busy", "true");
                    // The cast turns the localizer's result into plain text, giving the busy
                    // region a translated label.
                    bodyBuilder.AddAttribute(34, "aria-label", (string)Localizer["Loading"]);
                    if (Placeholder is not null)
                    {
                        bodyBuilder.AddContent(35, Placeholder);
                    }
                    else
                    {
                        bodyBuilder.OpenComponent<BitShimmer>(36);
                        bodyBuilder.AddComponentParameter(37, "Width", "100%");
                        // The fallback shimmer fills the card's width at a fixed 12rem height.
                        bodyBuilder.AddComponentParameter(38, "Height", "12rem");
                        bodyBuilder.CloseComponent();
                    }
                    bodyBuilder.CloseElement();
                }
                else
                {
                    // A null ChildContent renders nothing, leaving only the header.
                    bodyBuilder.AddContent(39, ChildContent);
                }
            }));
            cardBuilder.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
