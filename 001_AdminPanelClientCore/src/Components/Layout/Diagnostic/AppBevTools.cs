using Bit.BevTools;

namespace AdminPanel.Client.Core.Components.Layout.Diagnostic;

/// <summary>
/// The app's configuration of the developer tools, which are not rebuilt: they take no settings
/// of the app.
/// </summary>
public static class AppBevTools
{
    public static void Configure(BevToolsOptions options)
    {
    }
}
