/*
 * Shows an administrator what the public status page currently says and what notice the app's
 * users get from it. OnInitAsync calls Read once, and the Check again button calls it again later.
 * Read stores the service's answer in the read field, and a set of computed properties derive the
 * headline, colours, icons, notice text and filtered lists from that field each time the panel
 * renders. BuildRenderTree then lays out a header, an address and notice block, any error, and the
 * components, incidents and maintenance sections. Every branch first checks the service's
 * IsEnabled flag, so a disabled status page never triggers a read and gets its own explanatory
 * text.
 */
using System.Globalization;
using AdminPanel.Client.Core.Infrastructure.Services;
using Bit.BlazorUI;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.Extensions.DependencyInjection;

namespace AdminPanel.Client.Core.Components.Layout.Diagnostic;

public class AppStatusPagePanel : AppComponentBase
{
    /// <summary>
    /// Added as a bare attribute to every raw element this component emits, and spliced by hand
    /// into the literal markup strings, so the scoped styles match; all those places must use this
    /// same value.
    /// </summary>
    private const string CssScope = "b-514pirlr0p";

    /// <summary>
    /// Supplies IsEnabled, SummaryUrl and the Read call that the whole panel depends on.
    /// </summary>
    [AutoInject] private StatusPageService statusPageService = default!;

    // Null until the first read comes back, so the panel can tell "still reading" from "no answer"
    private StatusPageRead? read;
    /// <summary>
    /// True only while a read is awaited; the header uses it to give the indicator icon its extra
    /// reading class.
    /// </summary>
    private bool reading;

    /// <summary>
    /// Reads once when the panel shows.
    /// </summary>
    protected override async Task OnInitAsync()
    {
        await base.OnInitAsync();

        // Runs after the base initialisation so the injected service and cancellation token are
        // ready.
        await Read();
    }

    private async Task Read()
    {
        // With no status page, read stays null for good; the rendering checks IsEnabled directly
        // instead of waiting for a result.
        if (!statusPageService.IsEnabled)
        {
            return;
        }

        reading = true;

        try
        {
            // A null answer keeps the previous result, so checking again never sends the panel
            // back to the "Reading…" state once it has shown something.
            read = await statusPageService.Read(CurrentCancellationToken) ?? read;
        }
        finally
        {
            // Clears the flag in finally so a thrown or cancelled read can't leave the indicator
            // stuck in its reading style.
            reading = false;
        }
    }

    private StatusPageSummary? Summary => read?.Summary;

    /// <summary>
    /// Recomputed on every access from the summary and the current UTC time; a null result means
    /// users see no notice, which NoticeText reports as "Nothing".
    /// </summary>
    private StatusNotice? Notice => StatusNotice.From(Summary, TimeProvider.GetUtcNow());

    //
    // What the page knows, pulled out of the summary Statuspage.io answers with
    //

    private StatusPageSummaryComponent[] Components => (Summary?.Components ?? []).Where(component => component is not null && component.Group is not true).ToArray();

    /// <summary>
    /// Null entries in the answer are dropped here, so the render loops can use each incident
    /// without checking for null.
    /// </summary>
    private StatusPageSummaryIncident[] Incidents => (Summary?.Incidents ?? []).Where(incident => incident is not null).ToArray();

    /// <summary>
    /// Planned maintenance uses the incident shape too; nulls are dropped in the same way.
    /// </summary>
    private StatusPageSummaryIncident[] Maintenances => (Summary?.ScheduledMaintenances ?? []).Where(maintenance => maintenance is not null).ToArray();

    /// <summary>
    /// Checks run in this order: disabled, not yet read, read failed, the page's own description,
    /// then a text built from the indicator. For example, a successful read with no description and
    /// indicator "minor" gives "Minor trouble".
    /// </summary>
    private string Headline => !statusPageService.IsEnabled ? "No status page" : read is null ? "Reading the status page…" : read.Error is not null ? "The status page didn't answer" : Summary?.Status?.Description ?? IndicatorText(Summary?.Status?.Indicator);

    /// <summary>
    /// Null until the first read, which hides the caption line. Otherwise it joins the page name
    /// and the read time with " · " and leaves out blank parts, so a page with no name shows only
    /// the "read at …" part.
    /// </summary>
    private string? Subline => read is null ? null : string.Join(" · ", new[] { Summary?.Page?.Name, $"read at {Time(read.At, "T")}" }.Where(part => !string.IsNullOrWhiteSpace(part)));

    /// <summary>
    /// The first case that matches wins. Any notice kind other than Outage or Maintenance falls
    /// through to "Partial outage", and a missing title reads "untitled".
    /// </summary>
    private string NoticeText => Notice switch
    {
        null => "Nothing: the app's users see no notice.",
        { Kind: StatusNoticeKind.Outage } => $"Outage: {Notice.Title ?? "untitled"}",
        { Kind: StatusNoticeKind.Maintenance } when Notice.InProgress => $"Maintenance under way: {Notice.Title ?? "untitled"}",
        { Kind: StatusNoticeKind.Maintenance } => $"Maintenance coming: {Notice.Title ?? "untitled"}",
        _ => $"Partial outage: {Notice.Title ?? "untitled"}"
    };

    /// <summary>
    /// Neutral while disabled or not yet read, the error colour after a failed read, and otherwise
    /// the colour of the overall indicator.
    /// </summary>
    private BitColor IndicatorColor => !statusPageService.IsEnabled || read is null ? BitColor.SecondaryForeground : read.Error is not null ? BitColor.Error : ColorOf(Summary?.Status?.Indicator);

    /// <summary>
    /// Maps the indicator without regard to case. Major, critical and any missing or unknown value
    /// all get ErrorBadge, while ColorOf gives that same unknown value a neutral colour.
    /// </summary>
    private string IndicatorIcon => !statusPageService.IsEnabled ? "Info" : read is null ? "Sync" : read.Error is not null ? "PlugDisconnected" : Summary?.Status?.Indicator?.ToLowerInvariant() switch
    {
        "none" => "CompletedSolid",
        "maintenance" => "Repair",
        "minor" => "Warning",
        _ => "ErrorBadge"
    };

    /// <summary>
    /// Compares in lower case, so "Minor" and "minor" match alike. It serves both the overall
    /// indicator and each incident's impact, which share these values.
    /// </summary>
    private static BitColor ColorOf(string? indicator) => indicator?.ToLowerInvariant() switch
    {
        "none" => BitColor.Success,
        "minor" => BitColor.Warning,
        "major" or "critical" => BitColor.Error,
        "maintenance" => BitColor.Info,
        _ => BitColor.SecondaryForeground
    };

    /// <summary>
    /// Used for the headline only when the page gives no description; an indicator that is null or
    /// not in this list reads "No overall status given".
    /// </summary>
    private static string IndicatorText(string? indicator) => indicator?.ToLowerInvariant() switch
    {
        "none" => "All systems operational",
        "minor" => "Minor trouble",
        "major" => "Major outage",
        "critical" => "Critical outage",
        "maintenance" => "Under maintenance",
        _ => "No overall status given"
    };

    /// <summary>
    /// An unrecognised status is shown as it stands in a neutral colour, so "foo" displays as "foo"
    /// and null as "Unknown".
    /// </summary>
    private static (BitColor Color, string Text) StateOf(string? componentStatus) => componentStatus?.ToLowerInvariant() switch
    {
        "operational" => (BitColor.Success, "Operational"),
        "degraded_performance" => (BitColor.Warning, "Degraded"),
        "partial_outage" => (BitColor.Warning, "Partial outage"),
        "major_outage" => (BitColor.Error, "Major outage"),
        "under_maintenance" => (BitColor.Info, "Maintenance"),
        _ => (BitColor.SecondaryForeground, componentStatus ?? "Unknown")
    };

    /// <summary>
    /// Picks the newest update by DisplayAt, falling back to CreatedAt. Null entries are skipped,
    /// and with no updates the result is null. A null date counts as earlier than any date, so
    /// updates without a date sort after dated ones.
    /// </summary>
    private static StatusPageSummaryUpdate? Latest(StatusPageSummaryIncident incident) => (incident.IncidentUpdates ?? [])
        .Where(update => update is not null)
        .OrderByDescending(update => update.DisplayAt ?? update.CreatedAt)
        .FirstOrDefault();

    /// <summary>
    /// Converts to the user's time zone before formatting with the current culture. The default "g"
    /// gives a short date and time, and the header passes "T" to show the time alone.
    /// </summary>
    private string Time(DateTimeOffset at, string format = "g") => TimeZoneService.ToLocalTime(at).ToString(format, CultureInfo.CurrentCulture);

    /// <summary>
    /// Returns null for a missing date so callers can put their own fallback text in its place.
    /// </summary>
    private string? Time(DateTimeOffset? at) => at is { } set ? Time(set) : null;

    //
    // Layout
    //

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Every sequence number in this component is a fixed literal and unique per call site,
        // even across the helper methods, so Blazor's diff can match frames between renders; code
        // that renders in a loop reuses its numbers on each pass.
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "panel");
        builder.AddAttribute(2, CssScope);
        builder.OpenComponent<BitStack>(3);
        builder.AddComponentParameter(4, "Gap", "1rem");
        builder.AddComponentParameter(5, "AutoHeight", true);
        builder.AddComponentParameter(6, "Padding", "1rem");
        // Child content is passed as a RenderFragment delegate, so RenderContent runs inside the
        // stack rather than here.
        builder.AddAttribute(7, "ChildContent", (RenderFragment)RenderContent);
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void RenderContent(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitStack>(8);
        builder.AddComponentParameter(9, "Horizontal", true);
        builder.AddComponentParameter(10, "AutoHeight", true);
        builder.AddComponentParameter(11, "VerticalAlign", (BitAlignment?)BitAlignment.Center);
        builder.AddComponentParameter(12, "Gap", "0.75rem");
        // The header row always renders, including when the status page is disabled.
        builder.AddAttribute(13, "ChildContent", (RenderFragment)RenderHeader);
        builder.CloseComponent();

        // With no status page, the panel explains why and returns early, so the address, notice
        // and lists never render.
        if (!statusPageService.IsEnabled)
        {
            builder.OpenComponent<BitText>(47);
            builder.AddComponentParameter(48, "Typography", (BitTypography?)BitTypography.Body2);
            builder.AddComponentParameter(49, "Color", (BitColor?)BitColor.SecondaryForeground);
            builder.AddComponentParameter(50, "Dir", (BitDir?)BitDir.Auto);
            builder.AddAttribute(51, "ChildContent", (RenderFragment)(content =>
                content.AddContent(52, "ClientCoreSettings.StatusPageSummaryUrl is empty, so the app reads no status page and shows its users no notice.")));
            builder.CloseComponent();
            return;
        }

        builder.OpenElement(53, "div");
        builder.AddAttribute(54, "class", "pairs");
        builder.AddAttribute(55, CssScope);
        builder.AddMarkupContent(56, "<div class=\"key\" " + CssScope + ">Address</div>");
        builder.OpenElement(57, "div");
        builder.AddAttribute(58, "class", "value address");
        builder.AddAttribute(59, "dir", "ltr");
        builder.AddAttribute(60, CssScope);
        builder.AddContent(61, statusPageService.SummaryUrl);
        builder.CloseElement();
        // The line telling what users see appears only after a successful read; after a failed
        // read the error block below takes its place.
        if (read is not null && read.Error is null)
        {
            builder.AddMarkupContent(62, "<div class=\"key\" " + CssScope + ">The app shows</div>");
            builder.OpenElement(63, "div");
            builder.AddAttribute(64, "class", "value");
            builder.AddAttribute(65, "dir", "auto");
            builder.AddAttribute(66, CssScope);
            builder.AddContent(67, NoticeText);
            builder.CloseElement();
        }
        builder.CloseElement();

        // The error text is set ltr because it is treated as raw diagnostic text rather than
        // prose.
        if (read?.Error is { } error)
        {
            builder.OpenElement(68, "div");
            builder.AddAttribute(69, "class", "error");
            builder.AddAttribute(70, "dir", "ltr");
            builder.AddAttribute(71, CssScope);
            builder.AddContent(72, error);
            builder.CloseElement();
        }

        // Rendered whenever any non-group component exists; an empty list leaves the section out
        // entirely instead of showing "None".
        if (Components.Length != 0)
        {
            RenderComponents(builder);
        }

        // Incidents and maintenance always render after a successful read, each showing "None"
        // when its list is empty.
        if (read is not null && read.Error is null)
        {
            RenderIncidents(builder);
            RenderMaintenances(builder);
        }
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenComponent<BitIcon>(14);
        builder.AddComponentParameter(15, "Size", (BitSize?)BitSize.Large);
        builder.AddComponentParameter(16, "Color", (BitColor?)IndicatorColor);
        builder.AddComponentParameter(17, "IconName", IndicatorIcon);
        // The extra class is applied only while Read is in flight.
        builder.AddComponentParameter(18, "Class", reading ? "indicator reading" : "indicator");
        builder.CloseComponent();

        builder.OpenComponent<BitStack>(20);
        builder.AddComponentParameter(21, "AutoHeight", true);
        builder.AddComponentParameter(22, "Gap", "0");
        builder.AddComponentParameter(23, "Class", "headline");
        builder.AddAttribute(24, "ChildContent", (RenderFragment)(headline =>
        {
            headline.OpenComponent<BitText>(25);
            headline.AddComponentParameter(26, "Typography", (BitTypography?)BitTypography.H6);
            headline.AddComponentParameter(27, "Dir", (BitDir?)BitDir.Auto);
            headline.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(29, Headline)));
            headline.CloseComponent();

            if (Subline is not null)
            {
                headline.OpenComponent<BitText>(30);
                headline.AddComponentParameter(31, "Typography", (BitTypography?)BitTypography.Caption1);
                headline.AddComponentParameter(32, "Color", (BitColor?)BitColor.SecondaryForeground);
                headline.AddComponentParameter(33, "Dir", (BitDir?)BitDir.Auto);
                headline.AddAttribute(34, "ChildContent", (RenderFragment)(content => content.AddContent(35, Subline)));
                headline.CloseComponent();
            }
        }));
        builder.CloseComponent();

        builder.OpenComponent<BitSpacer>(37);
        builder.CloseComponent();

        // No button when disabled, since Read would return at once.
        if (statusPageService.IsEnabled)
        {
            // With AutoLoading set, the button shows its loading state while the awaited handler
            // runs.
            builder.OpenComponent<BitButton>(38);
            builder.AddComponentParameter(39, "AutoLoading", true);
            builder.AddComponentParameter(40, "Class", "check-again");
            builder.AddComponentParameter(41, "Size", (BitSize?)BitSize.Small);
            builder.AddComponentParameter(42, "Variant", (BitVariant?)BitVariant.Outline);
            builder.AddComponentParameter(43, "IconName", "Refresh");
            // The click runs the same Read as initialisation, wrapped through WrapHandled.
            builder.AddComponentParameter(44, "OnClick", EventCallback.Factory.Create<bool>(this, WrapHandled(Read)));
            builder.AddAttribute(45, "ChildContent", (RenderFragment)(content => content.AddContent(46, "Check again")));
            builder.CloseComponent();
        }
    }

    private void RenderComponents(RenderTreeBuilder builder)
    {
        builder.OpenElement(73, "section");
        builder.AddAttribute(74, CssScope);
        // RenderSectionTitle uses numbers 75 to 79, which is why the list starts at 81.
        RenderSectionTitle(builder, 75, "Components");
        builder.OpenElement(81, "ul");
        builder.AddAttribute(82, "class", "rows");
        builder.AddAttribute(83, CssScope);
        foreach (var component in Components)
        {
            // The one state drives both the dot colour and the label, so they always agree.
            var (color, text) = StateOf(component.Status);

            builder.OpenElement(84, "li");
            builder.AddAttribute(85, "class", "row");
            builder.AddAttribute(86, CssScope);

            builder.OpenComponent<BitIcon>(87);
            builder.AddComponentParameter(88, "IconName", "CircleFill");
            builder.AddComponentParameter(89, "Size", (BitSize?)BitSize.Small);
            builder.AddComponentParameter(90, "Color", (BitColor?)color);
            builder.CloseComponent();

            builder.OpenComponent<BitText>(92);
            builder.AddComponentParameter(93, "Typography", (BitTypography?)BitTypography.Body2);
            builder.AddComponentParameter(94, "Class", "name");
            builder.AddComponentParameter(95, "Dir", (BitDir?)BitDir.Auto);
            builder.AddAttribute(96, "ChildContent", (RenderFragment)(content => content.AddContent(97, component.Name)));
            builder.CloseComponent();

            builder.OpenComponent<BitText>(99);
            builder.AddComponentParameter(100, "Typography", (BitTypography?)BitTypography.Caption1);
            builder.AddComponentParameter(101, "Color", (BitColor?)color);
            builder.AddAttribute(102, "ChildContent", (RenderFragment)(content => content.AddContent(103, text)));
            builder.CloseComponent();

            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderIncidents(RenderTreeBuilder builder)
    {
        builder.OpenElement(104, "section");
        builder.AddAttribute(105, CssScope);
        // Uses 106 to 110; RenderNone then takes 111 to 115, and the items start at 116.
        RenderSectionTitle(builder, 106, "Open incidents");
        if (Incidents.Length == 0)
        {
            RenderNone(builder, 111);
        }
        foreach (var incident in Incidents)
        {
            // Computed once per incident and shared by the status text, the body and the updated
            // time below.
            var latest = Latest(incident);

            builder.OpenElement(116, "div");
            builder.AddAttribute(117, "class", "item");
            builder.AddAttribute(118, CssScope);

            builder.OpenComponent<BitStack>(119);
            builder.AddComponentParameter(120, "Horizontal", true);
            builder.AddComponentParameter(121, "AutoHeight", true);
            builder.AddComponentParameter(122, "Wrap", true);
            builder.AddComponentParameter(123, "Gap", "0.5rem");
            builder.AddComponentParameter(124, "VerticalAlign", (BitAlignment?)BitAlignment.Center);
            builder.AddAttribute(125, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<BitIcon>(126);
                row.AddComponentParameter(127, "IconName", "CircleFill");
                row.AddComponentParameter(128, "Size", (BitSize?)BitSize.Small);
                row.AddComponentParameter(129, "Color", (BitColor?)ColorOf(incident.Impact));
                row.CloseComponent();

                row.OpenComponent<BitText>(131);
                row.AddComponentParameter(132, "Typography", (BitTypography?)BitTypography.Body2);
                row.AddComponentParameter(133, "Class", "name");
                row.AddComponentParameter(134, "Dir", (BitDir?)BitDir.Auto);
                row.AddAttribute(135, "ChildContent", (RenderFragment)(content => content.AddContent(136, incident.Name)));
                row.CloseComponent();

                row.OpenComponent<BitText>(138);
                row.AddComponentParameter(139, "Typography", (BitTypography?)BitTypography.Caption1);
                row.AddComponentParameter(140, "Color", (BitColor?)BitColor.SecondaryForeground);
                row.AddAttribute(141, "ChildContent", (RenderFragment)(content =>
                    content.AddContent(142, $"{incident.Impact ?? "no"} impact · {latest?.Status ?? incident.Status}")));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            // Copied to a local so the content lambda captures the value, and empty bodies render
            // nothing.
            var body = latest?.Body;
            if (!string.IsNullOrEmpty(body))
            {
                builder.OpenComponent<BitText>(143);
                builder.AddComponentParameter(144, "Typography", (BitTypography?)BitTypography.Body2);
                builder.AddComponentParameter(145, "Class", "update");
                builder.AddComponentParameter(146, "Dir", (BitDir?)BitDir.Auto);
                builder.AddAttribute(147, "ChildContent", (RenderFragment)(content => content.AddContent(148, body)));
                builder.CloseComponent();
            }

            builder.OpenComponent<BitText>(149);
            builder.AddComponentParameter(150, "Typography", (BitTypography?)BitTypography.Caption1);
            builder.AddComponentParameter(151, "Color", (BitColor?)BitColor.SecondaryForeground);
            builder.AddAttribute(152, "ChildContent", (RenderFragment)(content =>
                content.AddContent(153, "Started " + Time(incident.StartedAt ?? incident.CreatedAt)
                    + (latest is not null ? ", updated " + Time(latest.DisplayAt ?? latest.CreatedAt) : ""))));
            builder.CloseComponent();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void RenderMaintenances(RenderTreeBuilder builder)
    {
        builder.OpenElement(154, "section");
        builder.AddAttribute(155, CssScope);
        // Same layout as incidents: the title takes 156 to 160, "None" takes 161 to 165, and the
        // items start at 166.
        RenderSectionTitle(builder, 156, "Planned maintenance");
        if (Maintenances.Length == 0)
        {
            RenderNone(builder, 161);
        }
        foreach (var maintenance in Maintenances)
        {
            builder.OpenElement(166, "div");
            builder.AddAttribute(167, "class", "item");
            builder.AddAttribute(168, CssScope);

            builder.OpenComponent<BitStack>(169);
            builder.AddComponentParameter(170, "Horizontal", true);
            builder.AddComponentParameter(171, "AutoHeight", true);
            builder.AddComponentParameter(172, "Wrap", true);
            builder.AddComponentParameter(173, "Gap", "0.5rem");
            builder.AddComponentParameter(174, "VerticalAlign", (BitAlignment?)BitAlignment.Center);
            builder.AddAttribute(175, "ChildContent", (RenderFragment)(row =>
            {
                row.OpenComponent<BitIcon>(176);
                row.AddComponentParameter(177, "IconName", "Repair");
                row.AddComponentParameter(178, "Size", (BitSize?)BitSize.Small);
                row.AddComponentParameter(179, "Color", (BitColor?)BitColor.Info);
                row.CloseComponent();

                row.OpenComponent<BitText>(181);
                row.AddComponentParameter(182, "Typography", (BitTypography?)BitTypography.Body2);
                row.AddComponentParameter(183, "Class", "name");
                row.AddComponentParameter(184, "Dir", (BitDir?)BitDir.Auto);
                row.AddAttribute(185, "ChildContent", (RenderFragment)(content => content.AddContent(186, maintenance.Name)));
                row.CloseComponent();

                row.OpenComponent<BitText>(188);
                row.AddComponentParameter(189, "Typography", (BitTypography?)BitTypography.Caption1);
                row.AddComponentParameter(190, "Color", (BitColor?)BitColor.SecondaryForeground);
                row.AddAttribute(191, "ChildContent", (RenderFragment)(content => content.AddContent(192, maintenance.Status)));
                row.CloseComponent();
            }));
            builder.CloseComponent();

            builder.OpenComponent<BitText>(194);
            builder.AddComponentParameter(195, "Typography", (BitTypography?)BitTypography.Caption1);
            builder.AddComponentParameter(196, "Color", (BitColor?)BitColor.SecondaryForeground);
            builder.AddAttribute(197, "ChildContent", (RenderFragment)(content =>
                content.AddContent(198, Time(maintenance.ScheduledFor) + " – " + (Time(maintenance.ScheduledUntil) ?? "open-ended"))));
            builder.CloseComponent();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Uses sequence through sequence + 4, so each caller must leave five numbers free after the
    /// one it passes.
    /// </summary>
    private static void RenderSectionTitle(RenderTreeBuilder builder, int sequence, string title)
    {
        builder.OpenComponent<BitText>(sequence);
        builder.AddComponentParameter(sequence + 1, "Typography", (BitTypography?)BitTypography.Subtitle2);
        builder.AddComponentParameter(sequence + 2, "Class", "section-title");
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 4, title)));
        builder.CloseComponent();
    }

    /// <summary>
    /// Also uses five consecutive sequence numbers starting at the one passed in.
    /// </summary>
    private static void RenderNone(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenComponent<BitText>(sequence);
        builder.AddComponentParameter(sequence + 1, "Typography", (BitTypography?)BitTypography.Body2);
        builder.AddComponentParameter(sequence + 2, "Color", (BitColor?)BitColor.SecondaryForeground);
        builder.AddAttribute(sequence + 3, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 4, "None")));
        builder.CloseComponent();
    }
}
