using System.Net;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using AdminPanel.Client.Core.Infrastructure.Services.HttpMessageHandlers;
using Bit.Bortable;
using Bunit;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Time.Testing;

namespace AdminPanel.Client.Core.Tests;

// The client core's components with the services AddClientCoreProjectServices registers, the
// browser's storage kept in Storage, and the server's answers given by Server.
public abstract class ClientCoreContext : BunitContext, IAsyncLifetime
{
    protected readonly FakeServer Server = new();
    protected readonly Dictionary<string, string> Storage = [];
    protected readonly FakeTimeProvider Time = new(new DateTimeOffset(2026, 12, 18, 10, 0, 0, TimeSpan.Zero));

    protected ClientCoreContext(Dictionary<string, string?>? settings = null, Action<IServiceCollection>? replace = null)
    {
        JSInterop.Mode = JSRuntimeMode.Loose;
        // Renders that wait for the server's answers get time on a busy machine.
        DefaultWaitTimeout = TimeSpan.FromSeconds(10);
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { ["ServerAddress"] = "http://server.test/" })
            .AddInMemoryCollection(settings ?? [])
            .Build();
        Services.AddSingleton<IConfiguration>(configuration);
        Services.AddLogging();
        // bUnit's stand-ins for authorization make way for the program's own.
        Services.RemoveAll<IAuthorizationService>();
        Services.RemoveAll<IAuthorizationPolicyProvider>();
        Services.RemoveAll<AuthenticationStateProvider>();
        Services.AddClientCoreProjectServices(configuration);
        Services.AddBitBortableServices();
        Services.AddCascadingAuthenticationState();
        Services.AddSingleton<TimeProvider>(Time);
        Services.AddScoped(sp => new HttpClient(sp.GetRequiredService<HttpMessageHandlersChainFactory>()(Server)) { BaseAddress = new Uri("http://server.test/") });
        JSInterop.SetupModule("./_content/Bit.Stubs/butil.js");
        JSInterop.SetupModule("./_content/AdminPanel.Client.Core/app.js");
        replace?.Invoke(Services);
    }

    public Task InitializeAsync() => Task.CompletedTask;

    // Some services of the program dispose only asynchronously.
    async Task IAsyncLifetime.DisposeAsync() => await base.DisposeAsync();

    // Keeps the browser's storage in Storage.
    protected void UseStorage()
    {
        foreach (var (key, value) in Storage)
        {
            JSInterop.Setup<string?>("localStorage.getItem", key).SetResult(value);
        }
    }

    // Signs in a user with the features (and a tenant unless told otherwise), as the sign-in page would.
    protected void SignIn(string[] features, bool tenant = true, string name = "Ada Admin")
    {
        var claims = new Dictionary<string, object>
        {
            ["sub"] = Guid.NewGuid().ToString(),
            ["name"] = name,
            ["features"] = features,
            ["privileged_access"] = "true",
            ["exp"] = Time.GetUtcNow().AddHours(1).ToUnixTimeSeconds(),
        };
        if (tenant)
        {
            claims["tenant_id"] = "t1";
        }
        Storage["access_token"] = "e30." + Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(claims))).TrimEnd('=').Replace('+', '-').Replace('/', '_') + ".sig";
        UseStorage();
        Interactive();
    }

    // The components render interactively, as in the browser; the signed-in user is read then.
    protected void Interactive() => SetRendererInfo(new RendererInfo("Server", isInteractive: true));

    // What the page stored with localStorage.setItem, by key.
    protected string? Stored(string key) => JSInterop.Invocations["localStorage.setItem"].LastOrDefault(call => (string)call.Arguments[0]! == key).Arguments?[1] as string;
}

// The program's server as the client core reaches it: each action answers through its handler.
public sealed class FakeServer : HttpMessageHandler
{
    private readonly Dictionary<string, Func<ServerCall, object?>> actions = [];

    public List<ServerCall> Calls { get; } = [];

    // Answers "Controller/Action" with the handler's result as JSON; a thrown
    // HttpRequestException's status code becomes the answer's.
    public void Answer(string action, Func<ServerCall, object?> handler) => actions[action] = handler;

    public IEnumerable<ServerCall> CallsOf(string action) => Calls.Where(call => call.Uri.AbsolutePath == "/api/" + action);

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        var call = new ServerCall(request.RequestUri!, request.Content is null ? "" : await request.Content.ReadAsStringAsync(cancellationToken));
        Calls.Add(call);
        if (!actions.TryGetValue(call.Uri.AbsolutePath["/api/".Length..], out var handler))
        {
            return new HttpResponseMessage(HttpStatusCode.NotFound);
        }
        try
        {
            return new HttpResponseMessage(HttpStatusCode.OK) { Content = JsonContent.Create(handler(call), options: JsonSerializerOptions.Web) };
        }
        catch (HttpRequestException failure)
        {
            return new HttpResponseMessage(failure.StatusCode ?? HttpStatusCode.InternalServerError) { Content = new StringContent($$"""{"title":"{{failure.Message}}"}""") };
        }
    }
}

public sealed record ServerCall(Uri Uri, string Content)
{
    public T Body<T>() => JsonSerializer.Deserialize<T>(Content, JsonSerializerOptions.Web)!;

    public string Query() => Uri.UnescapeDataString(Uri.Query);
}
