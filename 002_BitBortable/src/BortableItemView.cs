using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace Bit.Bortable;

/// <summary>
/// Internal renderer that renders one item through its template. It skips re-rendering unless the item, the template
/// or the version changed since the last render.
/// </summary>
internal sealed class BortableItemView<TItem> : ComponentBase
{
    /// <summary>
    /// Default equality: for reference types without an Equals override this is identity, so an
    /// item mutated in place re-renders only when Version changes.
    /// </summary>
    private static readonly EqualityComparer<TItem> Comparer = EqualityComparer<TItem>.Default;

    /// <summary>
    /// Forces the first render even when Item, Template and Version all equal these fields'
    /// defaults.
    /// </summary>
    private bool _rendered;
    private TItem? _renderedItem;
    private RenderFragment<TItem>? _renderedTemplate;
    private int _renderedVersion;

    [Parameter] public TItem Item { get; set; } = default!;

    [Parameter] public RenderFragment<TItem>? Template { get; set; }

    [Parameter] public int Version { get; set; }

    protected override bool ShouldRender()
        => !_rendered
        || !Comparer.Equals(_renderedItem, Item)
        || !ReferenceEquals(_renderedTemplate, Template)
        || _renderedVersion != Version;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        _rendered = true;
        _renderedItem = Item;
        _renderedTemplate = Template;
        _renderedVersion = Version;
        if (Template is not null)
        {
            builder.AddContent(0, Template(Item));
        }
    }
}
