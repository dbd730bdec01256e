/*
 * Declares the server call that counts products per category for the dashboard.
 */
using AdminPanel.Shared.Infrastructure.Services.Contracts;

namespace AdminPanel.Shared.Features.Dashboard;

public interface IDashboardController : IAppController
{
    Task<ProductsCountPerCategoryDto[]> GetProductsCountPerCategoryStats(CancellationToken cancellationToken);
}

/// <summary>
/// One category's product count; CategoryName may be null.
/// </summary>
public class ProductsCountPerCategoryDto
{
    public string? CategoryName { get; set; }

    public int ProductCount { get; set; }
}
