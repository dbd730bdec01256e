using System.Security.Claims;

namespace AdminPanel.Client.Core.Extensions;

public static class ClaimsPrincipalExtensions
{
    /// <summary>
    /// Whether the user holds the feature through a "features" claim of its value.
    /// </summary>
    public static bool HasFeature(this ClaimsPrincipal user, string feature) => user.HasClaim(AppClaimTypes.Features, feature);
}
