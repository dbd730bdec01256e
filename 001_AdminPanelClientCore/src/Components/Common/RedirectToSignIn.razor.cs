/*
 * After the first render, signs the user out, then moves to the sign-in page with an escaped
 * return URL.
 */
using Microsoft.AspNetCore.Components;

namespace AdminPanel.Client.Core.Components.Common;

public class RedirectToSignIn : AppComponentBase
{
    [Parameter] public string? ReturnUrl { get; set; }

    protected override async Task OnAfterFirstRenderAsync()
    {
        await base.OnAfterFirstRenderAsync();

        await AuthManager.SignOut(CurrentCancellationToken);

        // Uses ReturnUrl only when it is app-relative; otherwise uses the current page's relative
        // path.
        string returnUrl = ReturnUrl!.IsAppRelativeUrl() ? ReturnUrl! : NavigationManager.GetRelativePath();
        NavigationManager.NavigateTo("/sign-in?return-url=" + Uri.EscapeDataString(returnUrl), forceLoad: false);
    }
}
