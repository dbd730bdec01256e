using System.ComponentModel.DataAnnotations;
using System.Reflection;
using AdminPanel.Shared.Features.Identity;

namespace AdminPanel.Shared;

/// <summary>
/// A feature a user holds through a "features" claim of its value. Name is the field that holds the
/// value in its Owner class.
/// </summary>
public record AppFeature(string Name, string Value, Type Owner);

/// <summary>
/// The features, as constant fields of one owner class per group; their Display names and
/// descriptions are AppStrings keys.
/// </summary>
public static class AppFeatures
{
    public static class UserManagement
    {
        [Display(Name = "FeatureManageUserGroups", Description = "FeatureManageUserGroupsDescription")]
        public const string ManageUserGroups = "1.1";

        [Display(Name = "FeatureUserGroupsPage", Description = "FeatureUserGroupsPageDescription")]
        public const string UserGroupsPage = "1.5";
    }

    public static class Dashboard
    {
        [Display(Name = "FeatureDashboard", Description = "FeatureDashboardDescription")]
        public const string DashboardPage = "3.0";

        [Display(Name = "FeatureCustomizeDashboard", Description = "FeatureCustomizeDashboardDescription")]
        public const string CustomizeDashboard = "3.2";
    }

    private static readonly Type[] Owners = [typeof(UserManagement), typeof(Dashboard)];

    /// <summary>
    /// Every feature; a global admin holds them all.
    /// </summary>
    public static IEnumerable<AppFeature> GetGlobalAdminFeatures()
        => Owners.SelectMany(owner => owner.GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(field => new AppFeature(field.Name, (string)field.GetRawConstantValue()!, owner)));

    /// <summary>
    /// The AppStrings key of a group's name: FeatureGroupUserManagement for UserManagement.
    /// </summary>
    public static string GetGroupNameKey(Type owner) => "FeatureGroup" + owner.Name;

    /// <summary>
    /// The features the admin roles matching the predicate imply, as (role name, feature value):
    /// g-admin implies every feature, t-admin every one but managing user groups.
    /// </summary>
    public static IEnumerable<(string Role, string Value)> GetRoleImpliedFeatures(Func<string, bool> roleName)
        => new[] { AppRoles.GlobalAdmin, AppRoles.TenantAdmin }
            .Where(roleName)
            .SelectMany(role => GetGlobalAdminFeatures()
                .Where(feature => role == AppRoles.GlobalAdmin || feature.Value != UserManagement.ManageUserGroups)
                .Select(feature => (role, feature.Value)));
}
