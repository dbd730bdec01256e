// The smallest Blazor web app around Bit.Bortable: one page of two lists that share a group.
using Bit.Bortable;
using Bit.Bortable.Example.Components;

var builder = WebApplication.CreateBuilder(args);
// Serves the framework's and Bit.Bortable's static files from the build in every environment.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.AddBitBortableServices();

var app = builder.Build();
app.UseAntiforgery();
app.MapStaticAssets();
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
