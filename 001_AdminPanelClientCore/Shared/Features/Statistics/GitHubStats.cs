namespace AdminPanel.Shared.Features.Statistics;

/// <summary>
/// A repository's figures on GitHub.
/// </summary>
public class GitHubStats
{
    public int StargazersCount { get; set; }
}
