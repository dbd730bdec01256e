/*
 * Counts the products of each category, read from the server. The dashboard's data changes are
 * announced live through DASHBOARD_DATA_CHANGED, which reloads the counts.
 */
using AdminPanel.Shared.Features.Dashboard;

namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

public partial class ProductsPerCategoryWidget
{
    [AutoInject] private IDashboardController dashboardController = default!;

    protected override Task<ProductsCountPerCategoryDto[]> Load(CancellationToken cancellationToken)
        => dashboardController.GetProductsCountPerCategoryStats(cancellationToken);
}
