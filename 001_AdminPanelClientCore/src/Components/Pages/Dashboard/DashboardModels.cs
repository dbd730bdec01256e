namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

/// <summary>
/// Headline number plus its change.
/// </summary>
/// <param name="Value">Current value.</param>
/// <param name="Change">Change of the value.</param>
public record DashboardKpi(decimal Value, double Change);

/// <summary>
/// The four KPI cards shown on the dashboard.
/// </summary>
public record DashboardKpis(
    DashboardKpi Revenue,
    DashboardKpi CarsSold,
    DashboardKpi TestDrives,
    DashboardKpi Conversion);

/// <summary>
/// Revenue of a single month and of the same month a year before.
/// </summary>
public record DashboardMonthlyRevenue(DateTime Month, decimal Revenue, decimal RevenueAYearBefore);

/// <summary>
/// A model with the number of cars sold and the revenue made with it.
/// </summary>
public record DashboardTopModel(string Name, string Brand, int CarsSold, decimal Revenue);
