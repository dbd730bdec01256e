namespace Bit.Bortable;

/// <summary>
/// One drag in progress: what is held, where it came from and where it is now, what the drag shows
/// in the lists, the lists it changed with their items from before, and the handler failures it
/// keeps until they are passed on.
/// </summary>
internal sealed class BortableDragContext
{
    // The lists in the order the drag first changed them, each with its items from before.
    private readonly List<IBortableZone> _touched = new();
    private readonly Dictionary<IBortableZone, object?[]> _before = new(ReferenceEqualityComparer.Instance);
    private readonly List<Exception> _failures = new();

    public int Id { get; init; }
    public object? Item { get; set; }
    public object? OriginalItem { get; init; }
    public required IBortableZone Source { get; init; }
    public required IBortableZone CurrentZone { get; set; }
    public int OldIndex { get; init; }
    public BortablePull PullMode { get; init; }
    public BortableInput Input { get; init; }
    public List<object?>? MultiItems { get; set; }
    public IBortableZone? PlaceholderZone { get; set; }
    public int PlaceholderIndex { get; set; }
    public IBortableZone? SwapTargetZone { get; set; }
    public object? SwapTargetItem { get; set; }
    public object? SwappedWith { get; set; }
    public bool Finished { get; set; }
    public IReadOnlyList<IBortableZone> TouchedZones => _touched;

    // Records the list and its items the first time the drag is about to change it.
    public void Touch(IBortableZone zone)
    {
        if (_before.ContainsKey(zone))
        {
            return;
        }

        var items = new object?[zone.Count];
        for (var i = 0; i < items.Length; i++)
        {
            items[i] = zone.ItemAt(i);
        }

        _before[zone] = items;
        _touched.Add(zone);
    }

    // Whether the list's items now differ from those recorded when the drag first touched it.
    public bool Changed(IBortableZone zone)
    {
        if (!_before.TryGetValue(zone, out var items))
        {
            return false;
        }

        if (items.Length != zone.Count)
        {
            return true;
        }

        for (var i = 0; i < items.Length; i++)
        {
            if (!zone.Same(items[i], zone.ItemAt(i)))
            {
                return true;
            }
        }

        return false;
    }

    // Puts the recorded items back into the list.
    public void Restore(IBortableZone zone)
    {
        if (_before.TryGetValue(zone, out var items))
        {
            zone.SetItems(items);
        }
    }

    public void Fail(Exception exception) => _failures.Add(exception);

    // The failures kept so far, one as it is and several together, and forgets them.
    public Exception? TakeFailure()
    {
        Exception? failure = _failures.Count switch
        {
            0 => null,
            1 => _failures[0],
            _ => new AggregateException(_failures),
        };
        _failures.Clear();
        return failure;
    }
}
