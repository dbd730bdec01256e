/*
 * Holds one editable input per quota claim type, compares it with the entity's stored claim value,
 * and turns each save into a one-claim list sent to OnDelete, OnAdd or OnUpdate. The inputs are
 * rebuilt only when a new Claims list arrives, so edits that have not been saved survive
 * re-renders. A value of -1 means unlimited, both in stored claims and in group grants. Group
 * grants for a quota are reduced to the most generous value and the groups that grant it.
 */
using System.Globalization;
using AdminPanel.Shared;
using AdminPanel.Shared.Features.Identity.Dtos;
using AdminPanel.Shared.Infrastructure.Services;
using Microsoft.AspNetCore.Components.Authorization;

namespace AdminPanel.Client.Core.Components.Pages.Management;

/// <summary>
/// The consumption quotas of an entity, rendered as one labeled <see cref="BitNumberField{TValue}"/> per
/// quota family (plus an "unlimited" switch where that quota allows one) with its own save button.
/// </summary>
public partial class QuotasEditor
{
    [AutoInject] private SharedSettings sharedSettings = default!;

    /// <summary>Input mirrors, one per quota family.</summary>
    private class QuotaInput
    {
        public int? Value { get; set; }
        public bool Unlimited { get; set; }
    }

    /// <summary>The entity's own quota claims.</summary>
    [Parameter] public IReadOnlyList<ClaimDto> Claims { get; set; } = [];
    /// <summary>
    /// The quotas granted through the entity's groups, each with the name of the group that grants it.
    /// </summary>
    [Parameter] public IReadOnlyList<UserGroupClaimDto>? GroupClaims { get; set; }
    /// <summary>The quota defaults (rendered as each field's placeholder).</summary>
    [Parameter] public IReadOnlyList<ClaimDto> Defaults { get; set; } = [];
    [Parameter] public bool Disabled { get; set; }
    [Parameter] public string? Hint { get; set; }
    [Parameter] public EventCallback<List<ClaimDto>> OnAdd { get; set; }
    [Parameter] public EventCallback<List<ClaimDto>> OnUpdate { get; set; }
    [Parameter] public EventCallback<List<ClaimDto>> OnDelete { get; set; }

    private AppQuota[] quotas = [];
    /// <summary>
    /// Filled for every quota in AppQuotas.All, not only the shown ones, so a lookup by any shown
    /// quota's claim type finds an entry.
    /// </summary>
    private readonly Dictionary<string, QuotaInput> inputs = [];
    private IReadOnlyList<ClaimDto>? inputsClaims;

    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();
        var user = (await AuthenticationStateTask).User;
        // Only quotas with no required feature, or whose feature the signed-in user has, are
        // rendered.
        quotas = [.. AppQuotas.All.Where(q => q.RequiredFeature is null || user.HasFeature(q.RequiredFeature))];
    }

    protected override async Task OnParamsSetAsync()
    {
        await base.OnParamsSetAsync();
        // Compares by reference: the inputs reset only when the parent passes a different list
        // instance, so a list changed in place leaves them as they are.
        if (ReferenceEquals(inputsClaims, Claims)) return;
        inputsClaims = Claims;

        foreach (var quota in AppQuotas.All)
        {
            var stored = Stored(quota);
            // For example, a stored "25" gives Value 25 and not unlimited; a stored "-1" gives a
            // null Value with Unlimited set; a missing claim gives null and not unlimited.
            inputs[quota.ClaimType] = new QuotaInput
            {
                Value = stored is null or -1 ? null : stored,
                Unlimited = stored == -1,
            };
        }
    }

    /// <summary>
    /// Reads the first claim of the quota's type with the invariant culture; an unparsable value
    /// counts as null, the same as having no claim.
    /// </summary>
    private int? Stored(AppQuota quota)
        => int.TryParse(Claims.FirstOrDefault(c => c.ClaimType == quota.ClaimType)?.ClaimValue,
            CultureInfo.InvariantCulture, out var value) ? value : null;

    /// <summary>The value the inputs currently say (-1 for unlimited, null when the quota has no own value).</summary>
    private int? Entered(AppQuota quota)
    {
        var input = inputs[quota.ClaimType];
        // While Unlimited is checked, any number left in the field is ignored.
        return input.Unlimited ? -1 : input.Value;
    }

    private bool IsChanged(AppQuota quota)
        => Entered(quota) != Stored(quota);

    private string? Default(AppQuota quota)
        => Defaults.FirstOrDefault(d => d.ClaimType == quota.ClaimType)?.ClaimValue;

    /// <summary>
    /// -1 is shown as the no-limit text only when the quota allows unlimited; otherwise it is
    /// printed as a number.
    /// </summary>
    private string ShowValue(AppQuota quota, int value)
        => value == -1 && quota.AllowsUnlimited ? Localizer[nameof(AppStrings.QuotaNoLimit)] : value.ToString(CultureInfo.CurrentCulture);

    /// <summary>
    /// The grant through the entity's groups: the value that leaves the user best off (unlimited when one
    /// group grants unlimited, where the quota allows it) and the groups granting it; null when no group
    /// grants the quota.
    /// </summary>
    private (int Value, string[] Groups)? FromGroups(AppQuota quota)
    {
        var granted = (GroupClaims ?? [])
            .Where(c => c.ClaimType == quota.ClaimType)
            .Select(c => (Group: c.RoleName!, Value: int.TryParse(c.ClaimValue, CultureInfo.InvariantCulture, out var value) ? (int?)value : null))
            .Where(v => v.Value is not null)
            .ToArray();
        if (granted.Length == 0) return null;
        // For example, grants of 10, 50 and 50 give 50. Where unlimited is not allowed, a -1 grant
        // is just the lowest number, so grants of -1 and 5 give 5.
        var best = quota.AllowsUnlimited && granted.Any(v => v.Value == -1)
            ? -1
            : granted.Max(v => v.Value!.Value);

        return (best, [.. granted.Where(v => v.Value == best).Select(v => v.Group).Distinct()]);
    }

    private async Task Save(AppQuota quota)
    {
        if (Entered(quota) == Stored(quota)) return;

        if (Entered(quota) is null)
        {
            // Clearing the field deletes the claim. The stored value is sent with it, and it
            // cannot be null here because Entered is null and differs from Stored.
            await OnDelete.InvokeAsync([new ClaimDto { ClaimType = quota.ClaimType, ClaimValue = Stored(quota)!.Value.ToString(CultureInfo.InvariantCulture) }]);
        }
        else
        {
            List<ClaimDto> changes = [new() { ClaimType = quota.ClaimType, ClaimValue = Entered(quota)!.Value.ToString(CultureInfo.InvariantCulture) }];
            // For example, stored 10 with unlimited checked calls OnUpdate with "-1"; with no
            // stored claim, OnAdd is called instead.
            await (Stored(quota) is null ? OnAdd : OnUpdate).InvokeAsync(changes);
        }
    }
}
