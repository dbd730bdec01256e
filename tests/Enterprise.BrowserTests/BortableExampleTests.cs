/*
 * Runs the 002 example in Chromium through RunningApp and checks its two lists, workshop and
 * showroom, through the rendered items, the live announcement region and the text printed under
 * each list. OpenAsync gives each test a fresh page and waits until every list answers focus on
 * its second item with tabIndex 0. It then clears focus, so each test starts from an unfocused
 * page. The tests use the shared mouse drag in RunningApp or the keyboard.
 */
using Microsoft.Playwright;
using static Microsoft.Playwright.Assertions;

namespace Enterprise.BrowserTests;

public sealed class BortableExample() : RunningApp("002_BitBortable/example");

// 002's example in a real browser: the lists' contents, printed under them, are the C# side's.
public class BortableExampleTests(BortableExample app) : IClassFixture<BortableExample>
{
    private async Task<IPage> OpenAsync()
    {
        // The page of the test before is closed: only one page at a time has the browser's focus.
        foreach (var context in app.Browser.Contexts)
        {
            // Closing a context also closes every page it holds.
            await context.CloseAsync();
        }
        var page = await app.Browser.NewPageAsync();
        await page.GotoAsync(app.Address);
        // Registered lists report a focused item, which takes the tab stop.
        const string registered = """
            () => [...document.querySelectorAll('[data-bortable-list]')].map(list => {
                const item = list.querySelector('[data-bortable-item]:nth-child(2)');
                item.focus();
                return item.tabIndex === 0;
            }).every(Boolean)
            """;
        // Polls every 100 ms and fails after 100 tries, about ten seconds, if the lists never take
        // focus as registered lists do.
        for (var tries = 0; !await page.EvaluateAsync<bool>(registered); tries++)
        {
            Assert.True(tries < 100, "The lists were not registered.");
            await page.WaitForTimeoutAsync(100);
        }
        // Focus was only set for the check, so it is dropped before the test begins.
        await page.EvaluateAsync("() => document.activeElement.blur()");
        return page;
    }

    [Fact]
    public async Task PointerEngineDragReordersAList()
    {
        var page = await OpenAsync();
        var items = page.Locator("#workshop [data-bortable-item]");

        // Drops at the point 20, 30 inside the second item, but only after the second position
        // already shows Pickup.
        await RunningApp.DragAsync(page, items.Nth(0), items.Nth(1), 20, 30, () => Expect(items.Nth(1)).ToHaveTextAsync("Pickup"));

        await Expect(page.Locator("#workshop-items")).ToHaveTextAsync("Van, Pickup");
        await Expect(page.Locator(".bit-bortable-live")).ToHaveTextAsync("Dropped Pickup at position 2 of 2 in Workshop.");
    }

    [Fact]
    public async Task PointerEngineDragMovesAnItemIntoTheOtherList()
    {
        var page = await OpenAsync();
        var showroom = page.Locator("#showroom [data-bortable-item]");

        // The point 3 pixels from the top of the showroom's first item places the drop before it,
        // and the drop waits until a placeholder shows there.
        await RunningApp.DragAsync(page, page.Locator("#workshop [data-bortable-item]").Nth(0), showroom.Nth(0), 20, 3, () => Expect(showroom.Nth(0)).ToHaveAttributeAsync("data-bortable-placeholder", "true"));

        await Expect(page.Locator("#showroom-items")).ToHaveTextAsync("Pickup, Coupe, Sedan, Hatchback");
        await Expect(page.Locator("#workshop-items")).ToHaveTextAsync("Van");
    }

    [Fact]
    public async Task KeyboardPicksMovesAndDropsWithAnnouncements()
    {
        var page = await OpenAsync();
        var live = page.Locator(".bit-bortable-live");

        await page.Locator("#showroom [data-bortable-item]").Nth(0).FocusAsync();
        // Space picks up, ArrowDown moves one place down, ArrowRight moves to the same position in
        // the other list, and a second Space drops.
        await page.Keyboard.PressAsync("Space");
        await Expect(live).ToHaveTextAsync("Picked up Coupe. It is at position 1 of 3 in Showroom.");
        await page.Keyboard.PressAsync("ArrowDown");
        await Expect(live).ToHaveTextAsync("Coupe moved to position 2 of 3 in Showroom.");
        await Expect(page.Locator("#showroom [data-bortable-item]").Nth(1)).ToBeFocusedAsync();
        await page.Keyboard.PressAsync("ArrowRight");
        await Expect(live).ToHaveTextAsync("Coupe moved to position 2 of 3 in Workshop.");
        await Expect(page.Locator("#workshop [data-bortable-item]").Nth(1)).ToBeFocusedAsync();
        await page.Keyboard.PressAsync("Space");
        await Expect(live).ToHaveTextAsync("Dropped Coupe at position 2 of 3 in Workshop.");

        await Expect(page.Locator("#showroom-items")).ToHaveTextAsync("Sedan, Hatchback");
        await Expect(page.Locator("#workshop-items")).ToHaveTextAsync("Pickup, Coupe, Van");
    }
}
