namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

/// <summary>
/// A single order row.
/// </summary>
public record DashboardOrder(
    string Number,
    string Customer,
    string Model,
    decimal Amount,
    DashboardOrderStatus Status,
    DateTimeOffset PlacedOn);
