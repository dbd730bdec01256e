/*
 * Fetches the ranked top-selling models from DashboardSampleData for the widget's markup to
 * render.
 */
using Bit.BlazorUI;

namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

public partial class TopModelsWidget
{
    protected override Task<DashboardTopModel[]> Load(CancellationToken cancellationToken)
        => DashboardSampleData.GetTopModels(cancellationToken);
}
