namespace Bit.Bortable;

/// <summary>Result of one keyboard command from the library.</summary>
internal sealed class BortableKeyResult
{
    /// <summary>True when a drag now holds the item.</summary>
    public bool Dragging { get; init; }

    /// <summary>The text to announce, or null.</summary>
    public string? Announce { get; init; }

    /// <summary>The list the drag now holds.</summary>
    public string? List { get; init; }

    /// <summary>The key to focus after a re-render.</summary>
    public string? Key { get; init; }

    /// <summary>Each zone's list of keys, or null.</summary>
    public string[]? Lists { get; init; }

    /// <summary>The target key, or null.</summary>
    public string? Target { get; init; }

    /// <summary>
    /// Drag defaults to 0 when unset; all members are init-only, so a result is fixed once built
    /// and returned through the bridge.
    /// </summary>
    public int Drag { get; init; }
}
