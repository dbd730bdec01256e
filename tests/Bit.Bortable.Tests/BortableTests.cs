/*
 * Tests the Bortable list component under bUnit by rendering lists of strings and calling, in the
 * order a browser would, the bridge object each list passes to the JS module's "register" call:
 * Start, Over and End for a pointer drag, and Key for keyboard actions. The constructor sets the
 * shared options and makes the module record every call. The helpers use a list's Id to find its
 * registration, which gives its options and its bridge. Assertions read the same List instances
 * the component changes in place, the rendered items, the fired events and the returned
 * announcements.
 */
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace Bit.Bortable.Tests;

// The component as a page holds it, with the module's bridge called the way the browser calls it.
public class BortableTests : BunitContext
{
    /// <summary>
    /// The module imported from the component's script path; its Invocations record the register,
    /// announce, capture and play calls that the helpers and assertions read.
    /// </summary>
    private readonly BunitJSModuleInterop _module;

    public BortableTests()
    {
        // A Delay given here becomes the default for every list that sets none; the first test
        // checks that 120 reaches such a list's registration.
        Services.AddBitBortableServices(options => options.Delay = 120);
        _module = JSInterop.SetupModule("./_content/Bit.Bortable/bit-bortable.js");
        // Loose mode lets module calls that have no planned result complete with default values,
        // so register, announce, capture and play need no setup.
        _module.Mode = JSRuntimeMode.Loose;
    }

    /// <summary>
    /// Renders a list over the given List instance, which the tests later read directly, with an
    /// aria label, a Group that is the same for every list rendered here, and a template that
    /// writes the item's text; more then adds a test's own parameters.
    /// </summary>
    private IRenderedComponent<Bortable<string>> List(List<string> items, string label, Action<ComponentParameterCollectionBuilder<Bortable<string>>>? more = null)
        => Render<Bortable<string>>(parameters =>
        {
            parameters.Add(list => list.Items, items)
                .Add(list => list.AriaLabel, label)
                .Add(list => list.Group, "cars")
                .Add(list => list.ItemTemplate, item => builder => builder.AddContent(0, item));
            more?.Invoke(parameters);
        });

    /// <summary>
    /// Each list calls register with its options as the third argument; Single picks the call whose
    /// options carry this instance's Id and fails if there is none or more than one.
    /// </summary>
    private BortableJsOptions Registered(IRenderedComponent<Bortable<string>> list)
        => _module.Invocations["register"].Select(call => (BortableJsOptions)call.Arguments[2]!).Single(options => options.Id == list.Instance.Id);

    /// <summary>
    /// The second argument of the same register call is a DotNetObjectReference, and its Value is
    /// the object the browser would invoke, so calling its methods here acts as the browser's calls
    /// would.
    /// </summary>
    private BortableBridge Bridge(IRenderedComponent<Bortable<string>> list)
        => ((DotNetObjectReference<BortableBridge>)_module.Invocations["register"]
            .Single(call => ((BortableJsOptions)call.Arguments[2]!).Id == list.Instance.Id).Arguments[1]!).Value;

    /// <summary>
    /// Finds the item by its text and reads its data-bortable-key, so it needs the text to be
    /// unique; the twins case therefore only ever drags "B".
    /// </summary>
    private static string Key(IRenderedComponent<Bortable<string>> list, string item)
        => list.FindAll("[data-bortable-key]").Single(element => element.TextContent == item).GetAttribute("data-bortable-key")!;

    // A pointer drag: pressed on the item, moved over the index in the target list, ended on the source.
    private async Task<(int Over, string? Announce)> DragAsync(IRenderedComponent<Bortable<string>> from, string item, IRenderedComponent<Bortable<string>> to, int index, string how = "drop")
    {
        // Start returns null for an item that cannot be dragged, as the Filter test shows;
        // otherwise its Drag value identifies this drag to Over and End.
        var start = await from.InvokeAsync(() => Bridge(from).Start(Key(from, item), "mouse"));
        Assert.NotNull(start);
        // Over runs on the target list's bridge, which may be another list, and returns -1 when
        // the move is refused.
        var over = await to.InvokeAsync(() => Bridge(to).Over(index, start.Drag));
        // End goes back to the source list's bridge; how is "drop" or "release", and the returned
        // string is the announcement.
        var announce = await from.InvokeAsync(() => Bridge(from).End(how, start.Drag));
        return (over, announce);
    }

    /// <summary>
    /// Target defaults to the list's own Id, so a "to" action stays in the list unless another Id
    /// is passed; drag carries the value that a "pick" returned.
    /// </summary>
    private Task<BortableKeyResult> KeyAsync(IRenderedComponent<Bortable<string>> list, string item, string action, string? target = null, int index = 0, int drag = 0)
        => list.InvokeAsync(() => Bridge(list).Key(Key(list, item), action, target ?? list.Instance.Id, index, drag));

    [Fact]
    public void SharedOptionsReachEveryListUnlessTheListSetsItsOwn()
    {
        var plain = List(["A"], "Plain");
        // Delay 0 on the list wins over the shared 120, so 0 counts as a value the list set, not
        // as unset.
        var own = List(["B"], "Own", parameters => parameters.Add(list => list.Delay, 0));

        Assert.Equal(120, Registered(plain).Delay);
        Assert.Equal(0, Registered(own).Delay);
    }

    [Fact]
    public async Task PointerDragReordersTheListAndReportsEachStep()
    {
        var items = new List<string> { "A", "B", "C" };
        var events = new List<string>();
        IList<string>? bound = null;
        var list = List(items, "Cars", parameters => parameters
            .Add(l => l.ItemsChanged, changed => bound = changed)
            .Add(l => l.OnStart, _ => events.Add("start"))
            .Add(l => l.OnChange, _ => events.Add("change"))
            .Add(l => l.OnUpdate, _ => events.Add("update"))
            .Add(l => l.OnSort, _ => events.Add("sort"))
            .Add(l => l.OnEnd, _ => events.Add("end")));

        // The index counts the held item in its old place: past C is 3.
        var (over, announce) = await DragAsync(list, "A", list, 3);

        // Only the -1 of a refused move has a meaning these tests check; 1 is what this reorder
        // returns.
        Assert.Equal(1, over);
        // With A held at index 0, index 3 is past C: without A the list is B, C, and A goes at the
        // end.
        Assert.Equal(["B", "C", "A"], items);
        // ItemsChanged hands back the very List that was passed in, not a copy.
        Assert.Same(items, bound);
        Assert.Equal(["start", "change", "update", "sort", "end"], events);
        // Positions are one-based: A ends at index 2, so "position 3 of 3".
        Assert.Equal("Dropped A at position 3 of 3 in Cars.", announce);
        Assert.Equal(["B", "C", "A"], list.FindAll("[data-bortable-item]").Select(element => element.TextContent));

        // Equal items, with no key function, keep one element each as the list reorders.
        var twins = List(["A", "B", "A"], "Twins");
        // Index 0 puts B before the first A, giving B, A, A; the three rendered elements then
        // follow the new order.
        await DragAsync(twins, "B", twins, 0);
        Assert.Equal(["B", "A", "A"], twins.FindAll("[data-bortable-item]").Select(element => element.TextContent));
    }

    [Fact]
    public async Task PointerDragRespectsFilterCanDropAndRevertOnSpill()
    {
        var items = new List<string> { "A", "B", "C" };
        var list = List(items, "Cars", parameters => parameters
            .Add(l => l.Filter, item => item == "B")
            .Add(l => l.CanDrop, _ => false)
            .Add(l => l.RevertOnSpill, true));

        // B is filtered out, so Start refuses it even for a "touch" pointer.
        Assert.Null(await list.InvokeAsync(() => Bridge(list).Start(Key(list, "B"), "touch")));
        // The filter also shows on B's element, the second one, as data-bortable-disabled="true".
        Assert.Equal("true", list.FindAll("[data-bortable-item]")[1].GetAttribute("data-bortable-disabled"));

        var (over, _) = await DragAsync(list, "A", list, 2);
        // CanDrop returns false for everything, so even a plain reorder is refused.
        Assert.Equal(-1, over);

        // With CanDrop refusing, the list stays A, B, C either way; the "Cancelled" wording is
        // what shows that a "release" with RevertOnSpill sent C back to position 3.
        var (_, announce) = await DragAsync(list, "C", list, 0, how: "release");
        Assert.Equal(["A", "B", "C"], items);
        Assert.Equal("Cancelled. C is back at position 3 of 3 in Cars.", announce);
    }

    [Fact]
    public async Task MoveBetweenListsIsUndoneInBothWhenConfirmDropRefuses()
    {
        var left = new List<string> { "A", "B" };
        var right = new List<string> { "C" };
        var confirm = true;
        var from = List(left, "Left");
        // ConfirmDrop reads the captured confirm variable on each drop, so setting it to false
        // below changes only the second drop.
        var to = List(right, "Right", parameters => parameters.Add(l => l.ConfirmDrop, _ => Task.FromResult(confirm)));

        var (_, announce) = await DragAsync(from, "A", to, 0);
        Assert.Equal(["B"], left);
        Assert.Equal(["A", "C"], right);
        // Index 0 in Right puts A before C: position 1 of 2.
        Assert.Equal("Dropped A at position 1 of 2 in Right.", announce);

        confirm = false;
        (_, announce) = await DragAsync(from, "B", to, 2);
        // The refused drop leaves both lists as they were, B still in Left and Right still A, C.
        Assert.Equal(["B"], left);
        Assert.Equal(["A", "C"], right);
        Assert.Equal("Cancelled. B is back at position 1 of 1 in Left.", announce);
    }

    [Fact]
    public async Task HandlersReadWhichItemMovedAndWhereAndCanDropDecidesByIt()
    {
        var left = new List<string> { "A", "B", "C" };
        var right = new List<string> { "D" };
        BortableEventArgs<string>? added = null;
        var from = List(left, "Left");
        // CanDrop receives the event args, so it can refuse by item; here only A is refused.
        var to = List(right, "Right", parameters => parameters
            .Add(l => l.CanDrop, args => args.Item != "A")
            .Add(l => l.OnAdd, args => added = args));

        var (over, _) = await DragAsync(from, "A", to, 0);
        Assert.Equal(-1, over);
        Assert.Null(added);

        // C leaves Left from index 2 and lands at index 1 in Right, after D.
        await DragAsync(from, "C", to, 1);

        Assert.Equal(["A", "B"], left);
        Assert.Equal(["D", "C"], right);
        // OldIndex is C's zero-based index in Left, NewIndex its index in Right, and the Ids are
        // the two lists'.
        Assert.Equal(("C", 2, 1, from.Instance.Id, to.Instance.Id),
            (added!.Item, added.OldIndex, added.NewIndex, added.FromId, added.ToId));
    }

    [Fact]
    public async Task AListsOwnMessagesWordItsAnnouncements()
    {
        var list = List(["A", "B"], "Cars", parameters => parameters
            .Add(l => l.Messages, new BortableMessages
            {
                PickedUp = a => $"Holding {a.Item}, {a.Position} of {a.Count}.",
                Dropped = a => $"{a.Item} left {a.FromList} at {a.OldPosition} for {a.List} at {a.Position}.",
            }));
        var other = List(["C"], "Vans");

        // A keyboard "pick" announces with the list's own PickedUp text; Position is one-based, so
        // B is 2 of 2.
        var picked = await KeyAsync(list, "B", "pick");

        Assert.Equal("Holding B, 2 of 2.", picked.Announce);
        // Cancels the keyboard pick with its Drag value before the same item is dragged by
        // pointer.
        await KeyAsync(list, "B", "cancel", drag: picked.Drag);
        var (_, dropped) = await DragAsync(list, "B", other, 0);
        // The drop lands in Vans, which sets no Messages, yet the text is Cars's Dropped: B left
        // Cars from position 2 and lands at position 1 in Vans.
        Assert.Equal("B left Cars at 2 for Vans at 1.", dropped);
    }

    [Fact]
    public async Task CloningPullLeavesTheOriginalAndDropsACopy()
    {
        var left = new List<string> { "A", "B" };
        var right = new List<string> { "C" };
        var from = List(left, "Left", parameters => parameters
            .Add(l => l.Pull, BortablePull.Clone)
            .Add(l => l.Clone, item => item + " copy"));
        var to = List(right, "Right");

        // With Pull set to Clone, the Clone function makes the item that lands in Right, here "A
        // copy" at index 1.
        await DragAsync(from, "A", to, 1);

        // The original A stays where it was in Left.
        Assert.Equal(["A", "B"], left);
        Assert.Equal(["C", "A copy"], right);
    }

    [Fact]
    public async Task SwapModeTradesTheHeldItemWithTheOneUnderThePointer()
    {
        var items = new List<string> { "A", "B", "C" };
        var list = List(items, "Cars", parameters => parameters.Add(l => l.Swap, true));

        var start = await list.InvokeAsync(() => Bridge(list).Start(Key(list, "A"), "pen"));
        // In swap mode, Over marks the item under the pointer at index 2, which is C, with the
        // swap highlight class.
        await list.InvokeAsync(() => Bridge(list).Over(2, start!.Drag));
        Assert.Contains("bit-bortable-swap-highlight", list.FindAll("[data-bortable-item]")[2].ClassName);
        await list.InvokeAsync(() => Bridge(list).End("drop", start!.Drag));

        // A and C trade places and B stays put.
        Assert.Equal(["C", "B", "A"], items);
    }

    [Fact]
    public async Task MinItemsAndMaxItemsRefuseMovesBetweenLists()
    {
        var left = new List<string> { "A", "B" };
        var right = new List<string> { "C" };
        // Left holds 2 items and MinItems is 2, so taking one away is refused.
        var from = List(left, "Left", parameters => parameters.Add(l => l.MinItems, 2));
        // Right holds 1 item and MaxItems is 2, so it accepts exactly one more.
        var to = List(right, "Right", parameters => parameters.Add(l => l.MaxItems, 2));

        var (over, _) = await DragAsync(from, "A", to, 0);
        Assert.Equal(-1, over);
        Assert.Equal(["A", "B"], left);

        // Re-rendering with MinItems null lifts Left's limit while the other parameters stay.
        from.Render(parameters => parameters.Add(l => l.MinItems, null));
        await DragAsync(from, "A", to, 0);
        Assert.Equal(["A", "C"], right);

        (over, _) = await DragAsync(from, "B", to, 0);
        Assert.Equal(-1, over);
        Assert.Equal(["B"], left);
        Assert.Equal(["A", "C"], right);
    }

    [Fact]
    public async Task SelectionIsPublishedAsANewInstanceThatTheListKeeps()
    {
        var items = new List<string> { "A", "B", "C", "D" };
        IReadOnlyCollection<string>? published = null;
        var list = List(items, "Cars", parameters => parameters
            .Add(l => l.MultiDrag, true)
            .Add(l => l.SelectedItemsChanged, selection => published = selection));

        // A plain click selects A alone; a shift-click on the third item then selects the range A
        // to C.
        await list.FindAll("[data-bortable-item]")[0].ClickAsync(new());
        var first = published;
        await list.FindAll("[data-bortable-item]")[2].ClickAsync(new() { ShiftKey = true });

        Assert.Equal(["A"], first);
        // Each change publishes a new collection instance instead of changing the last one.
        Assert.NotSame(first, published);
        Assert.Equal(["A", "B", "C"], published);

        // The published instance coming back through the binding changes nothing.
        list.Render(parameters => parameters.Add(l => l.SelectedItems, published));
        // All three selected items still carry data-bortable-selected.
        Assert.Equal(3, list.FindAll("[data-bortable-selected]").Count);
    }

    [Fact]
    public async Task MultiDragCarriesTheSelectionAsOneBlock()
    {
        var items = new List<string> { "A", "B", "C", "D" };
        var list = List(items, "Cars", parameters => parameters.Add(l => l.MultiDrag, true));

        // The "select" action announces the item and the running count; the count for A alone is
        // 1.
        var selected = await KeyAsync(list, "A", "select");
        await KeyAsync(list, "C", "select");
        Assert.Equal("A selected. 1 item selected.", selected.Announce);

        // Index 4 counts the held items in their old places, so it is past D: without A and C the
        // list is B, D, and the selection goes at the end as one block in its order, A then C.
        await DragAsync(list, "A", list, 4);

        Assert.Equal(["B", "D", "A", "C"], items);
    }

    [Fact]
    public async Task KeyboardPicksMovesWithinAndAcrossListsAndDrops()
    {
        var left = new List<string> { "A", "B", "C" };
        var right = new List<string> { "D" };
        var from = List(left, "Left");
        var to = List(right, "Right");

        // Lists gives the Ids of the lists the picked item can move between, here both lists
        // rendered by this test.
        var picked = await KeyAsync(from, "A", "pick");
        Assert.True(picked.Dragging);
        Assert.Equal("Picked up A. It is at position 1 of 3 in Left.", picked.Announce);
        Assert.Equal([from.Instance.Id, to.Instance.Id], picked.Lists!);

        // "to" index 2 moves A past C: B, C, A, position 3 of 3.
        var moved = await KeyAsync(from, "A", "to", index: 2, drag: picked.Drag);
        Assert.Equal("A moved to position 3 of 3 in Left.", moved.Announce);
        Assert.Equal(["B", "C", "A"], left);

        // Passing Right's Id moves the held item across; the result names the list it is now in.
        moved = await KeyAsync(from, "A", "to", to.Instance.Id, index: 1, drag: picked.Drag);
        Assert.Equal(to.Instance.Id, moved.List);
        Assert.Equal(["D", "A"], right);

        // The drop uses the key returned by the move instead of Key(from, "A"), since A has left
        // Left, and it still goes through Left's bridge with the same Drag value.
        var dropped = await to.InvokeAsync(() => Bridge(from).Key(moved.Key!, "drop", to.Instance.Id, 1, picked.Drag));
        Assert.False(dropped.Dragging);
        Assert.Equal("Dropped A at position 2 of 2 in Right.", dropped.Announce);
        Assert.Equal(["B", "C"], left);

        picked = await KeyAsync(from, "B", "pick");
        await KeyAsync(from, "B", "to", index: 2, drag: picked.Drag);
        // Cancel undoes the "to" move: B returns to position 1 and Left is B, C again.
        var cancelled = await KeyAsync(from, "B", "cancel", drag: picked.Drag);
        Assert.Equal("Cancelled. B is back at position 1 of 2 in Left.", cancelled.Announce);
        Assert.Equal(["B", "C"], left);
    }

    [Fact]
    public async Task MoveAsyncMovesAnimatesAndAnnounces()
    {
        var left = new List<string> { "A", "B", "C" };
        var right = new List<string> { "D" };
        var from = List(left, "Left");
        var to = List(right, "Right");

        // MoveAsync takes an item and a zero-based index in the same list; index 2 of three puts A
        // last.
        Assert.True(await from.InvokeAsync(() => from.Instance.MoveAsync("A", 2)));
        Assert.Equal(["B", "C", "A"], left);
        // MoveToAsync takes the target list's Id and puts C at index 1 in Right, after D.
        Assert.True(await from.InvokeAsync(() => from.Instance.MoveToAsync("C", to.Instance.Id, 1)));
        Assert.Equal(["D", "C"], right);
        // Index 5 is past the end of a three-item list, so the move returns false.
        Assert.False(await from.InvokeAsync(() => from.Instance.MoveAsync("B", 5)));

        // Only the two moves that succeeded are announced, in the order they were made.
        Assert.Equal(["A moved to position 3 of 3 in Left.", "C moved to position 2 of 2 in Right."],
            _module.Invocations["announce"].Select(call => (string)call.Arguments[0]!));
        Assert.NotEmpty(_module.Invocations["capture"]);
        Assert.NotEmpty(_module.Invocations["play"]);
    }
}
