// The start of part 001: a Blazor web app that renders the client core's pages, with the stand-ins
// of the program's server, its sign-in service and its status page on the same host.
using System.Reflection;
using AdminPanel.Client.Core.Components;
using AdminPanel.Shared.Infrastructure.Attributes;
using AdminPanel.Shared.Infrastructure.Services;
using AdminPanel.Web.Components;
using Bit.Bortable;
using Microsoft.AspNetCore.Components.Endpoints;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
AppEnvironment.Current = builder.Environment.EnvironmentName;

builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddClientCoreProjectServices(builder.Configuration);
builder.Services.AddBitBortableServices();
builder.Services.AddServerStandIns(builder.Configuration, builder.Environment);

var app = builder.Build();

// A page's response may be cached as its AppResponseCache says.
app.Use(async (context, next) =>
{
    if (context.GetEndpoint()?.Metadata.GetMetadata<ComponentTypeMetadata>()?.Type.GetCustomAttribute<AppResponseCacheAttribute>() is { } cache)
    {
        context.Response.OnStarting(() =>
        {
            context.Response.Headers.CacheControl = string.Join(", ", new[]
            {
                "public",
                cache.MaxAge >= 0 ? $"max-age={cache.MaxAge}" : null,
                cache.SharedMaxAge >= 0 ? $"s-maxage={cache.SharedMaxAge}" : null,
            }.Where(part => part is not null));
            context.Response.Headers.Pragma = default;
            return Task.CompletedTask;
        });
    }
    await next();
});

// The pages are authorized in the browser, where the signed-in user's token is kept.
app.UseAuthorization();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapServerStandIns();
app.MapRazorComponents<App>()
    .AddInteractiveServerRenderMode()
    .AddAdditionalAssemblies(typeof(AppComponentBase).Assembly)
    .AllowAnonymous();

app.Run();
