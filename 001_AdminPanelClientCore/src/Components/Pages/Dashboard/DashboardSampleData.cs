/*
 * Supplies fixed sample figures for the dashboard's KPI, revenue, top-model and recent-order
 * panels. Each method first waits a short fixed delay that honours the cancellation token, so
 * callers get the data asynchronously. Dates are computed from the current time, so the figures
 * always appear recent.
 */
using System.Globalization;

namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

/// <summary>
/// Sample data for the dashboard.
/// </summary>
public static class DashboardSampleData
{
    public static readonly CultureInfo Currency = CultureInfo.GetCultureInfo("en-US");
    private static readonly TimeSpan latency = TimeSpan.FromMilliseconds(50);

    public static async Task<DashboardKpis> GetKpis(CancellationToken cancellationToken)
    {
        // A cancelled token ends the delay with a TaskCanceledException, so no data is returned.
        await Task.Delay(latency, cancellationToken);
        return new(
            Revenue: new DashboardKpi(4826400m, 0.124),
            CarsSold: new DashboardKpi(86m, 0.081),
            TestDrives: new DashboardKpi(214m, -0.032),
            Conversion: new DashboardKpi(0.402m, 0.026));
    }

    public static async Task<DashboardMonthlyRevenue[]> GetMonthlyRevenue(CancellationToken cancellationToken)
    {
        await Task.Delay(latency, cancellationToken);
        // The two arrays are paired by index, so both must keep the same twelve entries.
        decimal[] amounts = [3120000, 2980000, 3410000, 3760000, 3590000, 4020000, 4310000, 3980000, 4240000, 4560000, 4390000, 4826400];
        decimal[] lastYear = [2640000, 2710000, 2930000, 3180000, 3240000, 3390000, 3620000, 3470000, 3560000, 3810000, 3920000, 4294000];
        // Starts at the first day of the month eleven months back, so the twelve entries end with
        // the current month; if today is in March, the series runs from April of the previous
        // year.
        var firstMonth = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-11);

        return amounts.Select((amount, i) => new DashboardMonthlyRevenue(
            firstMonth.AddMonths(i), amount, lastYear[i])).ToArray();
    }

    public static async Task<DashboardTopModel[]> GetTopModels(CancellationToken cancellationToken)
    {
        await Task.Delay(latency, cancellationToken);
        // Listed by units sold in descending order, from 14 down to 5.
        return
        [
            new("Tesla Model Y", "Tesla", 14, 770000m),
            new("BMW X5 SAV", "BMW", 9, 630000m),
            new("GLC SUV", "Benz", 8, 471200m),
            new("Ford F-150", "Ford", 7, 315000m),
            new("Nissan Rogue", "Nissan", 5, 160000m)
        ];
    }

    public static async Task<DashboardOrder[]> GetRecentOrders(CancellationToken cancellationToken)
    {
        await Task.Delay(latency, cancellationToken);
        // Every order time is an offset from this one captured UTC instant, so the relative ages
        // stay consistent, newest first.
        var now = DateTimeOffset.UtcNow;
        return
        [
            new("SO-10486", "Emma Johnson", "Tesla Model Y", 55000m, DashboardOrderStatus.Pending, now.AddMinutes(-18)),
            new("SO-10485", "Liam Chen", "BMW i4 Gran Coupe", 60000m, DashboardOrderStatus.Paid, now.AddHours(-2)),
            new("SO-10484", "Sofia Rossi", "EQE SUV", 79050m, DashboardOrderStatus.Delivered, now.AddHours(-5)),
            new("SO-10483", "Noah Weber", "Ford Mustang Mach-E", 55000m, DashboardOrderStatus.Paid, now.AddHours(-9)),
            new("SO-10482", "Ava Kowalski", "Nissan Ariya", 50000m, DashboardOrderStatus.Cancelled, now.AddDays(-1)),
            new("SO-10481", "Lucas Martin", "Tesla Model 3", 45000m, DashboardOrderStatus.Delivered, now.AddDays(-1).AddHours(-3))
        ];
    }
}
