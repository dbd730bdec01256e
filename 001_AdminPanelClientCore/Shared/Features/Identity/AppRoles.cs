namespace AdminPanel.Shared.Features.Identity;

public static class AppRoles
{
    public const string GlobalAdmin = "g-admin";
    public const string TenantAdmin = "t-admin";
    public const string Members = "members";

    /// <summary>
    /// The groups the program itself relies on, which are neither renamed nor deleted.
    /// </summary>
    public static bool IsBuiltInRole(string? roleName) => roleName is GlobalAdmin or TenantAdmin or Members;
}
