using System;

namespace Bit.Bortable;

/// <summary>
/// Shared Bortable behavior. Assign to <c>&lt;Bortable&gt;</c>'s
/// <c>Options</c> to apply to every list (e.g. from a layout), without
/// repeating attributes. Only the values that are set are applied to a list.
/// </summary>
public sealed class BortableOptions
{
    /// <summary>
    /// Copies only the values that are set onto the list; a null property leaves the list's own
    /// value untouched, so options never reset a list to defaults. A later assignment to the same
    /// list overwrites values set earlier.
    /// </summary>
    internal void ApplyTo<TItem>(Bortable<TItem> list)
    {
        // Pattern match unwraps the nullable, so an explicit 0 or false is still applied, e.g.
        // Animation = 0 turns animation off rather than being skipped.
        if (Animation is { } animation)
        {
            list.Animation = animation;
        }

        if (SwapThreshold is { } swapThreshold)
        {
            list.SwapThreshold = swapThreshold;
        }

        if (Delay is { } delay)
        {
            list.Delay = delay;
        }

        if (TouchDelay is { } touchDelay)
        {
            list.TouchDelay = touchDelay;
        }

        if (DelayTolerance is { } delayTolerance)
        {
            list.DelayTolerance = delayTolerance;
        }

        if (ForceFallback is { } forceFallback)
        {
            list.ForceFallback = forceFallback;
        }

        if (Scroll is { } scroll)
        {
            list.Scroll = scroll;
        }

        if (ScrollSensitivity is { } scrollSensitivity)
        {
            list.ScrollSensitivity = scrollSensitivity;
        }

        if (ScrollSpeed is { } scrollSpeed)
        {
            list.ScrollSpeed = scrollSpeed;
        }

        if (Keyboard is { } keyboard)
        {
            list.Keyboard = keyboard;
        }

        if (RevertOnSpill is { } revertOnSpill)
        {
            list.RevertOnSpill = revertOnSpill;
        }

        // Messages is assigned as one reference, not merged: the list receives this object and any
        // messages the list set itself are replaced.
        if (Messages is not null)
        {
            list.Messages = Messages;
        }

        // An empty string is not null, so it is still applied and replaces the list's class.
        if (GhostClass is not null)
        {
            list.GhostClass = GhostClass;
        }

        if (ChosenClass is not null)
        {
            list.ChosenClass = ChosenClass;
        }

        if (DragClass is not null)
        {
            list.DragClass = DragClass;
        }

        if (SwapClass is not null)
        {
            list.SwapClass = SwapClass;
        }

        if (SelectedClass is not null)
        {
            list.SelectedClass = SelectedClass;
        }
    }

    /// <summary>Animation duration in ms (0 disables the animation).</summary>
    public int? Animation { get; set; }

    /// <summary>
    /// Cursor-to-item overlap ratio (0-1) that decides which direction the
    /// neighbor reflows during a drag.
    /// </summary>
    public double? SwapThreshold { get; set; }

    /// <summary>Press-and-hold delay (ms) before a drag starts; 0 = no delay.</summary>
    public int? Delay { get; set; }

    /// <summary>Press-and-hold delay for touch only.</summary>
    public int? TouchDelay { get; set; }

    /// <summary>Pointer movement in px before a delayed drag is cancelled.</summary>
    public int? DelayTolerance { get; set; }

    /// <summary>
    /// Uses the built-in mirror instead of the browser's HTML5 drag image.
    /// </summary>
    public bool? ForceFallback { get; set; }

    /// <summary>Auto-scrolls a scrolling ancestor near its edges while dragging.</summary>
    public bool? Scroll { get; set; }

    /// <summary>Edge distance (px) that triggers autoscroll.</summary>
    public int? ScrollSensitivity { get; set; }

    /// <summary>Autoscroll speed.</summary>
    public int? ScrollSpeed { get; set; }

    /// <summary>
    /// Enables keyboard navigation of the list's items.
    /// </summary>
    public bool? Keyboard { get; set; }

    /// <summary>
    /// When a drop happens outside every connected list, snaps the item back
    /// to its origin.
    /// </summary>
    public bool? RevertOnSpill { get; set; }

    /// <summary>Shared announcement text overrides (see the list's <c>Messages</c>).</summary>
    public BortableMessages? Messages { get; set; }

    /// <summary>CSS class given to the placeholder (ghost) element.</summary>
    public string? GhostClass { get; set; }

    /// <summary>CSS class given to the drag origin item.</summary>
    public string? ChosenClass { get; set; }

    /// <summary>CSS class given to the dragged item itself.</summary>
    public string? DragClass { get; set; }

    /// <summary>CSS class given to temporarily swapped items.</summary>
    public string? SwapClass { get; set; }

    /// <summary>CSS class given to keyboard-selected items.</summary>
    public string? SelectedClass { get; set; }
}

/// <summary>
/// The caller's configuration of the shared options, registered by AddBitBortableServices.
/// </summary>
internal sealed class BortableConfiguration(Action<BortableOptions> configure)
{
    public void Apply(BortableOptions options) => configure(options);
}
