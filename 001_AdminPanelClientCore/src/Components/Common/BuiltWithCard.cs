using System.Globalization;
using AdminPanel.Shared.Features.Statistics;
using Bit.BlazorUI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace AdminPanel.Client.Core.Components.Common;

/// <summary>
/// Showcase card listing the template's download count and the libraries' GitHub stars, each linking to its source.
/// </summary>
public partial class BuiltWithCard : AppComponentBase
{
    private const string PackageId = "Bit.Boilerplate";

    [AutoInject] private IStatisticsController statisticsController = default!;

    private bool isLoading = true;

    private (string Icon, string Label, string Detail, int? Count, string Link)[] Stats =>
    [
        ("Download", "Downloads", package == null ? "On nuget.org" : $"Version {package.Version} on nuget.org", package?.TotalDownloads, "https://www.nuget.org/packages/Bit.Boilerplate"),
        ("FavoriteStar", "bit Fabric stars", "On GitHub", bitFabricStars, "https://github.com/bitfoundation/bitfabric"),
        ("FavoriteStar", "bit platform stars", "On GitHub", bitPlatformStars, "https://github.com/bitfoundation/bitplatform"),
    ];

    private Datum? package;
    private int? bitFabricStars;
    private int? bitPlatformStars;

    protected override async Task OnAfterFirstRenderAsync()
    {
        await base.OnAfterFirstRenderAsync();

        await Task.WhenAll(
            OrNull(async () =>
            {
                var res = await statisticsController.GetNugetStats(PackageId, CurrentCancellationToken);
                package = res.Data?.FirstOrDefault();
            }),

            OrNull(async () =>
            {
                var res = await statisticsController.GetGitHubStats("bitfabric", CurrentCancellationToken);
                bitFabricStars = res.StargazersCount;
            }),

            OrNull(async () =>
            {
                var res = await statisticsController.GetGitHubStats("bitplatform", CurrentCancellationToken);
                bitPlatformStars = res.StargazersCount;
            }));

        isLoading = false;
        StateHasChanged();
    }

    private static async Task OrNull(Func<Task> load)
    {
        try
        {
            await load();
        }
        catch (Exception exp) when (exp is not OperationCanceledException)
        {
            // A stat that fails to load leaves its tile showing a dash; the card still shows.
        }
    }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<CascadingValue<BitDir>>(0);
        builder.AddComponentParameter(1, "Value", BitDir.Ltr);
        builder.AddComponentParameter(2, "ChildContent", (RenderFragment)(cascadeContent =>
        {
            cascadeContent.OpenComponent<BitCard>(3);
            cascadeContent.AddComponentParameter(4, "FullSize", true);
            cascadeContent.AddComponentParameter(5, "Class", "built-with-card");
            cascadeContent.AddComponentParameter(6, "ChildContent", (RenderFragment)(cardContent =>
            {
                cardContent.OpenComponent<BitStack>(7);
                cardContent.AddComponentParameter(8, "Gap", "1rem");
                cardContent.AddComponentParameter(9, "ChildContent", (RenderFragment)(stackContent =>
                {
                    stackContent.OpenComponent<BitStack>(10);
                    stackContent.AddComponentParameter(11, "Gap", "0.25rem");
                    stackContent.AddComponentParameter(12, "ChildContent", (RenderFragment)(headerContent =>
                    {
                        headerContent.OpenComponent<BitText>(13);
                        headerContent.AddComponentParameter(14, "Typography", (BitTypography?)BitTypography.H6);
                        headerContent.AddComponentParameter(15, "Element", "h2");
                        headerContent.AddComponentParameter(16, "ChildContent", (RenderFragment)(titleContent =>
                        {
                            titleContent.AddContent(17, "Built with bit Fabric");
                        }));
                        headerContent.CloseComponent();

                        headerContent.OpenComponent<BitText>(19);
                        headerContent.AddComponentParameter(20, "Typography", (BitTypography?)BitTypography.Body2);
                        headerContent.AddComponentParameter(21, "Color", (BitColor?)BitColor.SecondaryForeground);
                        headerContent.AddComponentParameter(22, "ChildContent", (RenderFragment)(descriptionContent =>
                        {
                            descriptionContent.AddMarkupContent(23, "The project template this app was made from, and the libraries it runs on.");
                        }));
                        headerContent.CloseComponent();
                    }));
                    stackContent.CloseComponent();

                    stackContent.OpenElement(25, "ul");
                    stackContent.AddAttribute(26, "class", "stats-grid");
                    foreach (var stat in Stats)
                    {
                        stackContent.OpenElement(28, "li");
                        stackContent.SetKey(stat.Label);
                        stackContent.OpenComponent<BitLink>(30);
                        stackContent.AddComponentParameter(31, "Href", stat.Link);
                        stackContent.AddComponentParameter(32, "Target", "_blank");
                        stackContent.AddComponentParameter(33, "NoUnderline", true);
                        stackContent.AddComponentParameter(34, "Class", "stat-tile");
                        stackContent.AddComponentParameter(35, "ChildContent", (RenderFragment)(tileContent =>
                        {
                            tileContent.OpenElement(36, "span");
                            tileContent.AddAttribute(37, "class", "stat-icon");
                            tileContent.OpenComponent<BitIcon>(39);
                            tileContent.AddComponentParameter(40, "IconName", stat.Icon);
                            tileContent.AddComponentParameter(41, "Size", (BitSize?)BitSize.Small);
                            tileContent.CloseComponent();
                            tileContent.CloseElement();

                            tileContent.OpenElement(43, "span");
                            tileContent.AddAttribute(44, "class", "stat-number");
                            if (isLoading)
                            {
                                tileContent.OpenComponent<BitShimmer>(46);
                                tileContent.AddComponentParameter(47, "Height", "1.75rem");
                                tileContent.AddComponentParameter(48, "Width", "5rem");
                                tileContent.CloseComponent();
                            }
                            else
                            {
                                tileContent.AddContent(49, stat.Count?.ToString("N0", CultureInfo.InvariantCulture) ?? "—");
                            }
                            tileContent.CloseElement();

                            tileContent.OpenElement(51, "span");
                            tileContent.AddAttribute(52, "class", "stat-label");
                            tileContent.AddContent(54, stat.Label);
                            tileContent.CloseElement();

                            tileContent.OpenElement(56, "span");
                            tileContent.AddAttribute(57, "class", "stat-detail");
                            tileContent.AddContent(59, stat.Detail);
                            tileContent.CloseElement();
                        }));
                        stackContent.CloseComponent();
                        stackContent.CloseElement();
                    }
                    stackContent.CloseElement();
                }));
                cardContent.CloseComponent();
            }));
            cascadeContent.CloseComponent();
        }));
        builder.CloseComponent();
    }
}
