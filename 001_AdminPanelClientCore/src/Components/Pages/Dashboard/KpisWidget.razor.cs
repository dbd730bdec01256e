/*
 * Builds the four key-figure tiles. Load fetches the figures, and the markup passes the loaded
 * data to Tiles, which pairs each figure's localized label with its formatted value and its signed
 * change. All formatting uses the DashboardSampleData.Currency culture.
 */
using AdminPanel.Client.Core.Services.DashboardService;

namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

public partial class KpisWidget : DashboardWidgetBase<DashboardKpis>
{
    protected override Task<DashboardKpis> Load(CancellationToken cancellationToken)
        => DashboardSampleData.GetKpis(cancellationToken);

    private IEnumerable<KpiTile> Tiles(DashboardKpis kpis)
    {
        var culture = DashboardSampleData.Currency;

        yield return new KpiTile(Localizer[nameof(AppStrings.DashboardRevenue)],
            kpis.Revenue.Value.ToString("C0", culture), Percent(kpis.Revenue.Change), kpis.Revenue.Change >= 0, "Money", "primary");
        yield return new KpiTile(Localizer[nameof(AppStrings.DashboardCarsSold)],
            kpis.CarsSold.Value.ToString("N0", culture), Percent(kpis.CarsSold.Change), kpis.CarsSold.Change >= 0, "Car", "info");
        yield return new KpiTile(Localizer[nameof(AppStrings.DashboardTestDrives)],
            kpis.TestDrives.Value.ToString("N0", culture), Percent(kpis.TestDrives.Change), kpis.TestDrives.Change >= 0, "EventDate", "warning");
        yield return new KpiTile(Localizer[nameof(AppStrings.DashboardTestDriveToSale)],
            kpis.Conversion.Value.ToString("P1", culture), Points(kpis.Conversion.Change), kpis.Conversion.Change >= 0, "FunnelChart", "success");
    }

    /// <summary>
    /// The first format section covers zero and positive values, so 0.054 gives +5.4%, -0.02 gives
    /// -2.0%, and zero shows +0.0% with IsUp true.
    /// </summary>
    private static string Percent(double change) => change.ToString("+0.0%;-0.0%", DashboardSampleData.Currency);

    /// <summary>
    /// Scales by 100 because this pattern has no percent sign, so 0.012 becomes +1.2 points.
    /// </summary>
    private string Points(double change) => Localizer[nameof(AppStrings.DashboardPoints), (change * 100).ToString("+0.0;-0.0", DashboardSampleData.Currency)];

    private record KpiTile(string Label, string Value, string Change, bool IsUp, string IconName, string Tone);
}
