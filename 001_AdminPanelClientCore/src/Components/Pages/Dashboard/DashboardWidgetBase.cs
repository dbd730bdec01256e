/*
 * Dashboard widgets subscribe to the data-changed message and then load their data. Each load runs
 * Load, passes the result to OnDataLoaded, stores it in Data and re-renders.
 */
namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

/// <summary>
/// Base for the dashboard widgets. Loads its own data and refreshes it when the
/// dashboard publishes the data changed message.
/// </summary>
public abstract class DashboardWidgetBase<TData> : AppComponentBase
    where TData : class
{
    /// <summary>
    /// This holds the action returned by Subscribe, and disposal invokes it so that later messages
    /// stop reloading the widget.
    /// </summary>
    private Action? unsubscribe;

    protected TData? Data { get; private set; }

    protected abstract Task<TData> Load(CancellationToken cancellationToken);

    protected virtual void OnDataLoaded(TData data) { }

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        unsubscribe = PubSubService.Subscribe("DASHBOARD_DATA_CHANGED", async _ =>
        {
            // The reload goes through InvokeAsync so that it runs on the component's renderer
            // context.
            await InvokeAsync(GetData);
        });

        await GetData();
    }

    private async Task GetData()
    {
        var data = await Load(CurrentCancellationToken);
        // OnDataLoaded sees the new data before Data is replaced and the widget re-renders.
        OnDataLoaded(data);
        Data = data;
        StateHasChanged();
    }

    protected override async ValueTask DisposeAsync(bool disposing)
    {
        unsubscribe?.Invoke();
        await base.DisposeAsync(disposing);
    }
}
