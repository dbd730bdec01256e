/*
 * Lists the latest orders from DashboardSampleData, newest first, each with its amount and a tag
 * coloured by its status.
 */
using AdminPanel.Client.Core.Services.DashboardService;

namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

public partial class RecentOrdersWidget
{
    protected override Task<DashboardOrder[]> Load(CancellationToken cancellationToken)
        => DashboardSampleData.GetRecentOrders(cancellationToken);

    private static BitColor StatusColor(DashboardOrderStatus status) => status switch
    {
        DashboardOrderStatus.Paid => BitColor.Info,
        DashboardOrderStatus.Delivered => BitColor.Success,
        DashboardOrderStatus.Cancelled => BitColor.Error,
        _ => BitColor.Warning,
    };
}
