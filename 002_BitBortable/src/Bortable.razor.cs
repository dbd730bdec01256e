using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.JSInterop;

namespace Bit.Bortable;

/// <summary>
/// One list participating in the Bortable drag-and-drop group. Every list that shares a <see cref="Group"/> can
/// give items to, and take items from, every other one — which is all multi-list drag-and-drop takes.
/// </summary>
/// <typeparam name="TItem">The item type of the list.</typeparam>
public partial class Bortable<TItem> : ComponentBase, IBortableZone, IHandleEvent, IAsyncDisposable
{
    private ElementReference _listElement;
    private IJSObjectReference? _module;
    private DotNetObjectReference<BortableBridge>? _bridge;
    private BortableJsOptions? _appliedOptions;
    private string? _activeKey;
    private IReadOnlyCollection<TItem>? _publishedSelection;
    // Which comparison the selection instances and the item keys were built with; a change rebuilds both.
    private Identity _identity = Identity.Default;
    private HashSet<TItem> _selected = new(Identity.Default);
    // Interned item keys: the same item always gets the same key.
    private Dictionary<object, string> _keyOf = new(new ItemComparer(Identity.Default));
    private readonly Dictionary<string, TItem> _itemOf = new(StringComparer.Ordinal);
    private Anchor? _anchor;
    private bool _selectionChanged;
    private int _parametersVersion;
    private bool _defaultsApplied;
    private bool _playFlipOnRender;
    private bool _disposed;
    // A failed import is retried on the next render.
    private bool _importFailed;
    private BortableService? _service;

    private const int Changed = 1;
    private const int Unchanged = 0;
    private const int Refused = -1;

    private static readonly EqualityComparer<TItem> Comparer = EqualityComparer<TItem>.Default;
    private static readonly BortableKeyResult NotDragging = new BortableKeyResult { Dragging = false };

    [Inject] private IServiceProvider Services { get; set; } = default!;
    private BortableService Service => _service ??= BortableService.Of(Services);

    /// <summary>The items shown by this list. Mutated in place as items are dragged in and out.</summary>
    [Parameter] public IList<TItem>? Items { get; set; }
    /// <summary>Two-way binding companion of <see cref="Items"/>, raised after the list changed.</summary>
    [Parameter] public EventCallback<IList<TItem>> ItemsChanged { get; set; }
    /// <summary>The template of one item.</summary>
    [Parameter] public RenderFragment<TItem>? ItemTemplate { get; set; }
    /// <summary>The key of an item. By default items are compared by reference, so duplicates work and identity is never guessed.</summary>
    [Parameter] public Func<TItem, object?>? ItemKey { get; set; }
    /// <summary>Content rendered after the items, inside the list.</summary>
    [Parameter] public RenderFragment? ChildContent { get; set; }
    /// <summary>
    /// Give every item its own <c>DynamicComponent</c>, keyed and parameterized with the item, instead of
    /// rendering <see cref="ItemTemplate"/> inline. Inline rendering keeps one render tree over the whole list,
    /// so a second rendering of the same items' DOM (a ghost clone, or the page cloning the rendered tree) resets
    /// the shared tree's diff baseline and every item is re-created on the next re-render. Isolation restores
    /// Blazor's normal per-component diffing, which keyed-list reconciliation (for example MudBlazor's
    /// <c>ActivatableKeyedList</c>) depends on; inline rendering with unique keys still re-creates the items.
    /// </summary>
    [Parameter] public bool IsolateItems { get; set; }
    /// <summary>Lists only move items between each other when they share a group. Null is a group of its own.</summary>
    [Parameter] public string? Group { get; set; }
    /// <summary>
    /// Additional groups of lists this list accepts items from, even across differing groups. Unlike
    /// <see cref="Group"/> this is not symmetric: a zone listing another group accepts that group's items
    /// without that group accepting its items back. Comparison is ordinal.
    /// </summary>
    [Parameter] public IReadOnlyCollection<string>? PutGroups { get; set; }
    /// <summary>What happens to an item when it reaches another list.</summary>
    [Parameter] public BortablePull Pull { get; set; }
    /// <summary>May these items be dropped here? Return false to refuse a move; refused items return to their place.</summary>
    [Parameter] public Func<BortableEventArgs<TItem>, bool>? CanDrop { get; set; }
    /// <summary>The most items this list accepts when other lists drag items in. Null sets no limit.</summary>
    [Parameter] public int? MaxItems { get; set; }
    /// <summary>The fewest items this list must always hold: items cannot be dragged out of a list already at this size. Null sets no limit.</summary>
    [Parameter] public int? MinItems { get; set; }
    /// <summary>
    /// An asynchronous confirmation for a move into this list, consulted after <see cref="CanDrop"/> admitted
    /// it: for example a dialog asking whether the item belongs here. Return false to refuse it, or throw to let
    /// the error be handled; a refused or failed move returns the item to its place. Without a handler, moves into
    /// this list are accepted.
    /// </summary>
    [Parameter] public Func<BortableEventArgs<TItem>, Task<bool>>? ConfirmDrop { get; set; }
    /// <summary>
    /// When a drag started in this list is released outside any list, return the item to where it started.
    /// Default leaves it where the drag last placed it.
    /// </summary>
    [Parameter] public bool RevertOnSpill { get; set; }
    /// <summary>When swapping, also swap when the dragged item is the one whose overlap the swap measures. Sortable.js <c>invertSwap</c>.</summary>
    [Parameter] public bool InvertSwap { get; set; }
    /// <summary>The overlap, as a fraction of the measured item's size, past which an <c>InvertSwap</c> swap happens. Lower swaps earlier. Default 0.</summary>
    [Parameter] public double InvertedSwapThreshold { get; set; }
    /// <summary>The direction the items flow in. Automatic follows the rendered layout.</summary>
    [Parameter] public BortableDirection Direction { get; set; }
    /// <summary>A disabled list neither gives nor takes items.</summary>
    [Parameter] public bool Disabled { get; set; }
    /// <summary>Drag only by handles beneath items: a CSS selector such as <c>.drag-handle</c>. Empty drags by the item itself.</summary>
    [Parameter] public string? Handle { get; set; }
    /// <summary>Items for which this returns true cannot be dragged. Sortable.js <c>filter</c>.</summary>
    [Parameter] public Func<TItem, bool>? Filter { get; set; }
    /// <summary>
    /// How a clone is made of an item when it is dragged from a list that pulls by cloning. The default calls
    /// <see cref="ICloneable.Clone"/> when the item implements it and uses the item as it is otherwise, so a
    /// copy shares whatever reference it holds: give the item a <c>Clone</c> that copies deeply when that matters.
    /// </summary>
    [Parameter] public Func<TItem, TItem>? Clone { get; set; }
    /// <summary>CSS classes on the list itself.</summary>
    [Parameter] public string? Class { get; set; }
    /// <summary>Inline CSS on the list itself.</summary>
    [Parameter] public string? Style { get; set; }
    /// <summary>CSS classes applied to every rendered item, in addition to the class the items are dragged with.</summary>
    [Parameter] public string? ItemClass { get; set; }
    /// <summary>
    /// A per-item CSS class, evaluated when the item is rendered; the classes of <see cref="GhostClass"/>,
    /// <see cref="ChosenClass"/>, <see cref="SwapClass"/>, <see cref="SelectedClass"/>, the filtered marker and
    /// the placeholder follow it.
    /// </summary>
    [Parameter] public Func<TItem, string?>? ItemClassSelector { get; set; }
    /// <summary>
    /// Swap mode: hovering an item in this list trades the dragged item's place with that item instead of
    /// inserting the dragged item there. Sortable.js <c>swap</c>.
    /// </summary>
    [Parameter] public bool Swap { get; set; }
    /// <summary>Lets several items of this list be selected and dragged together with <c>ctrl</c>/<c>shift</c> clicks. Sortable.js <c>multiDrag</c>.</summary>
    [Parameter] public bool MultiDrag { get; set; }
    /// <summary>The selected items of this list; only used while <see cref="MultiDrag"/> is on.</summary>
    [Parameter] public IReadOnlyCollection<TItem>? SelectedItems { get; set; }
    /// <summary>Two-way binding companion of <see cref="SelectedItems"/>.</summary>
    [Parameter] public EventCallback<IReadOnlyCollection<TItem>> SelectedItemsChanged { get; set; }
    /// <summary>A press must last this long before a drag starts. Sortable.js <c>delay</c>.</summary>
    [Parameter] public int Delay { get; set; }
    /// <summary>How long, in milliseconds, a touch must be held before it starts a drag.</summary>
    [Parameter] public int TouchDelay { get; set; } = 200;
    /// <summary>How far the pointer may drift during a delay and still start a drag.</summary>
    [Parameter] public int DelayTolerance { get; set; } = 5;

    /// <summary>The class of the element fixed to the cursor while dragging.</summary>
    [Parameter] public string DragClass { get; set; } = "bit-bortable-drag";
    /// <summary>Scroll the page and scrollable ancestors while the pointer nears the browser edge. Sortable.js <c>scroll</c>.</summary>
    [Parameter] public bool Scroll { get; set; } = true;
    /// <summary>Distance in pixels from the browser edge at which scrolling starts. Sortable.js <c>scrollSensitivity</c>.</summary>
    [Parameter] public int ScrollSensitivity { get; set; } = 40;

    /// <summary>Pixels per animation frame the browser travels while scrolling. Sortable.js <c>scrollSpeed</c>.</summary>
    [Parameter] public int ScrollSpeed { get; set; } = 16;

    /// <summary>Lets items be picked up, moved and dropped with the keyboard.</summary>
    [Parameter] public bool Keyboard { get; set; } = true;

    /// <summary>Force the pointer engine even for native drops. Matches Sortable.js <c>forceFallback</c>.</summary>
    [Parameter] public bool ForceFallback { get; set; }

    /// <summary>The element id of the list. Generated when not set; <see cref="MoveToAsync"/> addresses lists by it.</summary>
    [Parameter] public string Id { get; set; } = $"bit-bortable-{Guid.NewGuid():N}";

    /// <summary>Allow items to be dropped into this list at all.</summary>
    [Parameter] public bool Put { get; set; } = true;

    /// <summary>Allow reordering inside this list.</summary>
    [Parameter] public bool Sort { get; set; } = true;

    /// <summary>How far, as a fraction of an item, the dragged item must move over another before they switch places.</summary>
    [Parameter] public double SwapThreshold { get; set; } = 1.0;

    /// <summary>Animation duration in milliseconds. 0 disables the animation.</summary>
    [Parameter] public int Animation { get; set; } = 150;

    /// <summary>CSS class of the item that stays behind in its list, waiting for a drag destination.</summary>
    [Parameter] public string GhostClass { get; set; } = "bit-bortable-ghost";

    /// <summary>CSS class of the item the pointer is holding.</summary>
    [Parameter] public string ChosenClass { get; set; } = "bit-bortable-chosen";

    /// <summary>CSS class of the item the held item would trade places with while <see cref="Swap"/> is on.</summary>
    [Parameter] public string SwapClass { get; set; } = "bit-bortable-swap-highlight";

    /// <summary>CSS class of a selected item while <see cref="MultiDrag"/> is on.</summary>
    [Parameter] public string SelectedClass { get; set; } = "bit-bortable-selected";
    /// <summary>Screen-reader label of this list, also used to name it in announcements.</summary>
    [Parameter] public string? AriaLabel { get; set; }
    /// <summary>A readable name for an item, used in announcements. Without it, an item is announced with its <c>ToString</c>.</summary>
    [Parameter] public Func<TItem, string?>? ItemLabel { get; set; }
    [Parameter] public BortableMessages? Messages { get; set; }
    [Parameter(CaptureUnmatchedValues = true)] public IReadOnlyDictionary<string, object> AdditionalAttributes { get; set; } = default!;

    /// <summary>Raised in this list when one of its items is picked up.</summary>
    [Parameter] public EventCallback<BortableEventArgs<TItem>> OnStart { get; set; }
    /// <summary>Raised in the list a drag started in when the drag ends, whether it moved anything or not.</summary>
    [Parameter] public EventCallback<BortableEventArgs<TItem>> OnEnd { get; set; }
    /// <summary>Raised in the list a drag started in after the item left it for another list. A clone — <see cref="BortableEventArgs{TItem}.IsClone"/> — raises nothing, since its source keeps the original.</summary>
    [Parameter] public EventCallback<BortableEventArgs<TItem>> OnRemove { get; set; }
    /// <summary>Raised in a list after an item from another list was dropped into it.</summary>
    [Parameter] public EventCallback<BortableEventArgs<TItem>> OnAdd { get; set; }
    /// <summary>Raised in a list after its items were reordered within it.</summary>
    [Parameter] public EventCallback<BortableEventArgs<TItem>> OnUpdate { get; set; }
    /// <summary>Raised in every list whose items changed after a drop: after an <see cref="OnUpdate"/>, and in both lists of a move between lists.</summary>
    [Parameter] public EventCallback<BortableEventArgs<TItem>> OnSort { get; set; }
    /// <summary>Raised while an item is dragged, whenever the position it would be dropped at changes.</summary>
    [Parameter] public EventCallback<BortableEventArgs<TItem>> OnChange { get; set; }

    /// <inheritdoc />
    public override Task SetParametersAsync(ParameterView parameters)
    {
        // Before the parameters are assigned, so a list that sets its own value keeps it.
        if (!_defaultsApplied)
        {
            // The flag is set first so the defaults are applied only once, before the first
            // parameters.
            _defaultsApplied = true;
            Service.Options.ApplyTo(this);
        }

        return base.SetParametersAsync(parameters);
    }

    /// <inheritdoc />
    protected override void OnInitialized()
    {
        // The list registers with the shared service so other lists can see it as a drop target.
        Service.Zones.Add(this);
    }

    /// <inheritdoc />
    protected override void OnParametersSet()
    {
        // The version is handed to isolated item views so each one renders again after new
        // parameters.
        _parametersVersion++;

        // A key lambda written inline arrives as a new delegate on every render: the same method keeps the
        // comparison and only takes the new delegate.
        var itemKey = ItemKey;
        // The same method behind a new delegate keeps the current comparison; a method comparison
        // sees two lambdas with equal bodies as different.
        if (itemKey is not null && _identity.Key is { } currentKey && itemKey.Method == currentKey.Method)
        {
            _identity.Key = itemKey;
        }
        // A different key function rebuilds the selection and the key cache, which must compare the same way.
        else if (ItemKey != _identity.Key)
        {
            _identity = ItemKey is null ? Identity.Default : new Identity(ItemKey);
            // The selection and key cache are rebuilt with the new comparison, carrying over their
            // entries; entries that now compare equal collapse into one.
            _selected = new HashSet<TItem>(_selected, _identity);
            var keys = new Dictionary<object, string>(new ItemComparer(_identity));
            foreach (var (item, key) in _keyOf)
            {
                keys[item] = key;
            }
            _keyOf = keys;
        }

        if (MultiDrag)
        {
            var selection = SelectedItems;
            // A new selection instance from the parent replaces the internal one; the same
            // instance returned back is ignored, so internal changes are not undone.
            if (selection is not null && !ReferenceEquals(selection, _publishedSelection))
            {
                _publishedSelection = selection;
                _selected.Clear();
                foreach (var item in selection)
                {
                    // Items that cannot be dragged are never selected, even when the parent passes
                    // them.
                    if (CanDrag(item))
                    {
                        _selected.Add(item);
                    }
                }
            }
        }

        if (_selected.Count > 0)
        {
            var items = Items;
            // A list without multi-drag or without items keeps no selection.
            if (!MultiDrag || items is null)
            {
                _selected.Clear();
            }
            else
            {
                // Selected items no longer in the list are dropped.
                _selected.IntersectWith(new HashSet<TItem>(items, _identity));
            }
        }
    }

    Task IHandleEvent.HandleEventAsync(EventCallbackWorkItem callback, object? arg)
        => callback.InvokeAsync(arg);

    private string? ContainerCssClass =>
        Css("bit-bortable", Class, Disabled ? "bit-bortable-disabled" : null, string.IsNullOrEmpty(Handle) ? null : "bit-bortable-has-handle");

    private string? ItemCssClass(TItem item, bool selected)
    {
        var ctx = Service.Context;
        string? state = null;

        // The held item is styled only in the list currently holding it.
        if (ctx is not null && ctx.CurrentZone == this && ctx.Item is TItem dragged && _identity.Equals(dragged, item))
        {
            if (ctx.PlaceholderZone is null || ctx.PlaceholderZone == this)
            {
                // A keyboard drag shows the item as chosen only, without the ghost look a pointer
                // drag gives it.
                state = ctx.Input == BortableInput.Keyboard ? ChosenClass : Css(GhostClass, ChosenClass);
            }
            else if (ctx.PullMode != BortablePull.Clone)
            {
                // It follows the pointer into another list: remove it from here rather than drawing it twice.
                state = "bit-bortable-hidden";
            }
        }

        var swapped = ctx is not null && ctx.SwapTargetZone == this
            && ctx.SwapTargetItem is TItem swapPartner && _identity.Equals(swapPartner, item);

        return Css(
            "bit-bortable-item",
            ItemClass,
            ItemClassSelector?.Invoke(item),
            state,
            swapped ? SwapClass : null,
            selected ? SelectedClass : null,
            IsFiltered(item) ? "bit-bortable-filtered" : null);
    }

    private string PlaceholderCssClass()
    {
        var selector = ItemClassSelector is not null && Service.Context?.Item is TItem dragged
            ? ItemClassSelector(dragged)
            : null;

        // The same outermost item classes as the item the placeholder stands for, so its dimensions match.
        return Css(
            "bit-bortable-item",
            ItemClass,
            selector,
            GhostClass,
            ChosenClass);
    }

    private static string Css(params ReadOnlySpan<string?> parts)
    {
        var css = new StringBuilder();
        foreach (var part in parts)
        {
            if (string.IsNullOrWhiteSpace(part))
            {
                continue;
            }
            if (css.Length > 0)
            {
                css.Append(' ');
            }
            css.Append(part.Trim());
        }

        return css.ToString();
    }

    private bool IsPlaceholderAt(int index)
    {
        var ctx = Service.Context;
        return ctx is not null && ctx.PlaceholderZone == this && ctx.PlaceholderIndex == index;
    }

    private bool IsFiltered(TItem item) => Filter is not null && Filter(item);

    private bool CanDrag(TItem item) => !Disabled && !IsFiltered(item);

    // A read-only backing list cannot be mutated, and its zone's results would be silent phantoms: the item
    // looks dropped, move hooks fire, and nothing changed. Refused here, in the list that would hold the items.
    private bool IsMutable => Items is { IsReadOnly: false };
    private bool AllowSort => Sort && !Disabled && IsMutable;

    // A read-only list cannot give its items away: moving out of it becomes no pull, while cloning still works.
    private BortablePull EffectivePull => Pull == BortablePull.Move && !IsMutable ? BortablePull.None : Pull;

    private string DirectionValue => Direction switch
    {
        BortableDirection.Horizontal => "horizontal",
        BortableDirection.Vertical => "vertical",
        _ => "auto",
    };

    private bool KeyboardEnabled => Keyboard && !Disabled;

    private BortableMessages EffectiveMessages => Messages ?? BortableMessages.Default;

    private string InstructionsId => $"{Id}-instructions";

    private string? ActiveKey()
    {
        var items = Items;
        if (!KeyboardEnabled || items is null || items.Count == 0)
        {
            return null;
        }

        // Stable once chosen: later moves must not hand the traversal tabstop away under the user's feet.
        return _activeKey is not null && _itemOf.TryGetValue(_activeKey, out var active) && IndexOfItem(active) >= 0
            ? _activeKey
            : KeyOf(items[0]);
    }

    private string LabelOf(TItem item) => (ItemLabel is not null ? ItemLabel(item) : item?.ToString()) ?? string.Empty;

    private RenderFragment IsolatedItem(TItem item) => builder =>
    {
        builder.OpenComponent<BortableItemView<TItem>>(0);
        builder.AddComponentParameter(1, nameof(BortableItemView<TItem>.Item), item);
        builder.AddComponentParameter(2, nameof(BortableItemView<TItem>.Template), ItemTemplate);
        builder.AddComponentParameter(3, nameof(BortableItemView<TItem>.Version), _parametersVersion);
        builder.CloseComponent();
    };

    // ── Identity ───────────────────────────────────────────────────────────────────────────────────

    private string KeyOf(TItem? item)
    {
        if (item is null)
        {
            // A null item has no key and renders without one.
            return null!;
        }

        // A remove-then-re-add must get its key back, or the item renders with a fresh one. The comparator makes
        // the lookup a reference test when no ItemKey is set, and an equality one when it is.
        if (_keyOf.TryGetValue(item, out var key))
        {
            // Both maps must hold the item the caller holds, or a later lookup by the new key would miss.
            _itemOf[key] = item;
            return key;
        }

        key = Service.NextKey();
        _keyOf[item] = key;
        _itemOf[key] = item;
        return key;
    }

    private void PruneKeys()
    {
        var items = Items;
        // Pruning waits until the cache holds more than twice the list plus 32, so normal reorders
        // do not rebuild it each render: a list of 10 prunes past 52 keys.
        if (items is null || _keyOf.Count <= items.Count * 2 + 32)
        {
            return;
        }

        var live = new Dictionary<object, string>(new ItemComparer(_identity));
        foreach (var item in items)
        {
            if (item is not null && _keyOf.TryGetValue(item, out var key))
            {
                live[item] = key;
            }
        }

        _keyOf.Clear();
        _itemOf.Clear();
        foreach (var (item, key) in live)
        {
            _keyOf[item] = key;
            _itemOf[key] = (TItem)item;
        }
    }

    private EventCallback<MouseEventArgs> ItemClickCallback(TItem item)
        => MultiDrag ? EventCallback.Factory.Create<MouseEventArgs>(this, e => SelectAsync(item, e.ShiftKey)) : default;

    // ── Selection ──────────────────────────────────────────────────────────────────────────────────

    private async Task<bool> SelectAsync(TItem item, bool range)
    {
        var items = Items;
        if (!MultiDrag || items is null || !CanDrag(item))
        {
            return false;
        }

        var index = IndexOfItem(item);
        if (index < 0)
        {
            return false;
        }

        // Shift extends from the anchor; the anchor stays, so successive shift clicks adjust the same range.
        var anchor = range ? _anchor : null;
        // Without an anchor still in the list, a shift click toggles like a plain click.
        var from = anchor is null ? -1 : IndexOfItem(anchor.Item);
        if (from >= 0)
        {
            // The range runs between anchor and item inclusive, in either direction, and only
            // adds; it never deselects.
            for (var i = Math.Min(from, index); i <= Math.Max(from, index); i++)
            {
                if (CanDrag(items[i]))
                {
                    _selected.Add(items[i]);
                }
            }
        }
        else if (!_selected.Add(item))
        {
            _selected.Remove(item);
        }

        _anchor = new Anchor(item);
        StateHasChanged();
        await PublishSelectionAsync();
        // The result is whether the item ended up selected, for the announcement.
        return _selected.Contains(item);
    }

    // Hands the selection to the parent as a new instance, in the list's order; the same instance coming back
    // through SelectedItems is then ignored by OnParametersSet.
    private Task PublishSelectionAsync()
    {
        _selectionChanged = false;
        var selection = Items?.Where(_selected.Contains).ToList() ?? [];
        _publishedSelection = selection;
        return SelectedItemsChanged.InvokeAsync(selection);
    }

    // ── The browser heard a pointer ────────────────────────────────────────────────────────────────

    private async Task<BortableStartResult?> StartAsync(string key, string? input)
    {
        // No drag starts while a confirmation is pending, or on an item that cannot be dragged.
        if (_disposed || Items is null || Service.Confirming > 0 || !_itemOf.TryGetValue(key, out var item) || !CanDrag(item))
        {
            return null;
        }

        // A drag still held when a new one starts is ended first; only then may a new one be picked up.
        BortableDragOutcome? abandoned = null;
        string[]? lists = null;
        string? announce = null;
        var clone = false;
        BortableDragContext? started = null;

        await Service.Gate.WaitAsync();
        try
        {
            if (Service.Context is { } live)
            {
                // The earlier drag ends without committing, under the gate, before this one may
                // begin.
                abandoned = Finish(live, commit: false);
            }
        }
        finally
        {
            Service.Gate.Release();
        }

        if (abandoned is not null)
        {
            await ConfirmAndReportAsync(abandoned, ask: true);
            await PassOnAsync(abandoned.Context);

            // The asks above suspended: a dialog answered after this list was removed must not start a drag there.
            if (_disposed || Items is null || Service.Confirming > 0 || !CanDrag(item))
            {
                return null;
            }
        }

        BortableMoveInfo? info;
        await Service.Gate.WaitAsync();
        try
        {
            // Rechecked under the gate: another start may have begun while this one waited.
            info = Service.Context is null && Service.Confirming == 0
                ? BeginDrag(item, InputOf(input), carrySelection: true)
                : null;
            if (info is not null && Service.Context is { } ctx)
            {
                lists = ListsTaking(ctx);
                announce = EffectiveMessages.PickedUp(Announcement(ctx, this, item));
                clone = ctx.PullMode == BortablePull.Clone;
                started = ctx;
            }
        }
        finally
        {
            Service.Gate.Release();
        }

        // The drag start owns the selection notification: without the publish the derived Blazor binding would
        // keep the old selection, and the next render would rebuild the set from it and undo the multi-drag.
        Exception? selectionFailure = null;
        if (_selectionChanged)
        {
            try
            {
                await PublishSelectionAsync();
            }
            catch (Exception failure)
            {
                selectionFailure = failure;
            }
        }

        if (info is null || started is null)
        {
            if (selectionFailure is not null)
            {
                await PassOnAsync(selectionFailure);
            }

            return null;
        }

        // Recorded on the drag, and passed on once the start is handled.
        if (selectionFailure is not null)
        {
            // The failure is kept and passed on together with the drag's other failures.
            started.Fail(selectionFailure);
        }

        var startFailed = false;
        try
        {
            await RaiseEventAsync(BortableEventType.Start, info);
        }
        catch (Exception exception)
        {
            started.Fail(exception);
            startFailed = true;
        }

        if (startFailed)
        {
            // A start handler that threw cancels the drag, so it does not stay registered.
            await AbortAsync(started);
        }

        await PassOnAsync(started);

        if (startFailed || _disposed)
        {
            return null;
        }

        return new BortableStartResult
        {
            Lists = lists!,
            Announce = announce,
            Clone = clone,
            Drag = started.Id,
        };
    }

    // Cancels a drag whose start was refused, and reports the cancellation.
    private async Task AbortAsync(BortableDragContext ctx)
    {
        BortableDragOutcome? outcome = null;
        await Service.Gate.WaitAsync();
        try
        {
            if (ReferenceEquals(Service.Context, ctx) && !ctx.Finished)
            {
                outcome = Cancel(ctx);
            }
        }
        finally
        {
            Service.Gate.Release();
        }

        if (outcome is not null)
        {
            await ReportAsync(outcome);
        }
    }

    // ── Announcements ──────────────────────────────────────────────────────────────────────────────

    private static BortableAnnouncement Announcement(BortableDragContext ctx, IBortableZone zone, object? item, string? target = null) => new()
    {
        Item = zone.LabelOf(item),
        Position = zone.IndexOf(item) + 1,
        Count = zone.Count,
        List = zone.Label,
        OldPosition = ctx.OldIndex + 1,
        FromList = ctx.Source.Label,
        Returned = ReferenceEquals(zone, ctx.Source) && zone.IndexOf(item) == ctx.OldIndex,
        Target = target,
    };

    private static string EndAnnouncement(BortableDragOutcome outcome)
    {
        var info = outcome.Info;
        var messages = outcome.Context.Source.Messages;
        var announcement = Announcement(outcome.Context, info.To, info.Item);
        return info.Canceled ? messages.Canceled(announcement) : messages.Dropped(announcement);
    }

    // ── The page translates keys and commits ───────────────────────────────────────────────────────

    private async Task<BortableKeyResult> KeyAsync(string key, string action, string? listId, int index, int drag) => action switch
    {
        "pick" => await PickAsync(key),
        "select" => await KeySelectAsync(key),
        "to" => await KeyMoveAsync(listId, index, drag),
        "drop" => await KeyEndAsync(drop: true, drag),
        "cancel" => await KeyEndAsync(drop: false, drag),
        _ => NotDragging,
    };

    // Picks up the item with the keyboard: the same start a pointer press makes.
    private async Task<BortableKeyResult> PickAsync(string key)
    {
        if (_disposed || !KeyboardEnabled || Items is null || !_itemOf.TryGetValue(key, out var item) || IndexOfItem(item) < 0)
        {
            return NotDragging;
        }

        _activeKey = key;

        if (!CanDrag(item))
        {
            return new BortableKeyResult
            {
                Announce = EffectiveMessages.Locked(new BortableAnnouncement
                {
                    Item = LabelOf(item),
                    Position = IndexOfItem(item) + 1,
                    Count = Items.Count,
                    List = AriaLabel,
                }),
            };
        }

        var started = await StartAsync(key, "keyboard");
        if (started is null)
        {
            return NotDragging;
        }

        return new BortableKeyResult
        {
            Dragging = true,
            Lists = started.Lists,
            Announce = started.Announce,
            List = Id,
            Key = key,
            Drag = started.Drag,
        };
    }

    // Toggles the selection of an item from the keyboard, publishing it as a click does.
    private async Task<BortableKeyResult> KeySelectAsync(string key)
    {
        if (_disposed || !KeyboardEnabled || !MultiDrag || Items is null
            || Service.Context is not null || !_itemOf.TryGetValue(key, out var item))
        {
            return NotDragging;
        }

        _activeKey = key;

        var announcement = new BortableAnnouncement
        {
            Item = LabelOf(item),
            Position = IndexOfItem(item) + 1,
            Count = Items.Count,
            List = AriaLabel,
        };

        if (!CanDrag(item))
        {
            return new BortableKeyResult { Announce = EffectiveMessages.Locked(announcement) };
        }

        bool selected;
        try
        {
            selected = await SelectAsync(item, false);
        }
        catch (Exception failure)
        {
            // The toggle itself took effect; only publishing it failed.
            selected = _selected.Contains(item);
            await PassOnAsync(failure);
        }

        announcement = new BortableAnnouncement
        {
            Item = announcement.Item,
            Position = announcement.Position,
            Count = announcement.Count,
            List = announcement.List,
            Selected = _selected.Count,
        };

        return new BortableKeyResult
        {
            Announce = selected ? EffectiveMessages.Selected(announcement) : EffectiveMessages.Deselected(announcement),
            List = Id,
            Key = key,
        };
    }

    private async Task<BortableKeyResult> KeyMoveAsync(string? listId, int index, int drag)
    {
        BortableMoveInfo? change = null;
        BortableDragContext? ctx;
        BortableKeyResult result;
        await Service.Gate.WaitAsync();
        try
        {
            ctx = Service.ContextOf(drag);
            if (ctx is null || ctx.Input != BortableInput.Keyboard)
            {
                return NotDragging;
            }

            var current = ctx.CurrentZone;
            var target = listId is null
                ? current
                : Service.Zones.FirstOrDefault(zone => zone.Id == listId) ?? current;

            var messages = ctx.Source.Messages;
            string? announce;
            if (target.IsSwap)
            {
                var swapResult = target.ApplyOver(ctx, index, out change);
                announce = swapResult == -1
                    ? messages.Refused(Announcement(ctx, current, ctx.Item))
                    : messages.SwapTarget(Announcement(ctx, current, ctx.Item,
                          target: ctx.SwapTargetItem is null ? null : ctx.SwapTargetZone!.LabelOf(ctx.SwapTargetItem)));
            }
            else
            {
                // Within the list the drag started in, the index counts as if the held item were still in place.
                var withinHome = ReferenceEquals(target, current) && ReferenceEquals(current, ctx.Source);
                // The index is shifted past the held item's own place, because ApplyOver expects a
                // target counted with the held item still present: moving item 2 to index 4 passes
                // 5.
                var moveResult = withinHome
                    ? current.ApplyOver(ctx, index > current.IndexOf(ctx.Item) ? index + 1 : index, out change)
                    : MoveByKey(ctx, target, index, out change);
                // A list that does not sort reports a home move that changed nothing as a refusal,
                // so the user hears why the item stayed.
                if (withinHome && moveResult == 0 && !current.AllowSort)
                {
                    moveResult = -1;
                }
                announce = moveResult switch
                {
                    -1 => messages.Refused(Announcement(ctx, current, ctx.Item)),
                    1 => messages.Moved(Announcement(ctx, ctx.CurrentZone, ctx.Item)),
                    _ => null,
                };
            }

            var landed = ctx.CurrentZone;
            landed.Focus(landed.KeyOfItem(ctx.Item));

            result = new BortableKeyResult
            {
                Dragging = true,
                Announce = announce,
                List = landed.Id,
                Key = landed.KeyOfItem(ctx.Item),
                Target = ctx.SwapTargetItem is null ? null : ctx.SwapTargetZone!.KeyOfItem(ctx.SwapTargetItem),
                Lists = ListsTaking(ctx),
            };
        }
        finally
        {
            Service.Gate.Release();
        }

        if (change is not null)
        {
            await RaiseKeepingAsync(change.To, BortableEventType.Change, change, ctx);
        }

        await PassOnAsync(ctx);
        return result;
    }

    // Moves the held item by keyboard into the target list at the index, or back home when the target is the
    // list the drag started in. Returns Changed, Unchanged or Refused.
    private static int MoveByKey(BortableDragContext ctx, IBortableZone target, int index, out BortableMoveInfo? change)
    {
        change = null;
        var current = ctx.CurrentZone;
        var source = ctx.Source;
        var home = ReferenceEquals(target, source);
        var clone = ctx.PullMode == BortablePull.Clone;

        if (!home && !ReferenceEquals(target, current) && !target.TakesDrag(ctx))
        {
            return Refused;
        }

        // Home takes the original back; a clone that has not left home yet is made once it moves.
        var moving = home ? ctx.OriginalItem : clone && ReferenceEquals(current, source) ? null : ctx.Item;
        var restoreOnly = home && !target.AllowSort;
        var originalAt = home && clone ? target.IndexOf(ctx.OriginalItem) : -1;

        if (restoreOnly)
        {
            // A list that cannot sort only takes the item back at its old place, clamped to the
            // list's size, or where the clone's original already stands.
            index = originalAt >= 0 ? originalAt : Math.Min(ctx.OldIndex, target.Count);
        }
        else if (ReferenceEquals(target, current))
        {
            // Within the current list the held item already occupies a slot, so the last valid
            // index is Count - 1.
            index = Math.Clamp(index, 0, target.Count - 1);
        }
        else if (originalAt >= 0)
        {
            // An original left at home by a clone drag occupies a slot before the target, so
            // indices past it move down by one: with the original at 2, index 5 becomes 4.
            index = Math.Clamp(index > originalAt ? index - 1 : index, 0, target.Count - 1);
        }
        else
        {
            // Entering another list may place the item one past its last item, so the upper bound
            // is Count.
            index = Math.Clamp(index, 0, target.Count);
        }

        // Landing where it already is changes nothing, and no Change event is raised.
        if (ReferenceEquals(target, current) && target.IndexOf(ctx.Item) == index)
        {
            return Unchanged;
        }

        if (!restoreOnly && !target.AllowsDropAt(ctx, index))
        {
            return Refused;
        }

        // The clone is made only here, after every refusal check, so a refused keyboard move never
        // creates a copy.
        moving ??= source.CloneItem(ctx.OriginalItem);

        // A moving item already present in a foreign target would appear twice, so the move is
        // refused.
        if (!ReferenceEquals(moving, ctx.Item) && !ReferenceEquals(target, current) && target.IndexOf(moving) >= 0 && !home)
        {
            return Refused;
        }

        // A clone still at home leaves its source untouched; otherwise the held item is removed
        // from where it now sits.
        if (!clone || !ReferenceEquals(current, source))
        {
            var at = current.IndexOf(ctx.Item);
            if (at >= 0)
            {
                ctx.Touch(current);
                current.RemoveAt(at);
            }
        }

        var existing = target.IndexOf(moving);
        if (existing != index)
        {
            ctx.Touch(target);
            if (existing >= 0)
            {
                target.RemoveAt(existing);
            }
            target.Insert(Math.Min(index, target.Count), moving);
        }

        ClearSwapTarget(ctx);
        ctx.Item = moving;
        ctx.CurrentZone = target;
        current.Rerender();
        target.Rerender();
        change = MoveInfo(ctx, target, target.IndexOf(moving));
        return Changed;
    }

    private async Task<BortableKeyResult> KeyEndAsync(bool drop, int drag)
    {
        await Service.Gate.WaitAsync();
        BortableDragOutcome outcome;
        IBortableZone landed;
        string announce;
        try
        {
            var ctx = Service.ContextOf(drag);
            if (ctx is null || ctx.Input != BortableInput.Keyboard)
            {
                return NotDragging;
            }

            outcome = drop ? Finish(ctx, commit: true) : Cancel(ctx);
        }
        finally
        {
            Service.Gate.Release();
        }

        outcome = await ConfirmAndReportAsync(outcome, ask: true);

        // Read from the confirmed outcome: a refused drop has sent the item home.
        landed = outcome.Info.To;
        announce = EndAnnouncement(outcome);
        var key = landed.KeyOfItem(outcome.Info.Item);

        landed.Focus(key);

        var result = new BortableKeyResult
        {
            Announce = announce,
            List = landed.Id,
            Key = key,
        };
        await PassOnAsync(outcome.Context);
        return result;
    }

    private static BortableInput InputOf(string? input) => input switch
    {
        "touch" => BortableInput.Touch,
        "pen" => BortableInput.Pen,
        "keyboard" => BortableInput.Keyboard,
        _ => BortableInput.Mouse,
    };

    // ── The drag ───────────────────────────────────────────────────────────────────────────────────

    private BortableMoveInfo? BeginDrag(TItem item, BortableInput input, bool carrySelection)
    {
        var index = IndexOfItem(item);
        if (index < 0)
        {
            return null;
        }

        // The instance in the list is used rather than the argument, which under a key function
        // may only compare equal to it.
        item = Items![index];
        List<object?>? block = null;
        if (MultiDrag && carrySelection)
        {
            if (_selected.Contains(item))
            {
                block = new List<object?>();
                // The block keeps the list's order, not the order of selection.
                foreach (var selected in Items)
                {
                    if (_selected.Contains(selected))
                    {
                        block.Add(selected);
                    }
                }
            }
            else if (_selected.Count > 0)
            {
                // Dragging an unselected item drops the selection.
                _selected.Clear();
                _selectionChanged = true;
            }
        }

        var ctx = new BortableDragContext
        {
            Item = item,
            OriginalItem = item,
            Source = this,
            CurrentZone = this,
            OldIndex = index,
            PullMode = EffectivePull,
            Id = Service.NextDragId(),
            Input = input,
            MultiItems = block is { Count: > 1 } ? block : null,
        };
        Service.Context = ctx;
        StateHasChanged();
        return MoveInfo(ctx, this, index);
    }

    private bool HandlesDrag(BortableDragContext ctx)
    {
        if (ReferenceEquals(ctx.CurrentZone, this))
        {
            return true;
        }

        // A swap hands the partner back to the list the held item came from, which must take it.
        return CanAccept(ctx) && (!Swap || EffectivePull != BortablePull.None && ctx.CurrentZone.CanReceiveFrom(this));
    }

    private string[] ListsTaking(BortableDragContext ctx)
        => Service.Zones
            .Where(zone => ReferenceEquals(zone, ctx.Source) || zone.TakesDrag(ctx))
            .Select(zone => zone.Id)
            .ToArray();

    private async Task<int> OverAsync(int index, int drag)
    {
        BortableDragContext? ctx;
        int result;
        BortableMoveInfo? change;
        await Service.Gate.WaitAsync();
        try
        {
            ctx = Service.ContextOf(drag);
            if (ctx is null || _disposed || !HandlesDrag(ctx))
            {
                return Refused;
            }

            result = ApplyOver(ctx, index, out change);
        }
        finally
        {
            Service.Gate.Release();
        }

        if (change is not null)
        {
            await RaiseKeepingAsync(this, BortableEventType.Change, change, ctx);
        }

        await PassOnAsync(ctx);
        return result;
    }

    private int ApplyOver(BortableDragContext ctx, int index, out BortableMoveInfo? change)
    {
        change = null;
        if (Swap)
        {
            return UpdateSwapTarget(ctx, index);
        }

        return !ReferenceEquals(ctx.CurrentZone, this)
            ? PreviewFromOtherList(ctx, index, out change)
            : ReorderWithin(ctx, index, out change);
    }

    private int ReorderWithin(BortableDragContext ctx, int target, out BortableMoveInfo? change)
    {
        change = null;
        if (!AllowSort || Items is null || ctx.Item is not TItem dragged)
        {
            // Both clears run, because the non-short-circuit | is used; a logical || would skip
            // the placeholder once the swap target had cleared.
            return ClearSwapTarget(ctx) | ClearPlaceholder(ctx) ? Changed : Unchanged;
        }

        if (target < 0)
        {
            return ClearSwapTarget(ctx) ? Changed : Unchanged;
        }

        var from = IndexOfItem(dragged);
        if (from < 0)
        {
            return Unchanged;
        }

        var held = Items[from];
        // The target index counts the held item in its old place.
        var to = Math.Min(target > from ? target - 1 : target, Items.Count - 1);
        var hadPlaceholder = ctx.PlaceholderZone is not null;
        // A leftover placeholder from another list must still be cleared, so a same-position move
        // only exits early when there is none.
        if (to == from && !hadPlaceholder)
        {
            return ClearSwapTarget(ctx) ? Changed : Unchanged;
        }

        if (!AllowsDrop(ctx, to))
        {
            return Refused;
        }

        ClearSwapTarget(ctx);
        if (hadPlaceholder)
        {
            ClearPlaceholder(ctx);
        }

        if (to != from)
        {
            ctx.Touch(this);
            Items.RemoveAt(from);
            Items.Insert(to, held);
            ctx.Item = held;
            change = MoveInfo(ctx, this, to);
        }

        StateHasChanged();
        return Changed;
    }

    // An item from another list is previewed by a placeholder; the lists change only on the drop.
    private int PreviewFromOtherList(BortableDragContext ctx, int index, out BortableMoveInfo? change)
    {
        change = null;
        if (index < 0)
        {
            return Unchanged;
        }

        // The placeholder may stand one past the last item, so the index is capped at Count rather
        // than Count - 1.
        index = Math.Min(index, Count);
        if (ReferenceEquals(ctx.PlaceholderZone, this) && ctx.PlaceholderIndex == index)
        {
            return Unchanged;
        }

        if (!AllowsDrop(ctx, index))
        {
            return Refused;
        }

        ShowPlaceholder(ctx, index);
        change = MoveInfo(ctx, this, index);
        return Changed;
    }

    private bool AllowsDrop(BortableDragContext ctx, int newIndex) => CanDropAllows(ctx, MoveInfo(ctx, this, newIndex));

    private bool AllowsMove(BortableDragContext ctx, BortableMoveInfo info) => info.Item is TItem && CanDropAllows(ctx, info);

    private bool CanDropAllows(BortableDragContext ctx, BortableMoveInfo info)
    {
        if (CanDrop is null)
        {
            return true;
        }

        var args = ArgsOf(info);
        try
        {
            return CanDrop(args);
        }
        catch (Exception exception)
        {
            // A throwing predicate refuses; its failure is passed on once the step is handled.
            ctx.Fail(exception);
            return false;
        }
    }

    private bool CanAccept(BortableDragContext ctx)
    {
        if (Items is null || ctx.PullMode == BortablePull.None || !CanReceiveFrom(ctx.Source))
        {
            return false;
        }

        if (!Swap && !ctx.Source.LetsGo(ctx))
        {
            return false;
        }

        if (ctx.MultiItems is { } block && ctx.PullMode == BortablePull.Move)
        {
            // A moving block is only taken when none of its items is here already, none is carried
            // twice, and all of them fit under MaxItems.
            return CountIn(block, out var unfit) == 0 && !unfit && HasRoomFor(block.Count);
        }

        // A clone made by a factory is a new item, even when an equal one is already here.
        var freshClone = ctx.PullMode == BortablePull.Clone
            && ReferenceEquals(ctx.CurrentZone, ctx.Source)
            && ctx.Source.ClonesByFactory;
        // Otherwise the held item must not already be in this list, since the same item twice
        // would break key lookups, and one more must fit.
        return ctx.Item is TItem item && (freshClone || IndexOfItem(item) < 0) && HasRoomFor(1);
    }

    /// <summary>
    /// A swap trades one item for one, so it never changes the count and ignores MaxItems.
    /// </summary>
    private bool HasRoomFor(int incoming) => Swap || MaxItems is not { } max || Count + incoming <= max;

    private bool CanReceiveFrom(IBortableZone source)
    {
        if (Disabled || !Put || !IsMutable)
        {
            return false;
        }

        if (ReferenceEquals(source, this))
        {
            return true;
        }

        var group = source.GroupName;
        // A source without a group moves items only within itself, which was handled above.
        if (group is null)
        {
            return false;
        }

        if (string.Equals(Group, group, StringComparison.Ordinal))
        {
            return true;
        }

        return PutGroups is { Count: > 0 } putGroups && putGroups.Contains(group, StringComparer.Ordinal);
    }

    // Whether the items leaving this list keep it at or above MinItems.
    private bool LetsGo(BortableDragContext ctx)
    {
        if (MinItems is not { } min || ctx.PullMode != BortablePull.Move)
        {
            return true;
        }

        int leaving;
        if (ctx.MultiItems is { } block)
        {
            leaving = CountIn(block, out _);
        }
        else
        {
            // A held item that already left this list no longer counts as leaving it.
            leaving = ctx.Item is TItem item && IndexOfItem(item) >= 0 ? 1 : 0;
        }

        // For example with MinItems 2 and three items, one may leave and two may not.
        return Count - leaving >= min;
    }

    private void ShowPlaceholder(BortableDragContext ctx, int index)
    {
        var previous = ctx.PlaceholderZone;
        var current = ctx.CurrentZone;
        ClearSwapTarget(ctx);
        ctx.PlaceholderZone = this;
        ctx.PlaceholderIndex = index;
        if (previous is not null && !ReferenceEquals(previous, this))
        {
            previous.Rerender();
        }
        if (previous is null)
        {
            // The held item hides in its own list once it shows here.
            current.Rerender();
        }
        StateHasChanged();
    }

    private static bool ClearPlaceholder(BortableDragContext ctx)
    {
        var zone = ctx.PlaceholderZone;
        if (zone is null)
        {
            return false;
        }

        var current = ctx.CurrentZone;
        ctx.PlaceholderZone = null;
        zone.Rerender();
        if (!ReferenceEquals(current, zone))
        {
            current.Rerender();
        }
        return true;
    }

    private int UpdateSwapTarget(BortableDragContext ctx, int index)
    {
        if (Items is null)
        {
            return Unchanged;
        }

        var clearedPlaceholder = ClearPlaceholder(ctx);
        var home = ReferenceEquals(ctx.CurrentZone, this);
        object? partner = null;
        if ((!home || AllowSort) && index >= 0 && index < Items.Count)
        {
            var candidate = Items[index];
            var current = ctx.CurrentZone;
            var eligible = candidate is not null
                && (home ? !_identity.Same(candidate, ctx.Item) : current.Accepts(candidate) && current.IndexOf(candidate) < 0);
            if (eligible && !AllowsSwap(ctx, index, candidate, home))
            {
                SetSwapTarget(ctx, null, null);
                return Refused;
            }
            if (eligible)
            {
                partner = candidate;
            }
        }

        // The | keeps both effects: the swap target is set and a cleared placeholder still counts
        // as a change.
        return SetSwapTarget(ctx, partner is null ? null : this, partner) | clearedPlaceholder ? Changed : Unchanged;
    }

    // Both halves of a swap must be allowed: the held item into this list, and the partner into the held item's list.
    private bool AllowsSwap(BortableDragContext ctx, int index, object? partner, bool home)
    {
        var info = new BortableMoveInfo
        {
            Item = ctx.Item,
            OldIndex = ctx.OldIndex,
            NewIndex = index,
            From = ctx.Source,
            To = this,
            Input = ctx.Input,
            SwappedWith = partner,
        };
        if (!AllowsMove(ctx, info))
        {
            return false;
        }

        if (home)
        {
            return true;
        }

        var current = ctx.CurrentZone;
        return current.AllowsMove(ctx, new BortableMoveInfo
        {
            Item = partner,
            OldIndex = index,
            NewIndex = current.IndexOf(ctx.Item),
            From = this,
            To = current,
            Input = ctx.Input,
            SwappedWith = ctx.Item,
        });
    }

    private static bool SetSwapTarget(BortableDragContext ctx, IBortableZone? zone, object? item)
    {
        // The same partner under the zone's identity is no change, though the stored instance is
        // refreshed to the one just seen.
        if (ReferenceEquals(ctx.SwapTargetZone, zone) && (zone is null || zone.Same(ctx.SwapTargetItem, item)))
        {
            ctx.SwapTargetItem = item;
            return false;
        }

        var previous = ctx.SwapTargetZone;
        ctx.SwapTargetZone = zone;
        ctx.SwapTargetItem = item;
        if (previous is not null && !ReferenceEquals(previous, zone))
        {
            previous.Rerender();
        }
        zone?.Rerender();
        return true;
    }

    private static bool ClearSwapTarget(BortableDragContext ctx)
    {
        var zone = ctx.SwapTargetZone;
        if (zone is null)
        {
            return false;
        }

        ctx.SwapTargetZone = null;
        ctx.SwapTargetItem = null;
        zone.Rerender();
        return true;
    }

    private static void CommitSwap(BortableDragContext ctx)
    {
        var from = ctx.CurrentZone;
        var to = ctx.SwapTargetZone!;
        var at = from.IndexOf(ctx.Item);
        var partnerAt = to.IndexOf(ctx.SwapTargetItem);
        // If either item has gone from its list, no swap is committed.
        if (at < 0 || partnerAt < 0)
        {
            return;
        }

        if (ReferenceEquals(from, to) && at == partnerAt)
        {
            return;
        }

        var held = from.ItemAt(at);
        var partner = to.ItemAt(partnerAt);
        ctx.Item = held;
        ctx.Touch(from);
        ctx.Touch(to);
        from.Replace(at, partner);
        to.Replace(partnerAt, held);
        ctx.CurrentZone = to;
        ctx.SwappedWith = partner;
    }

    // The page ended the drag: "drop" commits, "cancel" puts back, "release" outside any list commits unless
    // the source reverts spills, and "abandon" ends it without committing or announcing.
    private async Task<string?> EndAsync(string how, int drag)
    {
        if (Service.Context is null)
        {
            return null;
        }

        BortableDragOutcome? outcome = null;
        await Service.Gate.WaitAsync();
        try
        {
            var ctx = Service.ContextOf(drag);
            if (ctx is not null)
            {
                var revert = how == "cancel" || how == "release" && ctx.Source.RevertOnSpill;
                outcome = revert ? Cancel(ctx) : Finish(ctx, commit: how != "abandon");
            }
        }
        finally
        {
            Service.Gate.Release();
        }

        if (outcome is null)
        {
            return null;
        }

        outcome = await ConfirmAndReportAsync(outcome, ask: true);
        var announce = how == "abandon" ? null : EndAnnouncement(outcome);
        await PassOnAsync(outcome.Context);
        return announce;
    }

    private BortableDragOutcome Finish(BortableDragContext ctx, bool commit)
    {
        ctx.Finished = true;
        var placeholderZone = ctx.PlaceholderZone;
        var swapZone = ctx.SwapTargetZone;
        IReadOnlyList<object?>? moved = null;
        var refused = false;
        try
        {
            if (commit)
            {
                moved = Commit(ctx, out refused);
            }
        }
        finally
        {
            EndDrag(ctx, placeholderZone, swapZone);
        }

        return Outcome(ctx, moved, refused);
    }

    private BortableDragOutcome Cancel(BortableDragContext ctx)
    {
        ctx.Finished = true;
        var placeholderZone = ctx.PlaceholderZone;
        var swapZone = ctx.SwapTargetZone;
        try
        {
            PutBack(ctx);
        }
        finally
        {
            EndDrag(ctx, placeholderZone, swapZone);
        }

        return Outcome(ctx, null, true);
    }

    // Returns the held item to the list and the place it started from.
    private static void PutBack(BortableDragContext ctx)
    {
        var source = ctx.Source;
        var current = ctx.CurrentZone;
        var item = ctx.Item;
        if (!ReferenceEquals(current, source))
        {
            var at = current.IndexOf(item);
            if (at >= 0)
            {
                ctx.Touch(current);
                current.RemoveAt(at);
            }

            ctx.Item = ctx.OriginalItem;
            ctx.CurrentZone = source;
            item = ctx.OriginalItem;
        }

        var index = source.IndexOf(item);
        // Already back at its old index: nothing to restore, and the source is not marked touched.
        if (index == ctx.OldIndex)
        {
            return;
        }

        ctx.Touch(source);
        if (index >= 0)
        {
            source.RemoveAt(index);
        }
        // The old index is capped at the count, since the source may have shrunk during the drag.
        source.Insert(Math.Min(ctx.OldIndex, source.Count), item);
    }

    private static BortableDragOutcome Outcome(BortableDragContext ctx, IReadOnlyList<object?>? moved, bool canceled)
    {
        var to = ctx.CurrentZone;
        return new BortableDragOutcome
        {
            Info = new BortableMoveInfo
            {
                Item = ctx.Item,
                Items = moved,
                OldIndex = ctx.OldIndex,
                NewIndex = to.IndexOf(ctx.Item),
                From = ctx.Source,
                To = to,
                Input = ctx.Input,
                IsClone = IsCloneInto(ctx, to),
                Canceled = canceled,
                SwappedWith = canceled ? null : ctx.SwappedWith,
            },
            ChangedZones = ctx.TouchedZones.Where(ctx.Changed).ToList(),
            ListChanged = !ReferenceEquals(to, ctx.Source) || ctx.Changed(to),
            SourceChanged = ctx.Changed(ctx.Source),
            Context = ctx,
        };
    }

    private static bool IsCloneInto(BortableDragContext ctx, IBortableZone to)
        => ctx.PullMode == BortablePull.Clone && !ReferenceEquals(to, ctx.Source);

    // Turns what the drag shows into the lists' contents: a swap trades, a placeholder in another list
    // becomes an insertion there, and a multi-drag block follows its held item.
    private static IReadOnlyList<object?>? Commit(BortableDragContext ctx, out bool refused)
    {
        refused = false;
        if (ctx.SwapTargetZone is not null && ctx.SwapTargetItem is not null)
        {
            CommitSwap(ctx);
            return null;
        }

        var placeholder = ctx.PlaceholderZone;
        // A placeholder in another list is committed as an insertion; if that list refuses, the
        // whole drag returns home.
        if (placeholder is not null && !ReferenceEquals(placeholder, ctx.CurrentZone) && !placeholder.CommitPlaceholder(ctx))
        {
            PutBack(ctx);
            refused = true;
            return null;
        }

        return ctx.MultiItems is null ? null : CollectMulti(ctx, out refused);
    }

    // Reports what an outcome changed: every list whose items changed is notified through its Items binding
    // first, so the event handlers already see the new items; then the selections are published, then the
    // Remove/Add/Update/Sort events, and End last in the list the drag started in. A throwing handler is
    // recorded on the drag and passed on later.
    private static async Task ReportAsync(BortableDragOutcome outcome)
    {
        var ctx = outcome.Context;

        foreach (var zone in outcome.ChangedZones)
        {
            try
            {
                await zone.NotifyItemsChangedAsync();
            }
            catch (Exception exception)
            {
                ctx.Fail(exception);
            }
        }

        // The source and the landing list are always offered a selection publish, even when their
        // items did not change, since a drag may have cleared their selection.
        var notified = new List<IBortableZone> { ctx.Source, ctx.CurrentZone };
        notified.AddRange(ctx.TouchedZones);
        // A list may appear several times among these; each publishes once.
        foreach (var zone in new HashSet<IBortableZone>(notified, ReferenceEqualityComparer.Instance))
        {
            try
            {
                await zone.PublishSelectionIfChangedAsync();
            }
            catch (Exception exception)
            {
                ctx.Fail(exception);
            }
        }

        var info = outcome.Info;
        var from = info.From;

        if (!info.Canceled)
        {
            if (ReferenceEquals(from, info.To))
            {
                if (outcome.ListChanged)
                {
                    await RaiseKeepingAsync(from, BortableEventType.Update, info, ctx);
                    await RaiseKeepingAsync(from, BortableEventType.Sort, info, ctx);
                }
            }
            else
            {
                if (outcome.SourceChanged)
                {
                    await RaiseKeepingAsync(from, BortableEventType.Remove, info, ctx);
                }

                await RaiseKeepingAsync(info.To, BortableEventType.Add, info, ctx);
                if (outcome.SourceChanged)
                {
                    await RaiseKeepingAsync(from, BortableEventType.Sort, info, ctx);
                }

                await RaiseKeepingAsync(info.To, BortableEventType.Sort, info, ctx);
            }
        }

        // Other lists the drag changed, for example the partner's list of a swap, hear Sort too.
        if (!info.Canceled)
        {
            foreach (var zone in outcome.ChangedZones)
            {
                if (!ReferenceEquals(zone, from) && !ReferenceEquals(zone, info.To))
                {
                    await RaiseKeepingAsync(zone, BortableEventType.Sort, info, ctx);
                }
            }
        }

        await RaiseKeepingAsync(from, BortableEventType.End, info, ctx);
    }

    // A throwing handler must not break off the report: its failure is recorded on the drag and passed on later.
    private static async Task RaiseKeepingAsync(IBortableZone zone, BortableEventType type, BortableMoveInfo info, BortableDragContext ctx)
    {
        try
        {
            await zone.RaiseEventAsync(type, info);
        }
        catch (Exception exception)
        {
            ctx.Fail(exception);
        }
    }

    // Moves the selected siblings of a multi-drag to where the held item landed, keeping their order. Moves
    // between lists take the block only when the pull moves items. The move is refused, and the item returns
    // home, when the target does not take the block or the source cannot let it go.
    private static IReadOnlyList<object?>? CollectMulti(BortableDragContext ctx, out bool refused)
    {
        refused = false;
        if (ctx.MultiItems is not { Count: > 1 } block)
        {
            return null;
        }

        var source = ctx.Source;
        var target = ctx.CurrentZone;

        bool sameList = ReferenceEquals(target, source);
        if (sameList ? !source.AllowSort : ctx.PullMode != BortablePull.Move)
        {
            return null;
        }

        var ownIndex = target.IndexOf(ctx.Item);
        if (ownIndex < 0)
        {
            return null;
        }

        // The held item's place within the block.
        var origin = IndexIn(source, block, ctx.Item);

        // The block lands where the held item is, counted among the items that are not part of the block.
        var head = 0;
        for (var i = 0; i < ownIndex; i++)
        {
            // Items of the block are skipped, so head is the landing position among the items that
            // stay put.
            if (IndexIn(target, block, target.ItemAt(i)) < 0)
            {
                head++;
            }
        }

        // The block's drop is checked at the held item's own place within it: the head plus its
        // offset in the block.
        if (!target.AllowsDropAt(ctx, head + Math.Max(origin, 0)) || (!sameList && !source.LetsGo(ctx)))
        {
            PutBack(ctx);
            refused = true;
            return null;
        }

        // The block is cleared before the move so that a repeated commit cannot move it twice.
        ctx.MultiItems = null;
        ctx.Touch(source);
        ctx.Touch(target);

        // The held item is already in the target; its siblings are still in the source.
        var moved = new List<object?>(block.Count);
        for (var i = 0; i < block.Count; i++)
        {
            // Across lists the held item is already in the target, so it is taken from there; the
            // other items are still in the source.
            var zone = !sameList && i == origin ? target : source;
            var at = zone.IndexOf(block[i]);
            if (at >= 0)
            {
                moved.Add(zone.ItemAt(at));
                zone.RemoveAt(at);
            }
        }

        // Removing block items from the target may shorten it below head.
        head = Math.Min(head, target.Count);
        for (var i = 0; i < moved.Count; i++)
        {
            target.Insert(head + i, moved[i]);
        }

        source.ClearSelection();

        return moved;
    }

    // The position of an item among the items a drag carries, compared the way the zone's lists compare theirs.
    private static int IndexIn(IBortableZone zone, List<object?> block, object? item)
    {
        for (var i = 0; i < block.Count; i++)
        {
            if (zone.Same(block[i], item))
            {
                return i;
            }
        }

        return -1;
    }

    // ── Commit and reversal ────────────────────────────────────────────────────────────────────────

    // Turns the placeholder this list shows into an insertion of the held item, or of its clone. Returns false
    // when the item cannot be taken here, so the drag is put back.
    private bool CommitPlaceholder(BortableDragContext ctx)
    {
        var at = ctx.PlaceholderIndex;
        // The placeholder is cleared first, so it is gone whichever way this returns.
        ctx.PlaceholderZone = null;

        if (Items is null || !IsMutable)
        {
            // A list that cannot hold the item leaves the drag where it is rather than putting it
            // back.
            return true;
        }

        var from = ctx.CurrentZone;
        var clone = ctx.PullMode == BortablePull.Clone;

        // The item must still be where the drag holds it; a clone is made from the original in its source.
        var source = clone ? ctx.Source.IndexOf(ctx.OriginalItem) : from.IndexOf(ctx.Item);
        if (source < 0 && !clone)
        {
            return true;
        }

        var item = clone ? ctx.Source.CloneItem(source >= 0 ? ctx.Source.ItemAt(source) : ctx.OriginalItem) : from.ItemAt(source);
        // An item already here, under this list's identity, is refused rather than inserted twice.
        if (item is not TItem typed || IndexOfItem(typed) >= 0)
        {
            return false;
        }

        if (!ctx.Source.LetsGo(ctx))
        {
            return false;
        }

        if (!clone)
        {
            ctx.Touch(from);
            from.RemoveAt(source);
        }

        ctx.Touch(this);
        Items!.Insert(Math.Clamp(at, 0, Items.Count), typed);
        ctx.Item = item;
        ctx.CurrentZone = this;
        return true;
    }

    // Clears the drag's markers and ends it in every list it touched: the source, the current list, the ones
    // the caller names, and every list the drag changed.
    private void EndDrag(BortableDragContext ctx, params IBortableZone?[] alsoTouched)
    {
        var notify = new HashSet<IBortableZone>(ReferenceEqualityComparer.Instance)
        {
            ctx.Source,
            ctx.CurrentZone,
        };
        if (ctx.PlaceholderZone is not null)
        {
            notify.Add(ctx.PlaceholderZone);
        }
        if (ctx.SwapTargetZone is not null)
        {
            notify.Add(ctx.SwapTargetZone);
        }
        foreach (var zone in alsoTouched)
        {
            if (zone is not null)
            {
                notify.Add(zone);
            }
        }
        notify.UnionWith(ctx.TouchedZones);

        ctx.PlaceholderZone = null;
        ctx.SwapTargetZone = null;
        ctx.SwapTargetItem = null;
        ctx.MultiItems = null;

        // Only the service's current drag is cleared; a newer drag begun meanwhile is left in
        // place.
        if (ReferenceEquals(Service.Context, ctx))
        {
            Service.Context = null;
        }

        foreach (var zone in notify)
        {
            zone.EndDrag();
            zone.Rerender();
        }
    }

    private static BortableMoveInfo MoveInfo(BortableDragContext ctx, IBortableZone to, int newIndex) => new()
    {
        Item = ctx.Item,
        Items = ReferenceEquals(to, ctx.Source) || ctx.PullMode == BortablePull.Move ? ctx.MultiItems : null,
        OldIndex = ctx.OldIndex,
        NewIndex = newIndex,
        From = ctx.Source,
        To = to,
        Input = ctx.Input,
        IsClone = IsCloneInto(ctx, to),
    };

    // ── The programmatic member ────────────────────────────────────────────────────────────────────

    /// <summary>Moves an item to <paramref name="newIndex"/> in this list, animating the change. Returns false when out of range.</summary>
    public async Task<bool> MoveAsync(TItem item, int newIndex) => await MoveCoreAsync(item, this, newIndex);

    /// <summary>Moves an item into the list with <paramref name="listId"/>, at <paramref name="newIndex"/>. Only moves between lists sharing a group are possible; returns false when the list is unknown or the move is refused.</summary>
    public Task<bool> MoveToAsync(TItem item, string listId, int newIndex)
    {
        ArgumentNullException.ThrowIfNull(listId);
        var target = Service.Zones.FirstOrDefault(zone => string.Equals(zone.Id, listId, StringComparison.Ordinal));
        return target is null ? Task.FromResult(false) : MoveCoreAsync(item, target, newIndex);
    }

    private async Task<bool> MoveCoreAsync(TItem item, IBortableZone target, int newIndex)
    {
        if (_disposed || Disabled || Items is null || Service.Context is not null || Service.Confirming > 0)
        {
            return false;
        }

        var ownsTarget = ReferenceEquals(target, this);
        var oldIndex = IndexOfItem(item);
        if (oldIndex < 0 || newIndex < 0)
        {
            return false;
        }

        // Within this list, an existing position other than the item's own; another list also accepts one past
        // its last item, unless it swaps.
        if (ownsTarget
            ? newIndex >= Items.Count || newIndex == oldIndex
            : newIndex > (target.IsSwap ? target.Count - 1 : target.Count))
        {
            return false;
        }

        // Animation: capture before the change, play after the re-render.
        await CaptureFlipAsync();
        if (!ownsTarget)
        {
            await target.CaptureFlipAsync();
        }

        BortableMoveInfo? change = null;
        BortableMoveInfo info;
        BortableDragOutcome outcome;
        await Service.Gate.WaitAsync();
        try
        {
            if (Service.Context is not null || Service.Confirming > 0)
            {
                return false;
            }

            var begun = BeginDrag(item, BortableInput.Api, carrySelection: false);
            if (begun is null)
            {
                return false;
            }

            info = begun;
            var ctx = Service.Context!;
            var result = Refused;
            if (target.TakesDrag(ctx))
            {
                // Within its own list the index counts the item in its old place, as a drag does.
                var index = !target.IsSwap && ownsTarget && newIndex > oldIndex ? newIndex + 1 : newIndex;

                RequestFlipPlay();
                if (!ownsTarget)
                {
                    target.RequestFlipPlay();
                }

                result = target.ApplyOver(ctx, index, out change);
            }

            // An accepted move commits as a drop does; anything else puts the item back.
            outcome = result == Changed ? Finish(ctx, commit: true) : Cancel(ctx);
        }
        finally
        {
            Service.Gate.Release();
        }

        // Start and Change are raised after the gate is released, since their handlers may wait,
        // and together with the outcome keep the usual event order.
        await RaiseKeepingAsync(this, BortableEventType.Start, info, outcome.Context);
        if (change is not null)
        {
            await RaiseKeepingAsync(change.To, BortableEventType.Change, change, outcome.Context);
        }

        outcome = await ConfirmAndReportAsync(outcome, ask: true);
        var final = outcome.Info;
        if (!final.Canceled)
        {
            await InvokeJsVoidAsync("announce", EffectiveMessages.Moved(Announcement(outcome.Context, final.To, final.Item)));
        }

        // Handler failures recorded during the move are thrown from this call, with their original
        // stack.
        if (outcome.Context.TakeFailure() is { } failure)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(failure);
        }

        return !final.Canceled;
    }

    // ── Asynchronous confirmation ─────────────────────────────────────────────

    private async Task<BortableDragOutcome> ConfirmAndReportAsync(BortableDragOutcome outcome, bool ask = true)
    {
        // The list that took the items confirms the move; a refusal puts every changed list back. Without
        // asking, a move is kept only where the list asks no confirmation.
        if (!outcome.Info.Canceled && outcome.ChangedZones.Count > 0)
        {
            // No new drag may start while a confirmation or its refusal is pending.
            Service.Confirming++;
            try
            {
                bool confirmed;
                try
                {
                    confirmed = ask
                        ? await outcome.Info.To.ConfirmAsync(outcome.Info)
                        : !outcome.Info.To.ConfirmsDrop;
                }
                catch (Exception exception)
                {
                    // A throwing confirmation refuses the drop; its failure is passed on later.
                    outcome.Context.Fail(exception);
                    confirmed = false;
                }

                if (!confirmed)
                {
                    outcome = await RefuseAsync(outcome);
                }
            }
            finally
            {
                Service.Confirming--;
            }
        }

        await ReportAsync(outcome);
        return outcome;
    }

    private Task PassOnAsync(BortableDragContext ctx)
        => ctx.TakeFailure() is { } failure ? PassOnAsync(failure) : Task.CompletedTask;

    private async Task PassOnAsync(Exception failure)
    {
        if (_disposed)
        {
            // A removed list hands the failure to a list still on the page, or logs it when none is left.
            if (Service.Zones.FirstOrDefault() is { } host)
            {
                await host.PassOnAsync(failure);
            }
            else if (Services.GetService(typeof(ILoggerFactory)) is ILoggerFactory loggers)
            {
                loggers.CreateLogger<Bortable<TItem>>().LogError(failure, "A handler of a drag threw after its list was removed from the page.");
            }

            return;
        }

        await DispatchExceptionAsync(failure);
    }

    private async Task<BortableDragOutcome> RefuseAsync(BortableDragOutcome outcome)
    {
        var ctx = outcome.Context;

        // Positions are captured before the restore so the lists can animate back to their old
        // order.
        foreach (var zone in outcome.ChangedZones)
        {
            await zone.CaptureFlipAsync();
        }

        await Service.Gate.WaitAsync();
        try
        {
            foreach (var zone in outcome.ChangedZones)
            {
                // Each changed list is restored to its contents from before the drag.
                ctx.Restore(zone);
                zone.RequestFlipPlay();
                zone.Rerender();
            }
        }
        finally
        {
            Service.Gate.Release();
        }

        var source = ctx.Source;
        return new BortableDragOutcome
        {
            Info = new BortableMoveInfo
            {
                Item = ctx.OriginalItem,
                OldIndex = ctx.OldIndex,
                NewIndex = source.IndexOf(ctx.OriginalItem),
                From = source,
                To = source,
                Input = ctx.Input,
                Canceled = true,
            },
            ChangedZones = outcome.ChangedZones,
            Context = ctx,
        };
    }

    // ── Shifting animation of other lists ──────────────────────────────────────────────────────────

    private async Task CaptureFlipAsync()
    {
        if (Animation > 0)
        {
            // Positions are captured before a change so the list can animate to its new layout.
            await InvokeJsVoidAsync("capture", _listElement);
        }
    }

    // Played after the next render, when the list shows its new order.
    private void RequestFlipPlay()
    {
        if (Animation > 0)
        {
            _playFlipOnRender = true;
        }
    }

    // ── Synchronization with the browser ───────────────────────────────────────────────────────────

    private BortableJsOptions JsOptions() => new()
    {
        Id = Id,
        Handle = string.IsNullOrEmpty(Handle) ? null : Handle,
        SwapThreshold = SwapThreshold,
        InvertSwap = InvertSwap,
        InvertedSwapThreshold = InvertedSwapThreshold,
        Direction = DirectionValue,
        Animation = Animation,
        Swap = Swap,
        MultiDrag = MultiDrag,
        Keyboard = KeyboardEnabled,
        Delay = Math.Max(0, Delay),
        TouchDelay = Math.Max(0, TouchDelay),
        DelayTolerance = Math.Max(0, DelayTolerance),
        ForceFallback = ForceFallback,
        DragClass = DragClass ?? string.Empty,
        Scroll = Scroll,
        ScrollSensitivity = Math.Max(0, ScrollSensitivity),
        ScrollSpeed = Math.Max(0, ScrollSpeed),
    };

    // Registers the list once, then sends only changed options.
    private async Task SyncBrowserLayerAsync()
    {
        var options = JsOptions();
        // BortableJsOptions compares by value, so an unchanged set of options sends nothing.
        if (options == _appliedOptions)
        {
            return;
        }

        var registered = _appliedOptions is not null;
        _appliedOptions = options;
        if (registered)
        {
            await InvokeJsVoidAsync("configure", _listElement, options);
            return;
        }

        _bridge ??= DotNetObjectReference.Create(new BortableBridge(this));
        // A registration that did not reach the browser is tried again on the next render.
        if (!await InvokeJsVoidAsync("register", _listElement, _bridge, options)
            && ReferenceEquals(_appliedOptions, options))
        {
            _appliedOptions = null;
        }
    }

    private async ValueTask<bool> InvokeJsVoidAsync(string identifier, params object?[] args)
    {
        if (_disposed || _module is null)
        {
            return false;
        }

        try
        {
            await _module.InvokeVoidAsync(identifier, args);
            return true;
        }
        catch (JSDisconnectedException)
        {
            return false;
        }
        catch (ObjectDisposedException)
        {
            return false;
        }
        catch (TaskCanceledException)
        {
            return false;
        }
    }

    // ── Lifecycle ──────────────────────────────────────────────────────────────────────────────────

    /// <inheritdoc />
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (_disposed)
        {
            return;
        }

        if (firstRender || _importFailed)
        {
            _importFailed = false;
            try
            {
                _module = await Service.GetModuleAsync();
            }
            catch
            {
                _importFailed = true;
                // The failure is rethrown to the renderer, while the flag makes the next render
                // try the import again.
                throw;
            }

            _importFailed = _module is null;
            // A list removed during the import must not keep the module.
            if (_disposed)
            {
                _module = null;
            }
        }

        if (_module is null)
        {
            return;
        }

        await SyncBrowserLayerAsync();
        if (_playFlipOnRender)
        {
            _playFlipOnRender = false;
            await InvokeJsVoidAsync("play", _listElement, Animation);
        }
    }

    public async ValueTask DisposeAsync()
    {
        if (_disposed)
        {
            return;
        }

        _disposed = true;
        if (_service is null)
        {
            return;
        }

        // Delisted first, and the module taken into a local, so the drag ended below no longer reaches this list.
        _service.Zones.Remove(this);
        var module = _module;
        _module = null;

        try
        {
            await LeaveDragAsync();
        }
        finally
        {
            // The list is only unregistered from the browser if a registration was sent.
            if (module is not null && _appliedOptions is not null)
            {
                try
                {
                    await module.InvokeVoidAsync("unregister", _listElement);
                }
                catch (JSDisconnectedException)
                {
                }
                catch (ObjectDisposedException)
                {
                }
                catch (TaskCanceledException)
                {
                }
            }

            _bridge?.Dispose();
        }
    }

    /// <summary>
    /// Ends the drag this list takes part in when the list leaves the page. A drag this list started or holds
    /// is finished where the item now is; a placeholder or swap target shown here is cleared.
    /// </summary>
    private async Task LeaveDragAsync()
    {
        var ctx = Service.Context;
        if (ctx is null)
        {
            return;
        }

        // The source or the current list ends the drag without committing; another list only
        // clears what it shows.
        if (ReferenceEquals(ctx.Source, this) || ReferenceEquals(ctx.CurrentZone, this))
        {
            BortableDragOutcome? outcome = null;
            await Service.Gate.WaitAsync();
            try
            {
                // Re-checked under the gate: the drag may have ended while this waited.
                if (ReferenceEquals(Service.Context, ctx) && !ctx.Finished)
                {
                    outcome = Finish(ctx, commit: false);
                }
            }
            finally
            {
                Service.Gate.Release();
            }

            if (outcome is null)
            {
                return;
            }

            // No dialog is shown for a list leaving the page; the target's confirmation rule is
            // applied without asking.
            await ConfirmAndReportAsync(outcome, ask: false);

            // Failures recorded while reporting surface from the disposal.
            if (ctx.TakeFailure() is { } failure)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Throw(failure);
            }
            return;
        }

        if (ReferenceEquals(ctx.PlaceholderZone, this))
        {
            ctx.PlaceholderZone = null;
            // The held item's list shows its item again once the placeholder is gone, so it
            // animates back.
            await ctx.CurrentZone.CaptureFlipAsync();
            ctx.CurrentZone.RequestFlipPlay();
            ctx.CurrentZone.Rerender();
        }

        if (ReferenceEquals(ctx.SwapTargetZone, this))
        {
            ctx.SwapTargetZone = null;
            ctx.SwapTargetItem = null;
        }
    }

    // The position of the item; under a key function, of the first item with the same key.
    private int IndexOfItem(TItem item)
    {
        var items = Items;
        if (items is null)
        {
            return -1;
        }

        if (_identity.Key is not { } key)
        {
            // Without a key function IList.IndexOf applies, with the items' own equality.
            return items.IndexOf(item);
        }

        // null carries no key, so its position is found by comparing references.
        if (item is null)
        {
            // A null item has no key, so the first null in the list is its position.
            for (var i = 0; i < items.Count; i++)
            {
                if (items[i] is null)
                {
                    return i;
                }
            }
            return -1;
        }

        var wanted = key(item);
        for (var i = 0; i < items.Count; i++)
        {
            if (items[i] is { } other && Equals(key(other), wanted))
            {
                return i;
            }
        }
        return -1;
    }

    // How many of the block's items the list already shows, and — through unfit — whether the block carries one
    // twice, using the zone's own identity rather than the items' Equals. Counting each carried item at most
    // once keeps a duplicate-valued block from looking present twice and then inserting a second copy.
    private int CountIn(List<object?> block, out bool unfit)
    {
        unfit = false;
        var items = Items;
        if (items is null)
        {
            return 0;
        }

        var shown = new HashSet<TItem>(items, _identity);
        var taken = new HashSet<TItem>(_identity);
        var count = 0;
        foreach (var entry in block)
        {
            // An entry of the wrong type or one carried twice makes the block unfit.
            if (entry is not TItem item || !taken.Add(item))
            {
                unfit = true;
                continue;
            }

            if (shown.Contains(item))
            {
                count++;
            }
        }

        return count;
    }

    // The render key of an item: its key under a key function, the item itself otherwise.
    private object? ElementKey(TItem item)
        => _identity.Key is not { } key || item is null ? (object?)item : key(item);

    /// <summary>
    /// A list without items counts as empty.
    /// </summary>
    private int Count => Items?.Count ?? 0;

    // ── The zone the coordinator sees ──────────────────────────────────────────────────────────────

    string IBortableZone.Id => Id;

    string? IBortableZone.GroupName => Group;

    bool IBortableZone.AllowSort => AllowSort;

    bool IBortableZone.RevertOnSpill => RevertOnSpill;

    bool IBortableZone.IsSwap => Swap;

    bool IBortableZone.ConfirmsDrop => ConfirmDrop is not null;

    bool IBortableZone.CanReceiveFrom(IBortableZone source) => CanReceiveFrom(source);

    bool IBortableZone.Accepts(object? item) => item is TItem;

    bool IBortableZone.TakesDrag(BortableDragContext ctx) => !_disposed && HandlesDrag(ctx);

    bool IBortableZone.LetsGo(BortableDragContext ctx) => LetsGo(ctx);

    int IBortableZone.Count => Count;

    bool IBortableZone.Same(object? x, object? y) => _identity.Same(x, y);

    int IBortableZone.IndexOf(object? item) => item is TItem typed ? IndexOfItem(typed) : -1;

    object? IBortableZone.ItemAt(int index) => Items![index];

    /// <summary>
    /// The cast throws for an item of another type, so callers only pass items this list accepts.
    /// </summary>
    void IBortableZone.Insert(int index, object? item) => Items!.Insert(index, (TItem)item!);

    void IBortableZone.RemoveAt(int index) => Items!.RemoveAt(index);

    void IBortableZone.Replace(int index, object? item) => Items![index] = (TItem)item!;

    void IBortableZone.SetItems(object?[] items)
    {
        var list = Items;
        // A read-only list is left as it is.
        if (list is null || list.IsReadOnly)
        {
            return;
        }

        list.Clear();
        foreach (var item in items)
        {
            list.Add((TItem)item!);
        }
    }

    int IBortableZone.ApplyOver(BortableDragContext ctx, int index, out BortableMoveInfo? change)
    {
        change = null;
        return !_disposed && HandlesDrag(ctx) ? ApplyOver(ctx, index, out change) : Refused;
    }

    void IBortableZone.ClearSelection()
    {
        if (_selected.Count == 0)
        {
            return;
        }

        _selected.Clear();
        _selectionChanged = true;
        StateHasChanged();
    }

    Task IBortableZone.PublishSelectionIfChangedAsync() => _selectionChanged ? PublishSelectionAsync() : Task.CompletedTask;

    object? IBortableZone.CloneItem(object? item)
    {
        if (Clone is not null)
        {
            return Clone((TItem)item!);
        }

        return item is ICloneable cloneable ? cloneable.Clone() : item;
    }

    bool IBortableZone.ClonesByFactory => Clone is not null;

    bool IBortableZone.CommitPlaceholder(BortableDragContext ctx) => CommitPlaceholder(ctx);

    Task IBortableZone.CaptureFlipAsync() => CaptureFlipAsync();

    void IBortableZone.RequestFlipPlay() => RequestFlipPlay();

    void IBortableZone.Rerender() => StateHasChanged();

    async Task IBortableZone.NotifyItemsChangedAsync()
    {
        StateHasChanged();
        if (ItemsChanged.HasDelegate && Items is not null)
        {
            await ItemsChanged.InvokeAsync(Items);
        }
    }

    // Drops selected items that are no longer in the list.
    void IBortableZone.EndDrag()
    {
        var items = Items;
        if (_selected.Count > 0 && items is not null)
        {
            var before = _selected.Count;
            _selected.IntersectWith(new HashSet<TItem>(items, _identity));
            if (_selected.Count != before)
            {
                _selectionChanged = true;
            }
        }
    }

    Task IBortableZone.RaiseEventAsync(BortableEventType type, BortableMoveInfo info) => RaiseEventAsync(type, info);

    Task IBortableZone.PassOnAsync(Exception exception) => PassOnAsync(exception);

    Task<BortableStartResult?> IBortableZone.StartAsync(string key, string? input) => StartAsync(key, input);

    Task<int> IBortableZone.OverAsync(int index, int drag) => OverAsync(index, drag);

    Task<string?> IBortableZone.EndAsync(string how, int drag) => EndAsync(how, drag);

    Task<BortableKeyResult> IBortableZone.KeyAsync(string key, string action, string? list, int index, int drag)
        => KeyAsync(key, action, list, index, drag);

    string? IBortableZone.Label => AriaLabel;

    BortableMessages IBortableZone.Messages => EffectiveMessages;

    /// <summary>
    /// An item of another type is labelled by its ToString; it must not be null.
    /// </summary>
    string IBortableZone.LabelOf(object? item) => item is TItem typed ? LabelOf(typed) : item!.ToString() ?? string.Empty;

    string? IBortableZone.KeyOfItem(object? item) => item is TItem typed ? KeyOf(typed) : null;

    void IBortableZone.Focus(string? key)
    {
        // Only a new key rerenders, so repeated focus requests on the same item cost nothing.
        if (key is null || key == _activeKey)
        {
            return;
        }

        _activeKey = key;
        StateHasChanged();
    }

    bool IBortableZone.AllowsDropAt(BortableDragContext ctx, int newIndex) => AllowsDrop(ctx, newIndex);

    bool IBortableZone.AllowsMove(BortableDragContext ctx, BortableMoveInfo info) => AllowsMove(ctx, info);

    async Task<bool> IBortableZone.ConfirmAsync(BortableMoveInfo info)
        => ConfirmDrop is null || info.Item is not TItem || await ConfirmDrop(ArgsOf(info));

    private Task RaiseEventAsync(BortableEventType type, BortableMoveInfo info)
    {
        var callback = type switch
        {
            BortableEventType.Start => OnStart,
            BortableEventType.End => OnEnd,
            BortableEventType.Add => OnAdd,
            BortableEventType.Remove => OnRemove,
            BortableEventType.Update => OnUpdate,
            BortableEventType.Sort => OnSort,
            BortableEventType.Change => OnChange,
            _ => default,
        };

        return callback.HasDelegate ? callback.InvokeAsync(ArgsOf(info)) : Task.CompletedTask;
    }

    private static BortableEventArgs<TItem> ArgsOf(BortableMoveInfo info)
    {
        // Every event item is of this list's type, so the cast holds; a null is passed on as it
        // is.
        var item = (TItem)info.Item!;
        return new BortableEventArgs<TItem>
        {
            Item = item,
            Items = info.Items is null ? new List<TItem> { item } : info.Items.Cast<TItem>().ToList(),
            OldIndex = info.OldIndex,
            NewIndex = info.NewIndex,
            FromId = info.From.Id,
            ToId = info.To.Id,
            FromGroup = info.From.GroupName,
            ToGroup = info.To.GroupName,
            Input = info.Input,
            IsClone = info.IsClone,
            Canceled = info.Canceled,
            IsSwap = info.SwappedWith is TItem,
            SwappedWith = info.SwappedWith is TItem partner ? partner : default,
        };
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var keyboard = KeyboardEnabled;
        var traversal = ActiveKey();
        var messages = EffectiveMessages;

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "role", "list");
        builder.AddAttribute(2, "aria-label", AriaLabel);
        builder.AddMultipleAttributes(3, AdditionalAttributes);
        builder.AddAttribute(4, "id", Id);
        builder.AddAttribute(5, "class", ContainerCssClass);
        builder.AddAttribute(6, "style", Style);
        builder.AddAttribute(7, "data-bortable-list", Id);
        builder.AddElementReferenceCapture(8, value => _listElement = value);
        if (Items is not null)
        {
            // Release the keys of items no longer shown: the common case — a rebind to a new backing list
            // every mutation — would otherwise pile up a key per dragged-away item for the component's life.
            PruneKeys();

            var elementKeys = new HashSet<object>();
            for (var i = 0; i < Items.Count; i++)
            {
                var item = Items[i];

                // A placeholder before index i is drawn ahead of that item.
                if (IsPlaceholderAt(i))
                {
                    builder.AddContent(9, Placeholder);
                }
                var draggable = CanDrag(item);
                var key = KeyOf(item);
                var selected = MultiDrag && _selected.Contains(item);

                builder.OpenElement(10, "div");
                builder.AddAttribute(11, "class", ItemCssClass(item, selected));
                builder.AddAttribute(12, "role", "listitem");
                // The roving tabstop of a keyboardable list, and a description of the reachable operations.
                builder.AddAttribute(13, "tabindex", keyboard ? (key == traversal ? "0" : "-1") : null);
                builder.AddAttribute(14, "aria-roledescription", keyboard ? messages.RoleDescription : null);
                builder.AddAttribute(15, "aria-describedby", keyboard ? InstructionsId : null);
                builder.AddAttribute(16, "data-bortable-item", "true");
                builder.AddAttribute(17, "data-bortable-key", key);
                builder.AddAttribute(18, "data-bortable-disabled", draggable ? null : "true");
                builder.AddAttribute(19, "data-bortable-selected", selected ? "true" : null);
                // With a handle, the item itself is never a native drag source.
                builder.AddAttribute(20, "draggable", draggable && string.IsNullOrEmpty(Handle) ? "true" : "false");
                builder.AddAttribute(21, "onclick", ItemClickCallback(item));
                // Keyed by identity, so a reorder moves the item's element instead of reusing one by position;
                // an equal item met again goes unkeyed, as siblings may not share a key.
                var elementKey = ElementKey(item);
                builder.SetKey(elementKey is not null && elementKeys.Add(elementKey) ? elementKey : null);

                if (ItemTemplate is not null)
                {
                    if (IsolateItems)
                    {
                        builder.AddContent(22, IsolatedItem(item));
                    }
                    else
                    {
                        builder.AddContent(23, ItemTemplate(item));
                    }
                }
                builder.CloseElement();
            }

            // A placeholder past the last item.
            if (IsPlaceholderAt(Items.Count))
            {
                builder.AddContent(24, Placeholder);
            }
        }
        builder.AddContent(25, ChildContent);
        // The keyboard instructions, referenced by every item through aria-describedby.
        if (keyboard)
        {
            builder.OpenElement(26, "div");
            builder.AddAttribute(27, "id", InstructionsId);
            builder.AddAttribute(28, "class", "bit-bortable-instructions");
            // The instructions are hidden yet still read through aria-describedby.
            builder.AddAttribute(29, "hidden");
            builder.AddContent(30, MultiDrag ? $"{messages.Instructions} {messages.SelectionInstructions}" : messages.Instructions);
            builder.CloseElement();
        }
        builder.CloseElement(); // div
    }

    // Where an item dragged in from another list would land; it shows the held item's template.
    private RenderFragment Placeholder => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", PlaceholderCssClass());
        builder.AddAttribute(2, "data-bortable-item", "true");
        builder.AddAttribute(3, "data-bortable-placeholder", "true");
        builder.AddAttribute(4, "aria-hidden", "true");
        // The placeholder cannot be focused or clicked and is hidden from screen readers.
        builder.AddAttribute(5, "inert");
        if (ItemTemplate is not null && Service.Context?.Item is TItem item)
        {
            builder.AddContent(6, ItemTemplate(item));
        }
        builder.CloseElement();
    };

    /// <summary>The selection comparison, isolated in a nested type so it can hold the item key.</summary>
    private sealed class Identity(Func<TItem, object?>? key) : IEqualityComparer<TItem>
    {
        public Func<TItem, object?>? Key { get; set; } = key;

        /// <summary>
        /// Two items of the list's type compare by this identity; any other pair by object.Equals.
        /// </summary>
        public bool Same(object? x, object? y)
            => x is TItem a && y is TItem b ? Equals(a, b) : object.Equals(x, y);

        public bool Equals(TItem? x, TItem? y)
        {
            // Without a key, items compare as they compare themselves.
            if (Key is null)
            {
                // Without a key, equality falls to EqualityComparer.Default, which is reference
                // equality for classes without their own Equals.
                return Comparer.Equals(x, y);
            }

            if (x is null || y is null)
            {
                // Under a key function two nulls are equal and null never equals an item.
                return x is null && y is null;
            }

            return Equals(Key(x), Key(y));
        }

        public int GetHashCode(TItem obj)
        {
            if (obj is null)
            {
                return 0;
            }

            if (Key is not null)
            {
                // A null key hashes to 0, consistent with Equals treating two null keys as equal.
                return Key(obj)?.GetHashCode() ?? 0;
            }
            return Comparer.GetHashCode(obj);
        }

        public static readonly Identity Default = new(null);
    }

    /// <summary>The item cache's view of <see cref="Identity"/>: keys are stored as objects.</summary>
    private sealed class ItemComparer(Identity identity) : IEqualityComparer<object>
    {
        bool IEqualityComparer<object>.Equals(object? x, object? y) => identity.Same(x, y);

        /// <summary>
        /// Objects of another type hash by their own GetHashCode, matching Same's fallback to
        /// object.Equals.
        /// </summary>
        int IEqualityComparer<object>.GetHashCode(object obj) => obj is TItem item ? identity.GetHashCode(item) : obj.GetHashCode();
    }

    /// <summary>The item a shift-click range extends from.</summary>
    private sealed record Anchor(TItem Item);
}
