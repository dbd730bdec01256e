using System.Globalization;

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

    protected override Task OnInitAsync()
    {
        // An address whose first segment is no culture, such as /sign-in, is none of these pages:
        // the browser loads it from the server.
        if (Culture is not null && !IsCulture(Culture))
        {
            NavigationManager.NavigateTo(NavigationManager.Uri, forceLoad: true);
        }
        return base.OnInitAsync();
    }

    private static bool IsCulture(string name)
    {
        try
        {
            return CultureInfo.GetCultureInfo(name, predefinedOnly: true).Name.Length > 0;
        }
        catch (CultureNotFoundException)
        {
            return false;
        }
    }
}
