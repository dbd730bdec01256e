/*
 * Builds a line chart that compares each of the last twelve months' revenue with the same month a
 * year before. Load fetches the monthly rows. OnDataLoaded then fills the shared config with month
 * labels and two datasets. It also composes the localized summary that the markup passes to the
 * chart as its description.
 */
using Microsoft.Extensions.Localization;
using Bit.BlazorUI;

namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

public partial class RevenueWidget
{
    /// <summary>
    /// Created once with fixed options, while its Data is filled later. Tooltips show
    /// whole-currency values, and y-axis ticks go through Compact to keep labels short, with at
    /// most six ticks.
    /// </summary>
    private readonly BitChartConfig config = new()
    {
        Type = BitChartType.Line,
        Options = new()
        {
            MaintainAspectRatio = false,
            Culture = System.Globalization.CultureInfo.CurrentCulture,
            Plugins = new()
            {
                Legend = new() { Placement = BitPlacement.Top },
                Tooltip = new() { LabelFormatter = (_, value) => value.ToString("C0", DashboardSampleData.Currency) }
            },
            Scales =
            {
                ["y"] = new BitChartScaleOptions
                {
                    Id = "y",
                    Type = BitChartScaleType.Linear,
                    BeginAtZero = true,
                    Ticks = new() { Callback = static (value, _) => Compact(value), MaxTicksLimit = 6 }
                }
            }
        }
    };

    /// <summary>
    /// Stays unassigned until OnDataLoaded runs, and the markup binds it as the chart description.
    /// </summary>
    private string Description = default!;

    protected override Task<DashboardMonthlyRevenue[]> Load(CancellationToken cancellationToken)
        => DashboardSampleData.GetMonthlyRevenue(cancellationToken);

    protected override void OnDataLoaded(DashboardMonthlyRevenue[] months)
    {
        // Replaces Data as a whole from the same months array, so label i and both series' point i
        // always describe the same month.
        config.Data = new()
        {
            Labels = [.. months.Select(static m => m.Month.ToString("MMM", System.Globalization.CultureInfo.CurrentCulture))],
            Datasets =
            [
                new()
                {
                    Label = Localizer["DashboardLast12Months"],
                    Data = [.. months.Select(static m => (double?)m.Revenue)],
                    Fill = BitChartFillMode.Origin,
                    Tension = 0.35,
                    BorderWidth = 2.5,
                    PointRadius = 0
                },
                new()
                {
                    Label = Localizer["DashboardTheYearBefore"],
                    Data = [.. months.Select(static m => (double?)m.RevenueAYearBefore)],
                    BorderDash = [6, 4],
                    Tension = 0.35,
                    BorderWidth = 1.5,
                    PointRadius = 0
                },
            ]
        };

        var total = months.Sum(static m => m.Revenue);
        var totalBefore = months.Sum(static m => m.RevenueAYearBefore);
        // Growth is (total - totalBefore) / totalBefore. For example, 1,200,000 against 1,000,000
        // gives 0.2, which P0 formats as 20%.
        Description = Localizer["DashboardRevenueSummary", total.ToString("C0", DashboardSampleData.Currency), ((double)((total - totalBefore) / totalBefore)).ToString("P0", DashboardSampleData.Currency)];
    }

    /// <summary>
    /// Scales axis values by magnitude: 1,200,000 becomes "$1.2M", 45,600 becomes "$46K", and 800
    /// stays "$800".
    /// </summary>
    private static string Compact(double value) => value switch
    {
        >= 1_000_000 => (value / 1_000_000).ToString("$0.#M", DashboardSampleData.Currency),
        >= 1_000 => (value / 1_000).ToString("$0K", DashboardSampleData.Currency),
        _ => value.ToString("$0", DashboardSampleData.Currency)
    };
}
