namespace AdminPanel.Shared.Infrastructure.Dtos;

/// <summary>
/// The paging, order and filter of a list, written as an OData query string.
/// </summary>
public class ODataQuery
{
    public int? Skip { get; set; }

    public int? Top { get; set; }

    public string? OrderBy { get; set; }

    public string? Filter { get; set; }

    /// <summary>
    /// For example $skip=20&amp;$top=10&amp;$orderby=Name%20asc; the parts that are not set are left out.
    /// </summary>
    public override string ToString() => string.Join('&', new[]
    {
        Skip is { } skip ? $"$skip={skip}" : null,
        Top is { } top ? $"$top={top}" : null,
        string.IsNullOrWhiteSpace(OrderBy) ? null : "$orderby=" + Uri.EscapeDataString(OrderBy),
        string.IsNullOrWhiteSpace(Filter) ? null : "$filter=" + Uri.EscapeDataString(Filter),
    }.Where(part => part is not null));
}
