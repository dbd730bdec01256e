namespace AdminPanel.Shared.Infrastructure.Services;

/// <summary>
/// Where the program runs: in a browser (WebAssembly), in a native app's web view (hybrid) or on a
/// server, and on which operating system.
/// </summary>
public static class AppPlatform
{
    public static bool IsBrowser => OperatingSystem.IsBrowser();

    /// <summary>
    /// True only in a native app that hosts the pages in a web view; this web program is not one.
    /// </summary>
    public static bool IsBlazorHybrid => false;

    public static bool IsBlazorHybridOrBrowser => IsBlazorHybrid || IsBrowser;

    public static bool IsWindows => OperatingSystem.IsWindows();
}
