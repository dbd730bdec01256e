namespace Bit.Bortable;

/// <summary>
/// Result of starting a drag through the bridge.
/// </summary>
internal sealed class BortableStartResult
{
    /// <summary>Each zone's list of keys.</summary>
    public required string[] Lists { get; init; }

    /// <summary>
    /// Only Lists is required; the others may be left at their defaults.
    /// </summary>
    public string? Announce { get; init; }

    public bool Clone { get; init; }

    public int Drag { get; init; }
}
