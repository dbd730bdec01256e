namespace AdminPanel.Shared.Infrastructure.Dtos;

/// <summary>
/// One page of a list, with the number of items in the whole list.
/// </summary>
public class PagedResponse<T>
{
    public T[] Items { get; set; } = [];

    public long TotalCount { get; set; }
}
