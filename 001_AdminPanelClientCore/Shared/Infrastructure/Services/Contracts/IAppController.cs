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
