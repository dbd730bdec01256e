using Microsoft.JSInterop;

namespace AdminPanel.Client.Core.Infrastructure.Services;

/// <summary>
/// Converts times to the user's time zone: the browser's, once read, else the machine's.
/// </summary>
public class TimeZoneService(IJSRuntime js)
{
    private TimeZoneInfo timeZone = TimeZoneInfo.Local;

    public DateTimeOffset ToLocalTime(DateTimeOffset at) => TimeZoneInfo.ConvertTime(at, timeZone);

    public async Task ReadBrowserTimeZone()
    {
        await using var module = await js.InvokeAsync<IJSObjectReference>("import", "./_content/AdminPanel.Client.Core/app.js");
        if (TimeZoneInfo.TryFindSystemTimeZoneById(await module.InvokeAsync<string>("timeZone"), out var found))
        {
            timeZone = found;
        }
    }
}
