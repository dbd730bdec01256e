using System.Globalization;

namespace AdminPanel.Shared.Infrastructure.Services;

public static class CultureInfoManager
{
    /// <summary>
    /// The culture the pages use when their address names none.
    /// </summary>
    public static CultureInfo DefaultCulture { get; } = CultureInfo.GetCultureInfo("en-US");

    /// <summary>
    /// An app-relative address in the current culture: "/dashboard" stays as it is in the default
    /// culture and becomes "/fr-FR/dashboard" in French.
    /// </summary>
    public static string GetCurrentCultureUrl(string url)
        => CultureInfo.CurrentUICulture.Name == DefaultCulture.Name || string.IsNullOrEmpty(CultureInfo.CurrentUICulture.Name)
            ? url
            : $"/{CultureInfo.CurrentUICulture.Name}{url}";
}
