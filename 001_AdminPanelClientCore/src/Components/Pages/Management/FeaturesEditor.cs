/*
 * Builds a grouped, searchable list of the admin features that the signed-in user holds, and shows
 * for the edited user whether each one is granted directly through Claims or through GroupClaims.
 * OnInitAsync fills groups once. VisibleGroups then filters them by searchText on every render,
 * and collapsedGroups keeps each accordion's state by group key. Checkbox changes pass through
 * SetFeature or SetGroup, which only raise OnGrant or OnRevoke with "features" claims. Claims and
 * GroupClaims are never changed here, so the shown state changes only when the parent passes new
 * lists back.
 */
namespace AdminPanel.Client.Core.Components.Pages.Management;

public partial class FeaturesEditor
{
    [Parameter]
    public IReadOnlyList<ClaimDto> Claims { get; set; } = Array.Empty<ClaimDto>();

    [Parameter]
    public IReadOnlyList<UserGroupClaimDto>? GroupClaims { get; set; }

    [Parameter]
    public bool Disabled { get; set; }

    /// <summary>
    /// Optional note shown above the list.
    /// </summary>
    [Parameter]
    public string? Hint { get; set; }

    [Parameter]
    public EventCallback<List<ClaimDto>> OnGrant { get; set; }

    [Parameter]
    public EventCallback<List<ClaimDto>> OnRevoke { get; set; }

    private List<FeatureGroup> groups = [];
    /// <summary>
    /// Holds the collapsed keys rather than the expanded ones, so every group starts expanded.
    /// </summary>
    private readonly HashSet<string> collapsedGroups = [];
    private string? searchText;

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        var user = (await AuthenticationStateTask).User;

        // Only show the features this admin currently holds; anything else could neither
        // be granted nor revoked by them.
        groups = AppFeatures.GetGlobalAdminFeatures()
            .Where(f => user.HasFeature(f.Value))
            .GroupBy(f => f.Owner)
            .Select(g => new FeatureGroup(
                g.Key.Name,
                Localizer[AppFeatures.GetGroupNameKey(g.Key)].Value,
                g.Select(f =>
                {
                    // Each feature's Name must be a field of its Owner type, because a missing
                    // field throws here. Without a Display name the raw field name is shown, and
                    // without a description nothing is shown.
                    DisplayAttribute? display = g.Key.GetField(f.Name)!.GetCustomAttribute<DisplayAttribute>();
                    return new Feature(
                        f.Value,
                        f.Name,
                        display?.Name is { } name ? Localizer[name].Value : f.Name,
                        display?.Description is { } description ? Localizer[description].Value : null);
                }).ToArray()))
            .ToList();
    }

    private IEnumerable<(FeatureGroup Group, Feature[] Features)> VisibleGroups()
    {
        string? text = searchText?.Trim();
        foreach (FeatureGroup group in groups)
        {
            // A match on the group name shows the whole group. Otherwise a feature is kept if its
            // localized name, its description or its key matches, so searching a key like its
            // field name still finds it.
            Feature[] features = string.IsNullOrEmpty(text) || group.Name.Contains(text, StringComparison.CurrentCultureIgnoreCase)
                ? group.Features
                : group.Features
                    .Where(f => f.Name.Contains(text, StringComparison.CurrentCultureIgnoreCase)
                             || (f.Description?.Contains(text, StringComparison.CurrentCultureIgnoreCase) ?? false)
                             || f.Key.Contains(text, StringComparison.OrdinalIgnoreCase))
                    .ToArray();
            // Groups with no matching feature are left out, so no empty accordions appear.
            if (features.Length > 0) yield return (group, features);
        }
    }

    private void Search(string? text)
    {
        searchText = text;
        // Re-expands every group on each new search so that matches are never hidden inside a
        // collapsed group.
        collapsedGroups.Clear();
    }

    private void SetExpanded(FeatureGroup group, bool expanded)
    {
        if (expanded)
            collapsedGroups.Remove(group.Key);
        else
            collapsedGroups.Add(group.Key);
    }

    /// <summary>
    /// What the user HAS: a direct claim on them.
    /// </summary>
    private bool HasOwn(Feature feature)
        => Claims.Any(c => c.ClaimType == AppClaimTypes.Features && c.ClaimValue == feature.Value);

    /// <summary>
    /// The user groups through which the user has the feature.
    /// </summary>
    private string[] GivingGroups(Feature feature)
        => (GroupClaims ?? [])
            .Where(c => c.ClaimType == AppClaimTypes.Features && c.ClaimValue == feature.Value)
            .Select(c => c.RoleName)
            .Distinct()
            .ToArray();

    private bool IsGranted(Feature feature) => HasOwn(feature) || GivingGroups(feature).Length > 0;

    private int GrantedCount() => groups.SelectMany(g => g.Features).Count(IsGranted);

    private int FeaturesCount() => groups.Sum(g => g.Features.Length);

    private async Task SetFeature(Feature feature, bool granted)
    {
        // Only the direct claim is compared. A feature held only through a group already has its
        // checkbox disabled, and an unchanged state raises no event.
        if (granted == HasOwn(feature)) return;

        List<ClaimDto> claims = [new() { ClaimType = AppClaimTypes.Features, ClaimValue = feature.Value }];
        await (granted ? OnGrant : OnRevoke).InvokeAsync(claims);
    }

    private async Task SetGroup(Feature[] features, bool granted)
    {
        // Granting skips any feature already granted, including through a group. Revoking removes
        // direct claims only. Example: with A direct, B via a group and C unheld, checking sends
        // [C] and unchecking sends [A]. B stays granted, so the group checkbox then shows
        // indeterminate.
        List<ClaimDto> claims = features
            .Where(f => granted ? !IsGranted(f) : HasOwn(f))
            .Select(f => new ClaimDto { ClaimType = AppClaimTypes.Features, ClaimValue = f.Value })
            .ToList();
        // Avoids raising an event with an empty list.
        if (claims.Count == 0) return;

        await (granted ? OnGrant : OnRevoke).InvokeAsync(claims);
    }

    private record FeatureGroup(string Key, string Name, Feature[] Features);
    private record Feature(string Value, string Key, string Name, string? Description);
}
