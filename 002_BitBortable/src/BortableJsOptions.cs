namespace Bit.Bortable;

/// <summary>
/// Wire shape of one zone's options for the JS library.
/// </summary>
internal sealed record BortableJsOptions
{
    /// <summary>
    /// Serialized for the JS library, so each property name is a key it reads; renaming one changes
    /// the JSON it receives.
    /// </summary>
    public required string Id { get; init; }

    public string? Handle { get; init; }

    public double SwapThreshold { get; init; }

    public bool InvertSwap { get; init; }

    public double InvertedSwapThreshold { get; init; }

    /// <summary>
    /// Direction and DragClass are required, so every options object carries them.
    /// </summary>
    public required string Direction { get; init; }

    public int Animation { get; init; }

    public bool Swap { get; init; }

    public bool MultiDrag { get; init; }

    public bool Keyboard { get; init; }

    /// <summary>Delay in milliseconds before a drag starts.</summary>
    public int Delay { get; init; }

    /// <summary>Delay in milliseconds before a touch drag starts.</summary>
    public int TouchDelay { get; init; }

    public int DelayTolerance { get; init; }

    public bool ForceFallback { get; init; }

    public required string DragClass { get; init; }

    public bool Scroll { get; init; }

    public int ScrollSensitivity { get; init; }

    public int ScrollSpeed { get; init; }
}
