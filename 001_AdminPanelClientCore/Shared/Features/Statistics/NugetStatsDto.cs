namespace AdminPanel.Shared.Features.Statistics;

/// <summary>
/// A package's figures on nuget.org.
/// </summary>
public class NugetStatsDto
{
    public Datum[]? Data { get; set; }
}

public class Datum
{
    public string? Version { get; set; }

    public int TotalDownloads { get; set; }
}
