/*
 * Declares what each sort zone exposes to the shared coordination: its settings and messages,
 * index-based access to its items, selection and cloning, placement of a dragged item with FLIP
 * animation hooks, event raising and confirmation, and the start, over, end and key entry points.
 * The service keeps its zones in a set compared by reference, so two zones stay distinct even
 * where their Equals would call them equal.
 */
namespace Bit.Bortable;

// The coordination's view of a zone: the zones reach each other through it.
internal interface IBortableZone
{
    string Id { get; }
    string GroupName { get; }
    bool AllowSort { get; }
    bool RevertOnSpill { get; }
    bool IsSwap { get; }
    bool ConfirmsDrop { get; }
    string Label { get; }
    BortableMessages Messages { get; }
    string LabelOf(object item);
    string KeyOfItem(object item);
    void Focus(string key);    // steers key focus onto the element bearing the item's key

    bool AllowsDropAt(BortableDragContext ctx, int newIndex);
    bool AllowsMove(BortableDragContext ctx, BortableMoveInfo info);
    bool CanReceiveFrom(IBortableZone source);
    bool Accepts(object item);
    bool TakesDrag(BortableDragContext ctx);
    bool LetsGo(BortableDragContext ctx);
    bool Same(object x, object y);

    /// <summary>
    /// Items travel as plain object, so zones can hand them to one another without knowing their
    /// type.
    /// </summary>
    int Count { get; }
    int IndexOf(object item);
    object ItemAt(int index);
    void Insert(int index, object item);
    void RemoveAt(int index);
    void Replace(int index, object item);
    void SetItems(object[] items);

    void ClearSelection();
    Task PublishSelectionIfChangedAsync();
    object CloneItem(object item);
    bool ClonesByFactory { get; }

    int ApplyOver(BortableDragContext ctx, int index, out BortableMoveInfo change);
    bool CommitPlaceholder(BortableDragContext ctx);
    Task CaptureFlipAsync(); // FLIP: rectangles before the move
    void RequestFlipPlay();  // FLIP: play after the render
    void Rerender();
    Task NotifyItemsChangedAsync();

    void EndDrag();
    Task RaiseEventAsync(BortableEventType type, BortableMoveInfo info);
    Task<bool> ConfirmAsync(BortableMoveInfo info);
    Task PassOnAsync(Exception exception);

    Task<BortableStartResult> StartAsync(string key, string input);
    /// <summary>
    /// A drag of 0 is the default; the service's ContextOf takes 0 as any unfinished drag rather
    /// than one particular id.
    /// </summary>
    Task<int> OverAsync(int index, int drag = 0);
    Task<string> EndAsync(string how, int drag = 0);
    Task<BortableKeyResult> KeyAsync(string key, string action, string list, int index, int drag = 0);
}
