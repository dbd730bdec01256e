namespace Bit.BlazorUI;

// Stand-in for Bit.BlazorUI's BitVirtualize paging types: what a page asks for and what it gets.
public delegate ValueTask<BitVirtualizeItemsProviderResult<TItem>> BitVirtualizeItemsProvider<TItem>(BitVirtualizeItemsProviderRequest request);

public readonly record struct BitVirtualizeItemsProviderRequest(int StartIndex, int Count, CancellationToken CancellationToken);

public readonly record struct BitVirtualizeItemsProviderResult<TItem>(IEnumerable<TItem> Items, int TotalItemCount);

public sealed record BitVirtualizeIndexedItem<TItem>(TItem Item, int Index);
