namespace Bit.Bortable;

/// <summary>The axis a sort's movement follows.</summary>
public enum BortableDirection
{
    Auto,
    Horizontal,
    Vertical
}

/// <summary>What a drag out of a sort does with the item (<c>Move</c> the default).</summary>
public enum BortablePull
{
    /// <summary>
    /// Listed first, so Move is the default value.
    /// </summary>
    Move,
    None,
    Clone
}

/// <summary>The input a sort's movement came from.</summary>
public enum BortableInput
{
    Mouse,
    Touch,
    Pen,
    Keyboard,
    /// <summary>
    /// A movement started from code rather than a pointer or key.
    /// </summary>
    Api
}
