namespace AdminPanel.Shared.Features.Identity;

/// <summary>
/// The claims of a signed-in user's token, beside the standard sub, name and email.
/// </summary>
public static class AppClaimTypes
{
    public const string Features = "features";
    public const string PrivilegedAccess = "privileged_access";
    public const string TenantId = "tenant_id";
}
