namespace Bit.Bortable;

/// <summary>
/// Outcome of a drag, handed from the source zone to the zones it affected.
/// </summary>
internal sealed class BortableDragOutcome
{
    /// <summary>
    /// The move itself: the primary item, its positions and the zones it was dragged from and dropped into.
    /// </summary>
    public required BortableMoveInfo Info { get; init; }

    /// <summary>
    /// True when the changes were applied to the lists directly.
    /// </summary>
    public bool ListChanged { get; init; }

    /// <summary>
    /// The zones whose list changed.
    /// </summary>
    public required IReadOnlyList<IBortableZone> ChangedZones { get; init; }

    /// <summary>
    /// True when the source zone's list changed.
    /// </summary>
    public bool SourceChanged { get; init; }

    /// <summary>
    /// The drag session that produced this outcome.
    /// </summary>
    public required BortableDragContext Context { get; init; }
}
