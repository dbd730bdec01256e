/*
 * Three notice kinds; their values run 0, 1, 2 in declaration order.
 */
namespace AdminPanel.Client.Core.Infrastructure.Services;

public enum StatusNoticeKind
{
    Outage,
    PartialOutage,
    Maintenance
}
