namespace Bit.Bortable;

/// <summary>
/// The context handed to a <see cref="BortableMessages"/> formatter: the item and where it is now.
/// </summary>
/// <remarks>
/// Positions are 1-based.
/// </remarks>
public sealed class BortableAnnouncement
{
    /// <summary>
    /// Positions are 1-based: an item at list index 2 in a list of five gives Position 3 and Count
    /// 5, read as position 3 of 5.
    /// </summary>
    private readonly int oldPosition;
    /// <summary>
    /// These back OldPosition and FromList, which formatters read back.
    /// </summary>
    private readonly string? fromList;

    /// <summary>The text of the item being dragged.</summary>
    public required string Item { get; init; }

    /// <summary>The item's 1-based position.</summary>
    public int Position { get; init; }

    /// <summary>The number of items in its list.</summary>
    public int Count { get; init; }

    /// <summary>
    /// The list's accessible name, or null when the list has none: the default formatters then omit the location.
    /// </summary>
    public string? List { get; init; }

    /// <summary>The 1-based position the item left.</summary>
    public int OldPosition { get => oldPosition; init => oldPosition = value; }

    /// <summary>The accessible name of the list the item left.</summary>
    public string? FromList { get => fromList; init => fromList = value; }

    /// <summary>
    /// True when the item was dropped back where it was picked up; <see cref="BortableMessages.Dropped"/> then says it is back.
    /// </summary>
    public bool Returned { get; init; }

    /// <summary>
    /// The item the dragged item would trade places with, or null when it would stay where it is.
    /// </summary>
    public string? Target { get; init; }

    /// <summary>
    /// The number of items selected.
    /// </summary>
    public int Selected { get; init; }
}
