namespace Bit.Bortable;

/// <summary>
/// Arguments for reorder, move and sort-change events, typed by item.
/// </summary>
/// <typeparam name="TItem">The type of the items in the list.</typeparam>
public sealed class BortableEventArgs<TItem>
{
    /// <summary>
    /// Every value lives in a readonly field set through an init-only property that reads it back, so
    /// it is fixed when the args are built.
    /// </summary>
    private readonly TItem item;
    /// <summary>
    /// Defaults to empty, so args built without Items never hold null here.
    /// </summary>
    private readonly IReadOnlyList<TItem> items = [];
    /// <summary>
    /// OldIndex counts in the source list and NewIndex in the target list; they are not comparable
    /// when FromId and ToId differ.
    /// </summary>
    private readonly int oldIndex;
    private readonly int newIndex;
    private readonly string fromId = "";
    private readonly string toId = "";
    private readonly string? fromGroup;
    private readonly string? toGroup;
    private readonly BortableInput input;
    private readonly bool isClone;
    private readonly bool canceled;
    private readonly bool isSwap;
    /// <summary>
    /// Left at default when IsSwap is false, even though the setter takes a non-nullable TItem.
    /// </summary>
    private readonly TItem? swappedWith;

    /// <summary>The item that was dragged.</summary>
    public TItem Item { get => item; init => item = value; }

    /// <summary>The items that moved with the drag, <see cref="Item"/> included.</summary>
    public IReadOnlyList<TItem> Items { get => items; init => items = value; }

    /// <summary>Index of the item in the original list.</summary>
    public int OldIndex { get => oldIndex; init => oldIndex = value; }

    /// <summary>Index of the item in its target list now.</summary>
    public int NewIndex { get => newIndex; init => newIndex = value; }

    /// <summary>The id of the list the item was dragged out of.</summary>
    public string FromId { get => fromId; init => fromId = value; }

    /// <summary>The id of the list the item was dropped into.</summary>
    public string ToId { get => toId; init => toId = value; }

    /// <summary>The source list's group name.</summary>
    public string? FromGroup { get => fromGroup; init => fromGroup = value; }

    /// <summary>The target list's group name.</summary>
    public string? ToGroup { get => toGroup; init => toGroup = value; }

    /// <summary>How the drag was carried out.</summary>
    public BortableInput Input { get => input; init => input = value; }

    /// <summary>True when the drag copied the item rather than moving it.</summary>
    public bool IsClone { get => isClone; init => isClone = value; }

    /// <summary>True when the drag was cancelled.</summary>
    public bool Canceled { get => canceled; init => canceled = value; }

    /// <summary>True when the drag exchanged the item with another item.</summary>
    public bool IsSwap { get => isSwap; init => isSwap = value; }

    /// <summary>When <see cref="IsSwap"/> is true: the item that <see cref="Item"/> swapped places with.</summary>
    public TItem SwappedWith { get => swappedWith!; init => swappedWith = value; }
}
