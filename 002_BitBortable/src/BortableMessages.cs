namespace Bit.Bortable;

/// <summary>
/// Formatters for screen reader announcements describing a Bortable drag operation.
/// <see cref="Default"/> holds the library's wording.
/// </summary>
public class BortableMessages
{
    /// <summary>
    /// The location suffix of a message: " in " and the list's name, or nothing when the list has none.
    /// </summary>
    private static string In(string? list)
        => list is not null ? " in " + list : "";

    /// <summary>
    /// The instructions announced for a keyboard drag, covering how the item is moved and the other key commands.
    /// </summary>
    public string Instructions { get; init; } = "To pick up the item, press Space or Enter. While it is picked up, the arrow keys move it, Home and End move it to the start or the end of its list, Space or Enter drops it, and Escape puts it back.";

    /// <summary>
    /// The selection instructions announced for a keyboard drag when selection is enabled.
    /// </summary>
    public string SelectionInstructions { get; init; } = "Shift and Space select or deselect the item; picking up a selected item carries the whole selection.";

    /// <summary>
    /// The accessible description of a draggable item.
    /// </summary>
    public string RoleDescription { get; init; } = "sortable item";

    /// <summary>Formatter for picking up an item.</summary>
    public Func<BortableAnnouncement, string> PickedUp { get; init; }
        = a => $"Picked up {a.Item}. It is at position {a.Position} of {a.Count}{In(a.List)}.";

    /// <summary>Formatter for a keyboard move.</summary>
    public Func<BortableAnnouncement, string> Moved { get; init; }
        = a => $"{a.Item} moved to position {a.Position} of {a.Count}{In(a.List)}.";

    /// <summary>Formatter for the swap-drag target preview.</summary>
    /// <remarks>When <see cref="BortableAnnouncement.Target"/> is null there is nothing to swap with.</remarks>
    public Func<BortableAnnouncement, string> SwapTarget { get; init; }
        = a => a.Target is null
            ? a.Item + " will stay where it is."
            : a.Item + " will trade places with " + a.Target + ".";

    /// <summary>Formatter for a drop.</summary>
    /// <remarks>
    /// Says the item is back at its position when <see cref="BortableAnnouncement.Returned"/> is true.
    /// </remarks>
    public Func<BortableAnnouncement, string> Dropped { get; init; }
        = a => a.Returned
            ? $"Dropped {a.Item}. It is back at position {a.Position} of {a.Count}{In(a.List)}."
            : $"Dropped {a.Item} at position {a.Position} of {a.Count}{In(a.List)}.";

    /// <summary>Formatter for a cancelled drag.</summary>
    public Func<BortableAnnouncement, string> Canceled { get; init; }
        = a => $"Cancelled. {a.Item} is back at position {a.Position} of {a.Count}{In(a.List)}.";

    /// <summary>Formatter for an item that cannot be moved to where it is.</summary>
    public Func<BortableAnnouncement, string> Refused { get; init; }
        = a => a.Item + " cannot be moved there.";

    /// <summary>Formatter for an item whose position is locked.</summary>
    public Func<BortableAnnouncement, string> Locked { get; init; }
        = a => a.Item + " cannot be moved.";

    /// <summary>Formatter for adding an item to the selection.</summary>
    public Func<BortableAnnouncement, string> Selected { get; init; }
        = a => $"{a.Item} selected. {a.Selected} {(a.Selected == 1 ? "item" : "items")} selected.";

    /// <summary>Formatter for removing an item from the selection.</summary>
    public Func<BortableAnnouncement, string> Deselected { get; init; }
        = a => $"{a.Item} not selected. {a.Selected} {(a.Selected == 1 ? "item" : "items")} selected.";

    /// <summary>The library's defaults.</summary>
    public static BortableMessages Default { get; } = new();
}
