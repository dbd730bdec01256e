using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.Playwright;

namespace Enterprise.BrowserTests;

// A program of the repository started as its README starts it, on a free port of this machine
// (settings may name it as {address}), with Debian's headless Chromium to open it in.
public abstract class RunningApp(string project, params string[] settings) : IAsyncLifetime
{
    private Process? _process;
    private IPlaywright? _playwright;

    public string Address { get; private set; } = "";

    public IBrowser Browser { get; private set; } = default!;

    public async Task InitializeAsync()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "Enterprise.slnx")))
        {
            root = Path.GetDirectoryName(root)!;
        }

        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        Address = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}";
        free.Stop();

        var start = new ProcessStartInfo("dotnet", ["run", "--no-build", "--project", Path.Combine(root, project), "--urls", Address, .. settings.Select(setting => setting.Replace("{address}", Address))])
        {
            RedirectStandardOutput = true,
        };
        _process = Process.Start(start)!;
        while (await _process.StandardOutput.ReadLineAsync() is { } line && !line.Contains("Application started."))
        {
        }
        _ = _process.StandardOutput.BaseStream.CopyToAsync(Stream.Null);

        _playwright = await Playwright.CreateAsync();
        Browser = await _playwright.Chromium.LaunchAsync(new()
        {
            ExecutablePath = "/usr/bin/chromium",
            Args = ["--no-sandbox", "--disable-gpu", "--no-first-run", "--disable-background-networking", "--disable-component-update", "--disable-sync"],
        });
    }

    public async Task DisposeAsync()
    {
        await Browser.CloseAsync();
        _playwright?.Dispose();
        _process?.Kill(entireProcessTree: true);
    }

    // Drags with the mouse from the middle of one element to a point of another, in small steps:
    // once the drag has started (the item is chosen), and before the drop until shownBeforeDrop
    // holds, as a user watches the list.
    public static async Task DragAsync(IPage page, ILocator from, ILocator to, float toX, float toY, Func<Task> shownBeforeDrop)
    {
        var source = (await from.BoundingBoxAsync())!;
        var target = (await to.BoundingBoxAsync())!;
        float x = source.X + source.Width / 2, y = source.Y + source.Height / 2;
        await page.Mouse.MoveAsync(x, y);
        await page.Mouse.DownAsync();
        await page.Mouse.MoveAsync(x + 5, y + 5, new() { Steps = 2 });
        await Assertions.Expect(from).ToHaveClassAsync(new System.Text.RegularExpressions.Regex("bit-bortable-chosen"));
        for (var step = 1; step <= 10; step++)
        {
            await page.Mouse.MoveAsync(x + (target.X + toX - x) * step / 10, y + (target.Y + toY - y) * step / 10);
            await page.WaitForTimeoutAsync(50);
        }
        await shownBeforeDrop();
        await page.Mouse.UpAsync();
    }
}
