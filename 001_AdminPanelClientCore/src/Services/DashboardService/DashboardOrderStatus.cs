/*
 * The four states a dashboard order can be in.
 */
namespace AdminPanel.Client.Core.Services.DashboardService;

public enum DashboardOrderStatus
{
    Pending,
    Paid,
    Delivered,
    Cancelled
}
