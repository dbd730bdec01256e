namespace AdminPanel.Shared;

public static class UrlExtensions
{
    /// <summary>
    /// Whether the address stays in this app: "/dashboard" does; null, "https://…", "//host" and
    /// "/\host" do not.
    /// </summary>
    public static bool IsAppRelativeUrl(this string? url)
        => url is ['/', ..] && !url.StartsWith("//", StringComparison.Ordinal) && !url.StartsWith("/\\", StringComparison.Ordinal);
}
