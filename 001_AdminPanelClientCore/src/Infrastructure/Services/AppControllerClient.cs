/*
 * Calls a controller contract of the program's server over HTTP, by one convention that the
 * server's side answers (see the README): a call of IRoleManagementController.GetMembers goes to
 * api/RoleManagement/GetMembers. Plain arguments (ids, texts, numbers) go in the query string by
 * name, with the query that WithQuery carried to the call; an argument of any other type is the
 * JSON body, and makes the call a POST instead of a GET. The answer is read as JSON.
 */
using System.Net.Http.Json;
using System.Text.Json;
using AdminPanel.Shared.Infrastructure.Services.Contracts;

namespace AdminPanel.Client.Core.Infrastructure.Services;

public class AppControllerClient : DispatchProxy
{
    private HttpClient http = default!;
    private string controller = default!;
    private string? query;

    public static TController Create<TController>(HttpClient http)
        where TController : class, IAppController
    {
        var proxy = Create<TController, AppControllerClient>();
        var client = (AppControllerClient)(object)proxy;
        client.http = http;
        client.controller = AppControllerRoutes.NameOf(typeof(TController));
        return proxy;
    }

    protected override object? Invoke(MethodInfo? method, object?[]? args)
    {
        args ??= [];
        if (method!.Name == nameof(IAppController.AddQueryString))
        {
            query = query is null ? (string)args[0]! : query + "&" + args[0];
            return null;
        }

        var parameters = method.GetParameters();
        var cancellationToken = args.OfType<CancellationToken>().FirstOrDefault();
        var queryString = parameters.Select((parameter, i) => (parameter, value: args[i]))
            .Where(argument => AppControllerRoutes.IsPlain(argument.parameter.ParameterType) && argument.value is not null)
            .Select(argument => $"{argument.parameter.Name}={Uri.EscapeDataString(Convert.ToString(argument.value, System.Globalization.CultureInfo.InvariantCulture)!)}")
            .Append(query)
            .Where(part => !string.IsNullOrEmpty(part));
        query = null;
        var body = parameters.Select((parameter, i) => (parameter, value: args[i]))
            .FirstOrDefault(argument => !AppControllerRoutes.IsPlain(argument.parameter.ParameterType) && argument.parameter.ParameterType != typeof(CancellationToken));

        var request = new HttpRequestMessage(body.parameter is null ? HttpMethod.Get : HttpMethod.Post, $"api/{controller}/{method.Name}?{string.Join('&', queryString)}".TrimEnd('?'));
        if (body.parameter is not null)
        {
            request.Content = JsonContent.Create(body.value, body.parameter.ParameterType, options: JsonSerializerOptions.Web);
        }

        var resultType = method.ReturnType.IsGenericType ? method.ReturnType.GetGenericArguments()[0] : null;
        return resultType is null
            ? SendAsync(request, cancellationToken)
            : typeof(AppControllerClient).GetMethod(nameof(SendForAsync), BindingFlags.Instance | BindingFlags.NonPublic)!.MakeGenericMethod(resultType).Invoke(this, [request, cancellationToken]);
    }

    private async Task SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        using var response = await http.SendAsync(request, cancellationToken);
    }

    private async Task<T?> SendForAsync<T>(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        using var response = await http.SendAsync(request, cancellationToken);
        return response.Content.Headers.ContentLength is 0 ? default : await response.Content.ReadFromJsonAsync<T>(JsonSerializerOptions.Web, cancellationToken);
    }
}
