/*
 * Renders the attendance report page by building its Blazor render tree in code, and loads its
 * data through the injected API client. After the first render, the page initializes the client
 * session. If the user is signed in and allowed on the route, it fetches the campus list and then
 * the first report. After that, the Apply button runs the same loader, LoadReportAsync. The loader
 * validates the date range and stores the result in the report and errorMessage fields, which
 * BuildResults reads. The selected campus and the campus of the loaded report are kept apart, so
 * column layout follows the data actually shown.
 */
using BelbeTro.Web.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System.Globalization;
using System.Net.Http;
using System.Net.Http.Json;

namespace BelbeTro.Web.Client.Pages;

[Route("/attendance/records")]
public class Attendance : ComponentBase
{
    /// <summary>
    /// Set once the setup in OnAfterRenderAsync has started, so that setup runs only once.
    /// </summary>
    private bool initialized;
    private bool loading;
    /// <summary>
    /// Bound to the campus select, where 0 means all campuses. Changing it does not reload anything
    /// until Apply is clicked.
    /// </summary>
    private long selectedCampusId;
    /// <summary>
    /// The campus id the current report was requested with. BuildMatrix reads it so that a changed
    /// but unapplied selection does not add or remove the campus column.
    /// </summary>
    private long reportCampusId;
    private string? errorMessage;
    /// <summary>
    /// Both dates start at today, so the first automatic load covers a single day.
    /// </summary>
    private DateTime startDate = DateTime.Today;
    private DateTime endDate = DateTime.Today;
    private AttendanceCrosstabResponse? report;
    /// <summary>
    /// Stays empty until OnAfterRenderAsync loads the options, so the select first shows only the
    /// "All campuses" entry.
    /// </summary>
    private IReadOnlyCollection<CampusOption> campusOptions = Array.Empty<CampusOption>();

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// Checks the same path as the Route attribute; Session may be null, in which case null roles
    /// are passed through.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/attendance/records", ApiClient.Session?.Roles);

    /// <summary>
    /// Shows one date when both ends fall on the same day, otherwise "start - end". No culture is
    /// passed, so month names follow the current culture.
    /// </summary>
    private string PeriodLabel =>
        startDate.Date == endDate.Date
            ? startDate.ToString("dd MMM yyyy")
            : $"{startDate:dd MMM yyyy} - {endDate:dd MMM yyyy}";

    /// <summary>
    /// Each helper runs inside its own region, so it can number its frames from 0 without clashing
    /// with the sequence numbers used here.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Attendance Position")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "attendance-position-page");

        builder.OpenRegion(4);
        BuildHeader(builder);
        builder.CloseRegion();

        builder.OpenComponent<AttendanceModuleTabs>(5);
        builder.CloseComponent();

        // Authentication is checked before access, because HasAccess reads roles from the session.
        if (!IsReady)
        {
            builder.AddMarkupContent(6, "<section class=\"state-panel\"><p>Sign in from Home to use this module.</p></section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(7, "<section class=\"state-panel\"><p>You do not have access to Attendance.</p></section>");
        }
        else
        {
            builder.OpenRegion(8);
            BuildFilters(builder);
            builder.CloseRegion();

            builder.OpenRegion(9);
            BuildResults(builder);
            builder.CloseRegion();
        }

        builder.CloseElement();
    }

    private static void BuildHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "page-head");
        builder.AddMarkupContent(2, "<div><span>Attendance</span><h1>Campus Attendance Position</h1><p>Compare attendance totals by grade and section for the selected date range.</p></div>");
        builder.OpenComponent<NavLink>(3);
        builder.AddComponentParameter(4, "class", "entry-link");
        builder.AddComponentParameter(5, "href", "/attendance/entry");
        builder.AddAttribute(6, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(0, "<i class=\"bi bi-check2-square\"></i> Mark attendance")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    private void BuildFilters(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "filter-band");
        builder.AddAttribute(2, "aria-label", "Attendance report filters");

        builder.OpenElement(3, "label");
        builder.AddContent(4, "Campus");
        builder.OpenElement(5, "select");
        // The select binds a long: FormatValue writes the current id, and the binder parses the
        // chosen option value back into selectedCampusId.
        builder.AddAttribute(6, "value", BindConverter.FormatValue(selectedCampusId));
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => selectedCampusId = value, selectedCampusId));
        // Marks "value" as the attribute the binder updates, so the rendered value stays in step
        // with what the user picked.
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(8, "option");
        // The "0" option parses to campus id 0, which the loader sends as all campuses.
        builder.AddAttribute(9, "value", "0");
        builder.AddContent(10, "All campuses");
        builder.CloseElement();
        foreach (var campus in campusOptions)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", campus.Id);
            builder.AddContent(13, campus.Name);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenRegion(14);
        BuildDateField(builder, "From date", startDate, value => startDate = value);
        builder.CloseRegion();

        builder.OpenRegion(15);
        BuildDateField(builder, "To date", endDate, value => endDate = value);
        builder.CloseRegion();

        builder.OpenElement(16, "button");
        builder.AddAttribute(17, "class", "apply-button");
        // Because the callback targets this component, Blazor re-renders when the handler yields
        // and again when it finishes. The first render shows the loading state; the second shows
        // the result.
        builder.AddAttribute(18, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadReportAsync));
        // Disabling the button while loading keeps the button from starting a second request.
        builder.AddAttribute(19, "disabled", loading);
        builder.AddMarkupContent(20, "<i class=\"bi bi-funnel\"></i>");
        builder.OpenElement(21, "span");
        builder.AddContent(22, loading ? "Loading..." : "Apply");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Formats and parses with yyyy-MM-dd in the invariant culture, the format an HTML date input
    /// uses for its value. The setter writes the chosen date back to the matching field.
    /// </summary>
    private void BuildDateField(RenderTreeBuilder builder, string label, DateTime value, Action<DateTime> setter)
    {
        builder.OpenElement(0, "label");
        builder.AddContent(1, label);
        builder.OpenElement(2, "input");
        builder.AddAttribute(3, "type", "date");
        builder.AddAttribute(4, "value", BindConverter.FormatValue(value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.AddAttribute(5, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, "yyyy-MM-dd", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildResults(RenderTreeBuilder builder)
    {
        // Order of precedence is error, then loading, then empty, then data. Any error hides the
        // table even when an earlier report is still held.
        if (!string.IsNullOrWhiteSpace(errorMessage))
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "message error-message");
            builder.AddMarkupContent(2, "<i class=\"bi bi-exclamation-circle\"></i> ");
            builder.AddContent(3, errorMessage);
            builder.CloseElement();
        }
        else if (loading)
        {
            builder.AddMarkupContent(4, "<section class=\"state-panel loading\"><span></span><p>Loading attendance position...</p></section>");
        }
        else if (report is null || report.Rows.Count == 0)
        {
            builder.AddMarkupContent(5, "<section class=\"state-panel\"><i class=\"bi bi-calendar-x\"></i><p>No active grade sections were found for this campus.</p></section>");
        }
        else
        {
            builder.OpenRegion(6);
            BuildSummary(builder, report);
            builder.CloseRegion();

            builder.OpenRegion(7);
            BuildMatrix(builder, report);
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// The totals are summed across all rows of the report passed in, and the period label comes
    /// from the current date fields.
    /// </summary>
    private void BuildSummary(RenderTreeBuilder builder, AttendanceCrosstabResponse report)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "summary-strip");
        builder.AddAttribute(2, "aria-label", "Attendance report summary");

        builder.OpenRegion(3);
        BuildSummaryItem(builder, "Period", PeriodLabel);
        builder.CloseRegion();

        builder.OpenRegion(4);
        BuildSummaryItem(builder, "Grade sections", report.Rows.Count);
        builder.CloseRegion();

        builder.OpenRegion(5);
        BuildSummaryItem(builder, "Active students", report.Rows.Sum(row => row.ActiveStudents));
        builder.CloseRegion();

        builder.OpenRegion(6);
        BuildSummaryItem(builder, "Attendance records", report.Rows.Sum(row => row.Recorded));
        builder.CloseRegion();

        builder.CloseElement();
    }

    /// <summary>
    /// AddContent takes the value as an object, so strings and numbers share this one helper.
    /// </summary>
    private static void BuildSummaryItem(RenderTreeBuilder builder, string label, object value)
    {
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "span");
        builder.AddContent(2, label);
        builder.CloseElement();
        builder.OpenElement(3, "strong");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void BuildMatrix(RenderTreeBuilder builder, AttendanceCrosstabResponse report)
    {
        // The campus column appears only when the report was requested for all campuses (id 0).
        var showCampus = reportCampusId == 0;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "matrix-panel");
        builder.AddMarkupContent(2, "<header><div><span>Crosstab</span><h2>Grade and section attendance</h2></div><p>Counts include the latest saved status for each student and date.</p></header>");
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "matrix-scroll");
        builder.OpenElement(5, "table");

        builder.OpenElement(6, "thead");
        builder.OpenElement(7, "tr");
        if (showCampus)
        {
            builder.AddMarkupContent(8, "<th class=\"campus-column\">Campus</th>");
        }
        builder.AddMarkupContent(9, "<th class=\"grade-column\">Grade</th>");
        builder.AddMarkupContent(10, "<th class=\"section-column\">Section</th>");
        builder.AddMarkupContent(11, "<th class=\"number-column\">Students</th>");
        // StatusColumns sets the order of the status headers. Body rows and footer totals loop
        // over the same list, so the columns line up.
        foreach (var status in report.StatusColumns)
        {
            builder.OpenElement(12, "th");
            builder.AddAttribute(13, "class", "status-heading " + StatusClass(status));
            builder.AddMarkupContent(14, "<span class=\"status-dot\"></span>");
            builder.AddContent(15, status);
            builder.CloseElement();
        }
        builder.AddMarkupContent(16, "<th class=\"number-column\">Recorded</th>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(17, "tbody");
        foreach (var row in report.Rows)
        {
            builder.OpenElement(18, "tr");
            if (showCampus)
            {
                builder.OpenElement(19, "td");
                builder.AddAttribute(20, "class", "campus-column");
                builder.OpenElement(21, "strong");
                builder.AddContent(22, row.CampusName);
                builder.CloseElement();
                builder.CloseElement();
            }

            builder.OpenElement(23, "td");
            builder.AddAttribute(24, "class", "grade-column");
            builder.OpenElement(25, "strong");
            builder.AddContent(26, row.GradeName);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(27, "td");
            builder.AddAttribute(28, "class", "section-column");
            builder.AddContent(29, row.SectionName);
            builder.CloseElement();

            builder.OpenElement(30, "td");
            builder.AddAttribute(31, "class", "number-cell");
            builder.AddContent(32, row.ActiveStudents);
            builder.CloseElement();

            foreach (var status in report.StatusColumns)
            {
                // Statuses missing from a row count as 0 and get the "zero" class.
                var count = StatusCount(row, status);
                builder.OpenElement(33, "td");
                builder.AddAttribute(34, "class", "number-cell status-cell " + StatusClass(status) + " " + (count == 0 ? "zero" : string.Empty));
                builder.AddContent(35, count);
                builder.CloseElement();
            }

            builder.OpenElement(36, "td");
            builder.AddAttribute(37, "class", "number-cell recorded-cell");
            builder.AddContent(38, row.Recorded);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(39, "tfoot");
        builder.OpenElement(40, "tr");
        builder.OpenElement(41, "th");
        // The "Total" label spans the name columns: Campus, Grade and Section makes 3, or Grade
        // and Section alone makes 2. Students and the counts then line up under their headers.
        builder.AddAttribute(42, "colspan", showCampus ? 3 : 2);
        builder.AddContent(43, "Total");
        builder.CloseElement();

        builder.OpenElement(44, "th");
        builder.AddAttribute(45, "class", "number-cell");
        builder.AddContent(46, report.Rows.Sum(row => row.ActiveStudents));
        builder.CloseElement();

        foreach (var status in report.StatusColumns)
        {
            builder.OpenElement(47, "th");
            builder.AddAttribute(48, "class", "number-cell");
            // Each status total is summed again through StatusCount, so missing statuses add 0
            // here as well.
            builder.AddContent(49, report.Rows.Sum(row => StatusCount(row, status)));
            builder.CloseElement();
        }

        builder.OpenElement(50, "th");
        builder.AddAttribute(51, "class", "number-cell");
        builder.AddContent(52, report.Rows.Sum(row => row.Recorded));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Setup runs only on the first render; the initialized flag repeats that guard.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        // The session must be initialized before IsReady and HasAccess are read, since both depend
        // on it.
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            var options = await ApiClient.GetAttendanceMarkingOptionsAsync();
            // Marking options can repeat a campus. CampusOption is a record with value equality,
            // so grouping on it keeps one entry per id and name pair, sorted by name.
            campusOptions = options
                .GroupBy(option => new CampusOption(option.CampusId, option.CampusName))
                .Select(group => group.Key)
                .OrderBy(campus => campus.Name)
                .ToArray();
            await LoadReportAsync();
        }

        // Changes made after a render are not shown automatically, so a render is requested here,
        // even when the user is not signed in.
        StateHasChanged();
    }

    private async Task LoadReportAsync()
    {
        // Clears any earlier message first, so a valid request is not hidden by an old error.
        errorMessage = null;
        if (endDate.Date < startDate.Date)
        {
            errorMessage = "To date cannot be before from date.";
            return;
        }

        // The check is on the day difference, so dates 366 days apart pass (367 calendar days
        // inclusive), and 367 apart fail.
        if ((endDate.Date - startDate.Date).Days > 366)
        {
            errorMessage = "Select a date range of 367 days or fewer.";
            return;
        }

        loading = true;
        try
        {
            // The campus is copied before the await, so reportCampusId records the campus that was
            // requested even if the select changes while the request runs.
            var campusId = selectedCampusId;
            report = await ApiClient.GetAttendanceCrosstabAsync(
                campusId,
                DateOnly.FromDateTime(startDate),
                DateOnly.FromDateTime(endDate));
            // Set even when the result is null; in that case the error branch hides the table
            // anyway.
            reportCampusId = campusId;

            if (report is null)
            {
                errorMessage = "Attendance position could not be loaded.";
            }
        }
        catch
        {
            errorMessage = "Attendance position could not be loaded. Please try again.";
        }
        finally
        {
            // Reset in finally, so the button is re-enabled whether the load succeeds, returns
            // null or throws.
            loading = false;
        }
    }

    /// <summary>
    /// Matches status names ignoring case and takes the first match. For example, "present" in a
    /// row matches the column "Present", and no match gives 0.
    /// </summary>
    private static int StatusCount(AttendanceCrosstabRowResponse row, string status) =>
        row.Statuses.FirstOrDefault(item => item.Status.Equals(status, StringComparison.OrdinalIgnoreCase))?.Count ?? 0;

    /// <summary>
    /// Trims and lowercases before matching, so " Sick " maps to "status-sick". Any status not in
    /// the list falls back to "status-other".
    /// </summary>
    private static string StatusClass(string status) => status.Trim().ToLowerInvariant() switch
    {
        "present" => "status-present",
        "sick" => "status-sick",
        "absent" => "status-absent",
        "casual" => "status-casual",
        "work" => "status-work",
        _ => "status-other"
    };

    /// <summary>
    /// Value equality on Id and Name is what lets the GroupBy in OnAfterRenderAsync remove
    /// duplicate campuses.
    /// </summary>
    private sealed record CampusOption(long Id, string Name);
}
