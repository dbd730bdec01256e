/*
 * Server calls that fetch a package's nuget.org figures and a repository's GitHub figures.
 */
using AdminPanel.Shared.Infrastructure.Services.Contracts;

namespace AdminPanel.Shared.Features.Statistics;

public interface IStatisticsController : IAppController
{
    Task<NugetStatsDto> GetNugetStats(string packageId, CancellationToken cancellationToken);

    Task<GitHubStats> GetGitHubStats(string repository, CancellationToken cancellationToken);
}
