/*
 * Builds the dashboard's widget layout and keeps it in local storage. OnInitAsync reads the user's
 * feature to decide whether customization is allowed, then merges any saved layout with the
 * default widgets. Resize and the hide toggles change the shared widgets list in place, and
 * SaveWidgets writes the whole list back each time.
 */
using System.Security.Claims;
using AdminPanel.Client.Core.Extensions;
using Microsoft.Extensions.Localization;

namespace AdminPanel.Client.Core.Components.Pages.Dashboard;

[Route("/dashboard")]
[Route("{culture?}/dashboard")]
[Authorize(Policy = PolicyNames.PrivilegedAccess)]
[Authorize(Policy = PolicyNames.TenantSelected)]
[Authorize(Policy = AppFeatures.Dashboard.DashboardPage)]
public partial class DashboardPage : AppPageBase
{
    private const string StorageKey = "dashboard-widgets";

    private bool isEditing;
    private bool canCustomize;
    private IList<DashboardWidget> widgets = [];

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        var defaults = new DashboardWidget[]
        {
            new(nameof(KpisWidget), 6),
            new(nameof(RevenueWidget), 4),
            new(nameof(ProductsPerCategoryWidget), 2),
            new(nameof(TopModelsWidget), 3),
            new(nameof(RecentOrdersWidget), 3)
        };

        var authState = await AuthenticationStateTask;
        canCustomize = authState.User.HasFeature(AppFeatures.Dashboard.CustomizeDashboard);

        // During prerendering, or when the user lacks the feature, no saved layout is read, so the
        // defaults are used as they stand.
        var saved = InPrerenderSession || !canCustomize
            ? []
            : (await StorageService.GetItem(StorageKey))
                ?.Split(',').Select(DashboardWidget.Parse).ToArray()
                ?? [];

        // Saved widgets keep their saved order, sizes and hidden flags if their ids still exist,
        // and defaults missing from storage are appended. For example, a saved KpisWidget:2:True
        // plus an unknown id gives KpisWidget at span 2, hidden, followed by the other four
        // defaults.
        widgets = [.. saved.Where(s => defaults.Any(d => d.Id == s.Id)),
                   .. defaults.Where(d => !saved.Any(s => s.Id == d.Id))];
    }

    private async Task Resize(DashboardWidget widget)
    {
        // Steps through 2, 3, 4 and 6, and any other value, including 6, wraps back to 2.
        widget.Span = widget.Span switch { 2 => 3, 3 => 4, 4 => 6, _ => 2 };
        await SaveWidgets();
    }

    private async Task SaveWidgets()
    {
        await StorageService.SetItem(StorageKey, string.Join(',', widgets), persist: true);
    }

    public class DashboardWidget(string id, int span)
    {
        public string Id { get; } = id;
        public int Span { get; set; } = span;
        public bool Hidden { get; set; }

        public override string ToString() => $"{Id}:{Span}:{Hidden}";

        public static DashboardWidget Parse(string value)
        {
            var parts = value.Split(':');
            return new DashboardWidget(parts[0], int.Parse(parts[1])) { Hidden = bool.Parse(parts[2]) };
        }
    }
}
