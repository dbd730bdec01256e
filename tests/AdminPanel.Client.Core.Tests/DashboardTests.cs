/*
 * Drives the dashboard page through bUnit, using a fake server answer for per-category product
 * counts and a loose mock of the sortable-list script module. The first test reaches the list's
 * .NET bridge through the module's recorded "register" call and invokes its Start, Over, End and
 * Key methods by reflection. It then checks the widget order and widths on the page and the layout
 * string kept in storage. The other two tests seed that storage entry before rendering: one checks
 * how a saved layout merges with the defaults, the other that it is ignored without feature "3.2".
 */
using AdminPanel.Client.Core.Components.Pages.Dashboard;
using AdminPanel.Client.Core.Infrastructure.Services;
using AdminPanel.Shared.Features.Dashboard;
using Bunit;
using Microsoft.Extensions.DependencyInjection;

namespace AdminPanel.Client.Core.Tests;

public class DashboardTests : ClientCoreContext
{
    /// <summary>
    /// Mock of the sortable-list module. Loose mode lets calls that have no setup return defaults
    /// instead of failing, and its invocation log is where Bridge finds the registered bridge.
    /// </summary>
    private readonly BunitJSModuleInterop bortable;
    /// <summary>
    /// The fake answer reads this field on every call, so reassigning it changes what the next
    /// fetch returns.
    /// </summary>
    private ProductsCountPerCategoryDto[] counts = [new() { CategoryName = "SUV", ProductCount = 4 }, new() { CategoryName = "Sedan", ProductCount = 2 }];

    public DashboardTests()
    {
        bortable = JSInterop.SetupModule("./_content/Bit.Bortable/bit-bortable.js");
        bortable.Mode = JSRuntimeMode.Loose;
        Server.Answer("Dashboard/GetProductsCountPerCategoryStats", _ => counts);
    }

    /// <summary>
    /// Takes the second CSS class of each list item in page order, which the assertions treat as
    /// the widget's width class, e.g. "span-4".
    /// </summary>
    private static string[] Widgets(IRenderedComponent<DashboardPage> page) => [.. page.FindAll("[data-bortable-item]").Select(item => item.ClassName!.Split(' ')[1])];

    // The list's bridge, called as the browser calls it.
    private async Task<object?> Bridge(IRenderedComponent<DashboardPage> page, string method, params object[] args)
    {
        // Uses the last "register" call, so the most recent registration's bridge is reached. Its
        // second argument is an object reference whose Value is read by reflection because its
        // generic type is not named here.
        var reference = bortable.Invocations["register"].Last().Arguments[1]!;
        var bridge = reference.GetType().GetProperty("Value")!.GetValue(reference)!;
        object? result = null;
        // Running inside InvokeAsync puts the call on the renderer's dispatcher, as a call from
        // the browser would be, so state changes re-render before the assertions.
        await page.InvokeAsync(async () =>
        {
            var task = (Task)bridge.GetType().GetMethod(method)!.Invoke(bridge, args)!;
            await task;
            // The result type varies by bridge method, so Result is read by reflection instead of
            // casting to a typed Task.
            result = task.GetType().GetProperty("Result")!.GetValue(task);
        });
        return result;
    }

    /// <summary>
    /// Start and the Key "pick" call return an object whose Drag number identifies the drag; the
    /// later Over, End and Key calls pass it back.
    /// </summary>
    private static int DragOf(object? result) => (int)result!.GetType().GetProperty("Drag")!.GetValue(result)!;

    [Fact]
    public async Task ShowsTheWidgetsUpdatesProductsLiveAndSavesTheLayoutEditedByDragKeyboardResizeAndHide()
    {
        SignIn(["3.0", "3.2"]);
        var page = Render<DashboardPage>();

        page.WaitForAssertion(() =>
        {
            Assert.Contains("$4,826,400", page.Markup);
            Assert.Contains("$4,826,400</td>", page.Markup);
            Assert.Contains("Tesla Model Y", page.Markup);
            Assert.Contains("Emma Johnson", page.Markup);
        });
        // Spaces and line breaks are stripped from each row's text, so a row showing "SUV 4"
        // compares as "SUV4", and the rows must keep the order the server gave.
        Assert.Equal(["SUV4", "Sedan2"], page.FindAll(".category .bit-stack").Select(row => row.TextContent.Replace(" ", "").Replace("\n", "")));

        // A third category plus the change event makes the page fetch again and draw a third row.
        counts = [.. counts, new() { CategoryName = "Van", ProductCount = 1 }];
        Services.GetRequiredService<PubSubService>().Publish("DASHBOARD_DATA_CHANGED");
        page.WaitForAssertion(() => Assert.Equal(3, page.FindAll(".category").Count));

        page.Find("button[aria-pressed]").Click();
        var keys = page.FindAll("[data-bortable-item]").Select(item => item.GetAttribute("data-bortable-key")!).ToArray();
        // A mouse drag of the first widget over slot 2 places it before the third one, so the
        // default widths 6,4,2 become 4,6,2.
        var drag = DragOf(await Bridge(page, "Start", keys[0], "mouse"));
        await Bridge(page, "Over", 2, drag);
        await Bridge(page, "End", "drop", drag);
        Assert.Equal(["span-4", "span-6", "span-2", "span-3", "span-3"], Widgets(page));
        // Each widget is stored as name:width:hidden, comma-joined in display order.
        Assert.Equal("RevenueWidget:4:False,KpisWidget:6:False,ProductsPerCategoryWidget:2:False,TopModelsWidget:3:False,RecentOrdersWidget:3:False", Stored("dashboard-widgets"));

        // Keyboard moves take the same path: "pick" at index 4 starts a drag of the last widget,
        // "to" 0 moves it to the front and "drop" commits it.
        drag = DragOf(await Bridge(page, "Key", keys[4], "pick", "", 4, 0));
        await Bridge(page, "Key", keys[4], "to", "", 0, drag);
        await Bridge(page, "Key", keys[4], "drop", "", 0, drag);
        Assert.StartsWith("RecentOrdersWidget:3:False,RevenueWidget", Stored("dashboard-widgets"));

        // Find returns the first match, so both buttons act on the first widget, now the
        // recent-orders one: its width goes from 3 to 4 and its hidden flag to True.
        page.Find("[data-bortable-item] button[title='Resize']").Click();
        page.Find("[data-bortable-item] button[title='Hide']").Click();
        Assert.StartsWith("RecentOrdersWidget:4:True,", Stored("dashboard-widgets"));
    }

    [Fact]
    public void ASavedLayoutKeepsItsKnownWidgetsInOrderAndAppendsTheMissingDefaults()
    {
        Storage["dashboard-widgets"] = "TopModelsWidget:2:True,GoneWidget:3:False,KpisWidget:4:False";
        SignIn(["3.0", "3.2"]);

        var page = Render<DashboardPage>();

        // GoneWidget is dropped, TopModels 2 and Kpis 4 keep their saved order, and the missing
        // Revenue 4, ProductsPerCategory 2 and RecentOrders 3 follow in default order.
        page.WaitForAssertion(() => Assert.Equal(["span-2", "span-4", "span-4", "span-2", "span-3"], Widgets(page)));
        Assert.Contains("hidden-widget", page.Find("[data-bortable-item]").ClassName);
        // A hidden widget keeps its slot and a marker class, but its content is not rendered.
        Assert.DoesNotContain("Top models", page.Markup);
    }

    [Fact]
    public void WithoutTheCustomizeFeatureTheSavedLayoutIsIgnoredAndThereIsNoEditButton()
    {
        Storage["dashboard-widgets"] = "TopModelsWidget:2:True";
        SignIn(["3.0"]);

        var page = Render<DashboardPage>();

        // These are the default widths in default order, as if nothing were stored.
        page.WaitForAssertion(() => Assert.Equal(["span-6", "span-4", "span-2", "span-3", "span-3"], Widgets(page)));
        Assert.Empty(page.FindAll("button[aria-pressed]"));
    }
}
