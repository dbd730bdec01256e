/*
 * Renders a full-size card with a monogram, the name and version, and an environment tag, then a
 * grid of label and value rows, then an optional info message. BuildRenderTree cascades a text
 * direction and hands BuildCard down as a fragment, which hands down BuildContent, and so on
 * through BuildHeader and BuildInfoGrid. Device and process rows appear only for non-blank
 * parameters. Build rows come from assembly metadata read once per process into static fields.
 * Every raw element gets the same scope attribute so that scoped stylesheet rules match it.
 */
using System;
using System.Linq;
using System.Reflection;
using Bit.BlazorUI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AdminPanel.Client.Core.Components.Common;

public class AppInfoCard : AppComponentBase
{
    /// <summary>
    /// The attribute is added without a value to every raw element this class emits; markup
    /// rendered by library components does not receive it.
    /// </summary>
    private const string CssScope = "b-mos0xruf9y";

    [Parameter, EditorRequired] public string AppName { get; set; } = default!;
    [Parameter, EditorRequired] public string AppVersion { get; set; } = default!;
    [Parameter] public string? Platform { get; set; }
    [Parameter, EditorRequired] public string Environment { get; set; } = default!;
    [Parameter] public string? ProcessId { get; set; }
    [Parameter] public string? WebView { get; set; }
    [Parameter] public string? Oem { get; set; }
    [Parameter] public string? Signer { get; set; }
    [Parameter] public RenderFragment? Note { get; set; }

    /// <summary>
    /// The <c>AssemblyMetadata</c> values baked into the build, used to link the source repository,
    /// the build run that compiled the binary, and its build attestations.
    /// </summary>
    private static readonly string? repositoryUrl = Metadata("SourceRepositoryUrl");
    /// <summary>
    /// Static initializers run once per type, so these values are fixed for the life of the
    /// process; each is null when its key is absent or its value has zero length.
    /// </summary>
    private static readonly string? commit = Metadata("SourceCommit");
    private static readonly string? buildRunUrl = Metadata("BuildRunUrl");
    private static readonly string? attestationsUrl = Metadata("BuildAttestationsUrl");

    /// <summary>
    /// Keys are compared with ordinal, case-sensitive equality and the first match wins; the
    /// property pattern folds both a missing attribute and a zero-length value into null, so
    /// callers only ever test for null.
    /// </summary>
    private static string? Metadata(string key)
        => typeof(AppInfoCard).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
            .FirstOrDefault(a => a.Key == key)?.Value is { Length: > 0 } value ? value : null;

    /// <summary>
    /// Takes one UTF-16 character of the trimmed name, uppercased culture-invariantly; "  admin"
    /// gives "A", and null or whitespace-only gives "?".
    /// </summary>
    private string Monogram => string.IsNullOrWhiteSpace(AppName) ? "?" : AppName.Trim()[..1].ToUpperInvariant();

    /// <summary>
    /// The match ignores case: "PROD" gives Success and "Staging" gives Info; a null Environment
    /// yields null through ?. and also lands on Info.
    /// </summary>
    private BitColor EnvironmentColor => Environment?.ToLowerInvariant() switch
    {
        "production" or "prod" => BitColor.Success,
        "development" or "dev" => BitColor.Warning,
        _ => BitColor.Info,
    };

    /// <summary>
    /// Every Bit component inside that reads the cascaded BitDir receives left-to-right.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<BitDir>>(0);
        builder.AddComponentParameter(1, "Value", BitDir.Ltr);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)BuildCard);
        builder.CloseComponent();
    }

    private void BuildCard(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitCard>(0);
        builder.AddComponentParameter(1, "FullSize", true);
        builder.AddComponentParameter(2, "Class", "app-info-card");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)BuildContent);
        builder.CloseComponent();
    }

    private void BuildContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitStack>(0);
        builder.AddComponentParameter(1, "Gap", "1rem");
        // This lambda runs later against the child component's own render tree, so its sequence
        // numbers start again at 0.
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(stack =>
        {
            stack.OpenComponent<BitStack>(0);
            stack.AddComponentParameter(1, "Horizontal", true);
            stack.AddComponentParameter(2, "VerticalAlign", (BitAlignment?)BitAlignment.Center);
            stack.AddComponentParameter(3, "Gap", "0.85rem");
            stack.AddComponentParameter(4, "Wrap", true);
            stack.AddComponentParameter(5, "ChildContent", (RenderFragment)BuildHeader);
            stack.CloseComponent();

            stack.OpenComponent<BitSeparator>(6);
            stack.CloseComponent();

            stack.OpenElement(7, "div");
            stack.AddAttribute(8, "class", "info-grid");
            stack.AddAttribute(9, CssScope);
            // The region gives BuildInfoGrid a separate sequence space, so its numbers 0–7 cannot
            // collide with 7–15 used here.
            stack.OpenRegion(10);
            BuildInfoGrid(stack);
            stack.CloseRegion();
            stack.CloseElement();

            // Sequence numbers 11–15 stay the same whether or not the message is rendered, so the
            // diff can match frames when Note is added or removed between renders.
            if (Note is not null)
            {
                stack.OpenComponent<BitMessage>(11);
                stack.AddComponentParameter(12, "Color", (BitColor?)BitColor.Info);
                stack.AddComponentParameter(13, "Multiline", true);
                stack.AddComponentParameter(14, "Class", "app-info-note");
                stack.AddComponentParameter(15, "ChildContent", Note);
                stack.CloseComponent();
            }
        }));
        builder.CloseComponent();
    }

    private void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "app-monogram");
        builder.AddAttribute(2, CssScope);
        builder.AddContent(3, Monogram);
        builder.CloseElement();

        builder.OpenComponent<BitStack>(4);
        builder.AddComponentParameter(5, "Gap", "0");
        builder.AddComponentParameter(6, "Grows", true);
        builder.AddComponentParameter(7, "ChildContent", (RenderFragment)(titles =>
        {
            titles.OpenComponent<BitText>(0);
            titles.AddComponentParameter(1, "Typography", (BitTypography?)BitTypography.H5);
            titles.AddComponentParameter(2, "ChildContent", (RenderFragment)(text => text.AddContent(0, AppName)));
            titles.CloseComponent();

            titles.OpenComponent<BitText>(3);
            titles.AddComponentParameter(4, "Class", "app-latin-digits");
            titles.AddComponentParameter(5, "Typography", (BitTypography?)BitTypography.Body2);
            titles.AddComponentParameter(6, "Color", (BitColor?)BitColor.SecondaryForeground);
            titles.AddComponentParameter(7, "ChildContent", (RenderFragment)(text =>
            {
                // The two content frames render together as, for example, "Version 2.4.1".
                text.AddContent(0, "Version ");
                text.AddContent(1, AppVersion);
            }));
            titles.CloseComponent();
        }));
        builder.CloseComponent();

        builder.OpenComponent<BitTag>(8);
        // The tag shows the Environment text exactly as given; only its color is normalized
        // through EnvironmentColor.
        builder.AddComponentParameter(9, "Text", Environment);
        builder.AddComponentParameter(10, "Size", (BitSize?)BitSize.Small);
        builder.AddComponentParameter(11, "Variant", (BitVariant?)BitVariant.Outline);
        builder.AddComponentParameter(12, "Color", (BitColor?)EnvironmentColor);
        builder.CloseComponent();
    }

    private void BuildInfoGrid(RenderTreeBuilder builder)
    {
        // Each row keeps a fixed sequence number, so a row that appears or disappears between
        // renders does not shift the identity of the others.
        if (!string.IsNullOrWhiteSpace(Platform))
            AddInfoItem(builder, 0, "Operating system", TextValue(Platform));

        if (!string.IsNullOrWhiteSpace(WebView))
            AddInfoItem(builder, 1, "Web view", TextValue(WebView));

        if (!string.IsNullOrWhiteSpace(Oem))
            AddInfoItem(builder, 2, "Manufacturer", TextValue(Oem));

        if (!string.IsNullOrWhiteSpace(ProcessId))
            AddInfoItem(builder, 3, "Process ID", TextValue(ProcessId));

        if (!string.IsNullOrWhiteSpace(Signer))
            AddInfoItem(builder, 4, "Signed by", TextValue(Signer));

        // All three values must be present before any build row is shown; the attestations row
        // also needs its own URL.
        if (repositoryUrl != null && commit != null && buildRunUrl != null)
        {
            AddInfoItem(builder, 5, "Built by", LinkValue(buildRunUrl, "GitHub Actions"));
            // The label is the first seven characters of the commit, so "a1b2c3d4e5" shows as
            // "a1b2c3d"; Math.Min keeps a shorter commit whole instead of throwing.
            AddInfoItem(builder, 6, "Source", LinkValue(repositoryUrl + "/tree/" + commit, commit[..Math.Min(7, commit.Length)]));

            if (attestationsUrl != null)
                AddInfoItem(builder, 7, "Verify", LinkValue(attestationsUrl, "Build attestations"));
        }
    }

    private static void AddInfoItem(RenderTreeBuilder builder, int sequence, string label, RenderFragment value)
    {
        // The caller's sequence number identifies the row, and the region lets the fixed inner
        // numbers 0–10 repeat for every row without clashing.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "info-item");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "span");
        builder.AddAttribute(4, "class", "info-label");
        builder.AddAttribute(5, CssScope);
        builder.AddContent(6, label);
        builder.CloseElement();
        builder.OpenElement(7, "span");
        builder.AddAttribute(8, "class", "info-value");
        builder.AddAttribute(9, CssScope);
        builder.AddContent(10, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The value is captured when the fragment is built and is written only when the fragment runs.
    /// </summary>
    private static RenderFragment TextValue(string? value) => builder => builder.AddContent(0, value);

    /// <summary>
    /// The link opens in a new browsing context through the "_blank" target, and the href and text
    /// are captured for when the fragment renders.
    /// </summary>
    private static RenderFragment LinkValue(string href, string text) => builder =>
    {
        builder.OpenComponent<BitLink>(0);
        builder.AddComponentParameter(1, "Href", href);
        builder.AddComponentParameter(2, "Target", "_blank");
        builder.AddComponentParameter(3, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
    };
}
