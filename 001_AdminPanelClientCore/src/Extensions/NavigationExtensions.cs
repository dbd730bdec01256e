namespace AdminPanel.Client.Core.Extensions;

public static class NavigationExtensions
{
    /// <summary>
    /// The current address relative to the app, with its query: "/user-groups?x=1".
    /// </summary>
    public static string GetRelativePath(this NavigationManager navigationManager) => "/" + navigationManager.ToBaseRelativePath(navigationManager.Uri);

    /// <summary>
    /// Cancels the source, unless it is already disposed.
    /// </summary>
    public static async Task TryCancel(this CancellationTokenSource source)
    {
        try
        {
            await source.CancelAsync();
        }
        catch (ObjectDisposedException)
        {
        }
    }
}
