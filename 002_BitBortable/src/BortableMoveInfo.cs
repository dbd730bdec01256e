namespace Bit.Bortable;

/// <summary>
/// Everything known about a drag at the moment it ends.
/// </summary>
internal sealed class BortableMoveInfo
{
    /// <summary>The item itself.</summary>
    public required object Item { get; init; }

    /// <summary>
    /// The items that moved with the drag, the primary first.
    /// </summary>
    public IReadOnlyList<object> Items { get; init; }

    /// <summary>
    /// Index of the item in the original list.
    /// </summary>
    public int OldIndex { get; init; }

    /// <summary>
    /// Index of the item in its target list now.
    /// </summary>
    public int NewIndex { get; init; }

    /// <summary>The list the item was dragged from.</summary>
    public required IBortableZone From { get; init; }

    /// <summary>The list it was dropped into.</summary>
    public required IBortableZone To { get; init; }

    /// <summary>How the drag was carried out.</summary>
    public BortableInput Input { get; init; }

    /// <summary>
    /// True when the item was copied rather than moved.
    /// </summary>
    public bool IsClone { get; init; }

    /// <summary>True when the drag was cancelled.</summary>
    public bool Canceled { get; init; }

    /// <summary>The item a swap exchanged places with, else null.</summary>
    public object? SwappedWith { get; init; }
}
