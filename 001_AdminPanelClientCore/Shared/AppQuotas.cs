namespace AdminPanel.Shared;

/// <summary>
/// A consumption quota given to users and user groups as a claim of its type; -1 means unlimited.
/// Name and Description are AppStrings keys.
/// </summary>
public record AppQuota(string ClaimType, string Name, string Description, int Min, bool AllowsUnlimited, string? RequiredFeature, Func<SharedSettings, int?>? Max = null)
{
    /// <summary>
    /// The highest value the settings allow, or null for no bound.
    /// </summary>
    public int? MaxIn(SharedSettings settings) => Max?.Invoke(settings);
}

public static class AppQuotas
{
    public static readonly AppQuota PrivilegedSessions = new("max-privileged-sessions", "QuotaPrivilegedSessions", "QuotaPrivilegedSessionsDescription",
        Min: 1, AllowsUnlimited: true, RequiredFeature: null, Max: settings => settings.MaxPrivilegedSessionsQuota);

    public static readonly AppQuota DashboardWidgets = new("max-dashboard-widgets", "QuotaDashboardWidgets", "QuotaDashboardWidgetsDescription",
        Min: 0, AllowsUnlimited: false, RequiredFeature: AppFeatures.Dashboard.CustomizeDashboard);

    public static AppQuota[] All { get; } = [PrivilegedSessions, DashboardWidgets];
}
