namespace AdminPanel.Shared.Infrastructure.Attributes;

/// <summary>
/// How long, in seconds, the response of a page may be cached: by shared caches (SharedMaxAge) and
/// by the browser (MaxAge). The host writes it into the response's Cache-Control header.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class AppResponseCacheAttribute : Attribute
{
    public int MaxAge { get; set; } = -1;

    public int SharedMaxAge { get; set; } = -1;
}
