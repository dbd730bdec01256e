namespace AdminPanel.Shared.Features.Identity;

/// <summary>
/// Authorization policies beside the one per feature value.
/// </summary>
public static class PolicyNames
{
    /// <summary>
    /// A signed-in user on a privileged session.
    /// </summary>
    public const string PrivilegedAccess = "PRIVILEGED_ACCESS";

    /// <summary>
    /// A signed-in user who has selected a tenant.
    /// </summary>
    public const string TenantSelected = "TENANT_SELECTED";
}
