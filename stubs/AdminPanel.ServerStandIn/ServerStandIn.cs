// Stand-in for the admin panel's server, its sign-in service and its public status page, mapped on
// the host of the client core so that one command starts everything:
//   api/{Name}/{Action}      the controller contracts (the convention the README gives)
//   app-hub                  the hub; a change of products is published as DASHBOARD_DATA_CHANGED
//   stand-in/products        POST {"name","category"} adds a product, DELETE .../{id} removes one
//   stand-in/notifications   the notifications sent to user groups
//   sign-in                  a plain sign-in page, back to ?return-url= once signed in
//   status/api/v2/summary.json   the status summary, read from the file StandIn:StatusFile names
using System.Net;
using System.Reflection;
using System.Text.Json;
using AdminPanel.Shared;
using AdminPanel.Shared.Features.Dashboard;
using AdminPanel.Shared.Features.Identity;
using AdminPanel.Shared.Features.Statistics;
using AdminPanel.Shared.Infrastructure.Services.Contracts;

using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OData;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

using AdminPanel.ServerStandIn;

namespace Microsoft.Extensions.DependencyInjection;

public static class ServerStandInExtensions
{
    // Each contract with its stand-in, registered as itself: the contracts stay the client's.
    private static readonly Dictionary<string, (Type Contract, Type StandIn)> Controllers = new[]
    {
        (typeof(IRoleManagementController), typeof(RoleManagementStandIn)),
        (typeof(IIdentityController), typeof(IdentityStandIn)),
        (typeof(IStatisticsController), typeof(StatisticsStandIn)),
        (typeof(IDashboardController), typeof(DashboardStandIn)),
    }.ToDictionary(controller => AppControllerRoutes.NameOf(controller.Item1), StringComparer.OrdinalIgnoreCase);

    public static IServiceCollection AddServerStandIns(this IServiceCollection services, IConfiguration configuration, IHostEnvironment environment)
    {
        services.AddHttpContextAccessor();
        services.AddSignalR();
        services.AddControllers().AddOData();
        services.AddSingleton(StandInData.Read(Path.Combine(environment.ContentRootPath, configuration["StandIn:DataFile"]!)));
        services.AddSingleton<StandInTokens>();
        services.AddScoped<StandInRequest>();
        foreach (var (_, standIn) in Controllers.Values)
        {
            services.AddScoped(standIn);
        }
        return services;
    }

    public static WebApplication MapServerStandIns(this WebApplication app)
    {
        app.MapMethods("api/{controller}/{action}", ["GET", "POST"], Dispatch).DisableAntiforgery();
        app.MapHub<StandInHub>("app-hub");

        app.MapPost("stand-in/products", async (StandInProduct product, StandInData data, IHubContext<StandInHub> hub) =>
        {
            lock (data)
            {
                data.Products.Add(product);
            }
            await hub.Clients.All.SendAsync("Publish", "DASHBOARD_DATA_CHANGED", null);
            return Results.Created($"stand-in/products/{product.Id}", product);
        }).DisableAntiforgery();
        app.MapDelete("stand-in/products/{id:guid}", async (Guid id, StandInData data, IHubContext<StandInHub> hub) =>
        {
            lock (data)
            {
                data.Products.RemoveAll(product => product.Id == id);
            }
            await hub.Clients.All.SendAsync("Publish", "DASHBOARD_DATA_CHANGED", null);
            return Results.NoContent();
        });
        app.MapGet("stand-in/products", (StandInData data) => { lock (data) { return data.Products.ToArray(); } });
        app.MapGet("stand-in/notifications", (StandInData data) => { lock (data) { return data.Notifications.ToArray(); } });

        app.MapGet("sign-in", (HttpContext context) => SignInPage(context.Request.Query["return-url"], error: null));
        app.MapPost("sign-in", SignIn).DisableAntiforgery();

        app.MapGet("status/api/v2/summary.json", (IConfiguration configuration, IHostEnvironment environment)
            => Results.File(Path.Combine(environment.ContentRootPath, configuration["StandIn:StatusFile"]!), "application/json"));

        return app;
    }

    // Calls the contract's method with the request's arguments: plain ones from the query string
    // by name, any other from the JSON body; answers with its result as JSON.
    private static async Task<IResult> Dispatch(HttpContext context, string controller, string action)
    {
        if (!Controllers.TryGetValue(controller, out var types) || types.Contract.GetMethod(action) is not { } method)
        {
            return Results.NotFound();
        }

        try
        {
            var arguments = new List<object?>();
            foreach (var parameter in method.GetParameters())
            {
                arguments.Add(parameter.ParameterType == typeof(CancellationToken) ? context.RequestAborted
                    : context.Request.HasJsonContentType() && !AppControllerRoutes.IsPlain(parameter.ParameterType)
                        ? await context.Request.ReadFromJsonAsync(parameter.ParameterType, JsonSerializerOptions.Web)
                        : Convert(context.Request.Query[parameter.Name!].ToString(), parameter.ParameterType));
            }

            var task = (Task)method.Invoke(context.RequestServices.GetRequiredService(types.StandIn), [.. arguments])!;
            await task;
            return method.ReturnType.IsGenericType
                ? Results.Json(task.GetType().GetProperty("Result")!.GetValue(task), JsonSerializerOptions.Web)
                : Results.NoContent();
        }
        catch (Exception exception) when ((exception as TargetInvocationException)?.InnerException is StandInProblem || exception is StandInProblem)
        {
            var problem = exception as StandInProblem ?? (StandInProblem)exception.InnerException!;
            return Results.Problem(title: problem.Message, statusCode: problem.Status);
        }
    }

    private static object? Convert(string value, Type type) => type == typeof(Guid) ? Guid.Parse(value)
        : type == typeof(string) ? value
        : System.Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, System.Globalization.CultureInfo.InvariantCulture);

    private static async Task<IResult> SignIn(HttpContext context, StandInData data, StandInTokens tokens)
    {
        var form = await context.Request.ReadFormAsync();
        var returnUrl = form["return-url"].ToString();
        string token;
        lock (data)
        {
            var user = data.Users.FirstOrDefault(user => (user.UserName == form["user"] || user.Email == form["user"]) && user.Password == form["password"]);
            if (user is null)
            {
                return SignInPage(returnUrl, error: "Wrong user or password.");
            }
            if (!data.DeviceSessions.Any(session => session.UserId == user.Id))
            {
                data.DeviceSessions.Add(new StandInDeviceSession { UserId = user.Id });
            }
            token = tokens.Issue(user, data);
        }

        // The client core reads the token from the browser's local storage.
        var target = returnUrl.IsAppRelativeUrl() ? returnUrl : "/";
        return Results.Content($"""
            <!DOCTYPE html><title>Signed in</title>
            <script>localStorage.setItem('access_token', {JsonSerializer.Serialize(token)}); location.replace({JsonSerializer.Serialize(target)});</script>
            """, "text/html");
    }

    private static IResult SignInPage(string? returnUrl, string? error) => Results.Content($"""
        <!DOCTYPE html>
        <html lang="en">
        <head><meta charset="utf-8"><title>Sign in</title></head>
        <body>
            <h1>Sign in</h1>
            <p role="alert">{WebUtility.HtmlEncode(error)}</p>
            <form method="post" action="sign-in">
                <input type="hidden" name="return-url" value="{WebUtility.HtmlEncode(returnUrl)}">
                <p><label>User name or email <input name="user" autocomplete="username" required></label></p>
                <p><label>Password <input name="password" type="password" autocomplete="current-password" required></label></p>
                <p><button type="submit">Sign in</button></p>
            </form>
        </body>
        </html>
        """, "text/html");
}

/// <summary>
/// The server's hub: it only talks to the clients.
/// </summary>
public class StandInHub : Hub;
