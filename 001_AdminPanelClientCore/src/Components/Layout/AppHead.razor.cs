/*
 * Renders the head as a content security policy component, then, outside production and off the
 * hybrid platform, a fixed robots meta tag.
 */
using AdminPanel.Shared.Infrastructure.Services;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AdminPanel.Client.Core.Components.Layout;

/// <summary>
/// App head rendering the content security policy and, outside production web builds, a robots noindex meta tag.
/// </summary>
public class AppHead : ComponentBase
{
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ContentSecurityPolicy>(0);
        builder.CloseComponent();
        if (!AppEnvironment.IsProduction()
            && !AppPlatform.IsBlazorHybrid)
        {
            // Sequence number 1 stays constant whether or not this branch runs, letting the
            // renderer match frames across renders.
            builder.AddMarkupContent(1, @"<meta name=""robots"" content=""noindex, nofollow"">");
        }
    }
}

public class _Imports
{
    protected void Execute() { }
}
