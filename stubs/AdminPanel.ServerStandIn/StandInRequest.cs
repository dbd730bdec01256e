// Stand-in for the admin panel server's request pipeline: the signed-in user of the request, the
// paging, order and filter of its OData query (applied by Microsoft.AspNetCore.OData), and the
// problems it answers with.
using AdminPanel.Shared.Features.Identity.Dtos;
using AdminPanel.Shared.Infrastructure.Dtos;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.OData.Query;
using Microsoft.OData.Edm;
using Microsoft.OData.ModelBuilder;
using Microsoft.OData.UriParser;

namespace AdminPanel.ServerStandIn;

/// <summary>
/// The request's failure, answered with its status and title.
/// </summary>
public class StandInProblem(int status, string title) : Exception(title)
{
    public int Status { get; } = status;
}

public class StandInRequest(IHttpContextAccessor accessor, StandInData data, StandInTokens tokens)
{
    private static readonly IEdmModel Model = BuildModel();

    private HttpContext Context => accessor.HttpContext!;

    /// <summary>
    /// The user of the request's bearer token; a request without a valid one is refused.
    /// </summary>
    public StandInUser User
    {
        get
        {
            var header = Context.Request.Headers.Authorization.ToString();
            var id = tokens.UserOf(header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..] : null);
            lock (data)
            {
                return data.Users.FirstOrDefault(user => user.Id == id) ?? throw new StandInProblem(StatusCodes.Status401Unauthorized, "Sign in first.");
            }
        }
    }

    /// <summary>
    /// Refuses a user who lacks the feature.
    /// </summary>
    public void Require(string feature)
    {
        var user = User;
        lock (data)
        {
            if (!data.FeaturesOf(user).Contains(feature))
            {
                throw new StandInProblem(StatusCodes.Status403Forbidden, "You may not do that.");
            }
        }
    }

    /// <summary>
    /// The items the request's $filter keeps, in its $orderby, paged by its $skip and $top, with
    /// the number the filter keeps.
    /// </summary>
    public PagedResponse<T> Page<T>(IEnumerable<T> items)
    {
        var options = new ODataQueryOptions<T>(new ODataQueryContext(Model, typeof(T), new ODataPath()), Context.Request);
        var settings = new ODataQuerySettings();
        var query = items.AsQueryable();
        if (options.Filter is { } filter)
        {
            query = (IQueryable<T>)filter.ApplyTo(query, settings);
        }
        var count = query.LongCount();
        query = options.OrderBy?.ApplyTo(query, settings) ?? query;
        query = options.Skip?.ApplyTo(query, settings) ?? query;
        query = options.Top?.ApplyTo(query, settings) ?? query;
        return new PagedResponse<T> { Items = [.. query], TotalCount = count };
    }

    private static IEdmModel BuildModel()
    {
        var builder = new ODataConventionModelBuilder();
        builder.EntitySet<RoleDto>("Roles");
        builder.EntitySet<UserDto>("Users");
        return builder.GetEdmModel();
    }
}
