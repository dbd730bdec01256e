namespace AdminPanel.Client.Core.Components;

/// <summary>
/// The base of the pages: the culture their address may begin with, and their canonical address.
/// </summary>
public abstract class AppPageBase : AppComponentBase
{
    /// <summary>
    /// The {culture?} segment of the page's route, such as "fr-FR".
    /// </summary>
    [Parameter] public string? Culture { get; set; }

    /// <summary>
    /// The page's absolute address without its query or fragment.
    /// </summary>
    protected string CanonicalUrl => new Uri(NavigationManager.Uri).GetLeftPart(UriPartial.Path);
}
