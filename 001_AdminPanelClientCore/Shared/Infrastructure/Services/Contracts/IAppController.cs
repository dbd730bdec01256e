namespace AdminPanel.Shared.Infrastructure.Services.Contracts;

/// <summary>
/// A controller of the program's server, called over HTTP.
/// </summary>
public interface IAppController
{
    /// <summary>
    /// Adds a query string (such as an OData query) to the controller's next call.
    /// </summary>
    void AddQueryString(string query);
}

/// <summary>
/// How a call of a controller contract travels over HTTP: to api/{Name}/{Action}, plain arguments
/// in the query string by name, any other as the JSON body.
/// </summary>
public static class AppControllerRoutes
{
    /// <summary>
    /// The route name of a contract: RoleManagement for IRoleManagementController.
    /// </summary>
    public static string NameOf(Type contract) => contract.Name[1..^"Controller".Length];

    /// <summary>
    /// Whether an argument of the type goes in the query string rather than the body.
    /// </summary>
    public static bool IsPlain(Type type)
    {
        var plain = Nullable.GetUnderlyingType(type) ?? type;
        return plain.IsPrimitive || plain.IsEnum || plain == typeof(string) || plain == typeof(Guid) || plain == typeof(decimal);
    }
}

public static class IAppControllerExtensions
{
    /// <summary>
    /// The controller, with the query carried to its next call.
    /// </summary>
    public static TController WithQuery<TController>(this TController controller, string? query)
        where TController : IAppController
    {
        if (!string.IsNullOrEmpty(query))
        {
            controller.AddQueryString(query);
        }
        return controller;
    }
}
