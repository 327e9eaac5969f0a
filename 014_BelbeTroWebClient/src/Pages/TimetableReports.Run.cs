/*
 * Loads the lookup lists once after the first render, picks a default year and campus, and fetches
 * the slots for that pair. The user then opens a report, sets its filters and runs it.
 * RunReportAsync checks the required filters, fetches the slots again only when campus or year has
 * changed, narrows them with FilterRows and shapes them with BuildRows. The outcome is stored as
 * one ReportResult, which the print and Excel export actions read. Filter fields such as campusId,
 * sectionId and selectedReport are shared by all these steps.
 */
using System.Globalization;
using System.Net;
using System.Text;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Loading, parameters, running and export. Year and campus go to the server's report data route;
/// every other filter, and the projection into rows, is applied here.
/// </summary>
public partial class TimetableReports : ComponentBase
{
    /// <summary>
    /// Supplies the session, roles and every data load; IsReady, HasAccess and RunBy all read from
    /// it.
    /// </summary>
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Starts true so the page shows loading until first-render setup ends; it is cleared even when
    /// access is denied or loading fails.
    /// </summary>
    private bool isLoading = true;
    private string searchText = string.Empty;
    private string roomName = string.Empty;
    private string publication = string.Empty;
    /// <summary>
    /// Minimum-periods value; OpenParameters resets it for each report, falling back to 1.
    /// </summary>
    private decimal threshold = 1;
    /// <summary>
    /// Campus and year of the slots now held in sourceRows; null until the first load.
    /// RunReportAsync compares it with the current selection to decide whether to fetch again.
    /// </summary>
    private (long CampusId, long AcademicYearId)? loadedScope;
    /// <summary>
    /// Every slot for the loaded scope, unfiltered; RoomOptions, PeriodOptions and each run start
    /// from it.
    /// </summary>
    private IReadOnlyCollection<TimetableReportRowResponse> sourceRows = [];
    private IReadOnlyCollection<AcademicYearResponse> AcademicYearOptions = [];
    private IReadOnlyCollection<CampusResponse> CampusOptions = [];
    private IReadOnlyCollection<GradeLevelResponse> GradeOptions = [];
    private IReadOnlyCollection<SectionResponse> sections = [];
    private IReadOnlyCollection<StaffMemberResponse> staff = [];
    private IReadOnlyCollection<SubjectResponse> SubjectOptions = [];

    /// <summary>
    /// Ids 1 to 7 named by DayName, so 1 gives Monday and 7 gives Sunday.
    /// </summary>
    private static readonly IReadOnlyCollection<LovOption> DayOptions =
        Enumerable.Range(1, 7).Select(day => new LovOption(day, DayName(day))).ToArray();

    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// Passes null roles and permissions when there is no session.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/timetable/reports", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    /// <summary>
    /// Falls back to a fixed label when there is no session or it has no display name.
    /// </summary>
    private string RunBy => ApiClient.Session?.DisplayName ?? "BelbeTros365 User";

    /// <summary>
    /// A blank or whitespace search lists all reports; otherwise a case-insensitive substring match
    /// on name, category or description keeps a report.
    /// </summary>
    private IEnumerable<ReportDefinition> FilteredReports => string.IsNullOrWhiteSpace(searchText)
        ? Reports
        : Reports.Where(report => report.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)
            || report.Category.Contains(searchText, StringComparison.OrdinalIgnoreCase)
            || report.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// A campusId of 0 or less allows any campus, but the grade must equal gradeLevelId exactly.
    /// </summary>
    private IEnumerable<SectionResponse> SectionOptions => sections
        .Where(section => (campusId <= 0 || section.CampusId == campusId) && section.GradeLevelId == gradeLevelId)
        .OrderBy(section => section.SectionName);

    /// <summary>
    /// Only active teaching staff, with the same "0 means any campus" rule as sections.
    /// </summary>
    private IEnumerable<StaffMemberResponse> TeacherOptions => staff
        .Where(member => member.IsTeachingStaff && (campusId <= 0 || member.CampusId == campusId))
        .OrderBy(member => member.StaffName);

    /// <summary>
    /// Rooms and periods come from the slots loaded for the chosen campus and year.
    /// </summary>
    private IEnumerable<string> RoomOptions => sourceRows.Select(row => row.RoomName).OfType<string>()
        .Where(room => !string.IsNullOrWhiteSpace(room)).Distinct(StringComparer.OrdinalIgnoreCase).Order();

    /// <summary>
    /// Distinct period numbers from the loaded slots, in ascending order.
    /// </summary>
    private IEnumerable<int> PeriodOptions => sourceRows.Select(row => row.PeriodNumber).Distinct().Order();

    /// <summary>
    /// The firstRender and initialized checks make this body run once. ApiClient is initialized
    /// before IsReady is read, because authentication is only known after that call.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized) return;
        initialized = true;
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            try
            {
                // All six requests start before any await so they run at the same time; after
                // WhenAll the later awaits only read finished results. If one fails, awaiting
                // WhenAll throws, and the catch below handles it when its type is listed.
                var yearTask = ApiClient.GetAcademicYearsAsync();
                var campusTask = ApiClient.GetCampusesAsync();
                var gradeTask = ApiClient.GetGradeLevelsAsync();
                var sectionTask = ApiClient.GetSectionsAsync();
                var staffTask = ApiClient.GetStaffMembersAsync();
                var subjectTask = ApiClient.GetSubjectsAsync();
                await Task.WhenAll(yearTask, campusTask, gradeTask, sectionTask, staffTask, subjectTask);
                AcademicYearOptions = await yearTask;
                // Inactive campuses, grades, sections, staff and subjects are dropped; grades are
                // ordered by SortOrder for display.
                CampusOptions = (await campusTask).Where(campus => campus.IsActive).ToArray();
                GradeOptions = (await gradeTask).Where(grade => grade.IsActive).OrderBy(grade => grade.SortOrder).ToArray();
                sections = (await sectionTask).Where(section => section.IsActive).ToArray();
                staff = (await staffTask).Where(member => member.IsActive).ToArray();
                SubjectOptions = (await subjectTask).Where(subject => subject.IsActive).ToArray();
                // Prefers the current year, then the first year in the list, then 0. Example:
                // years with ids 5 and 6 where 6 is current give 6.
                academicYearId = AcademicYearOptions.FirstOrDefault(year => year.IsCurrent)?.AcademicYearId ?? AcademicYearOptions.FirstOrDefault()?.AcademicYearId ?? 0;
                // A campus is chosen for the user only when exactly one is active; otherwise 0
                // makes them pick one.
                campusId = CampusOptions.Count == 1 ? CampusOptions.First().CampusId : 0;
                // Slots load up front only when both values are set; otherwise the first run loads
                // them.
                if (academicYearId > 0 && campusId > 0) await LoadRowsAsync();
            }
            catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException)
            {
                parameterError = "Timetable reporting data could not be loaded. " + ex.Message;
            }
        }

        // OnAfterRenderAsync does not re-render by itself, so StateHasChanged is needed to show
        // the loaded lists or the error.
        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// loadedScope is set only after the fetch returns, so a failed fetch leaves the old rows and
    /// scope, and the next run tries again.
    /// </summary>
    private async Task LoadRowsAsync()
    {
        sourceRows = await ApiClient.GetTimetableReportRowsAsync(campusId, academicYearId);
        loadedScope = (campusId, academicYearId);
    }

    /// <summary>
    /// Every bit of kind must be set in the report's flags; false when no report is open.
    /// </summary>
    private bool Uses(ParameterKind kind) => selectedReport is not null && (selectedReport.Parameters & kind) == kind;

    /// <summary>
    /// Opening a report keeps the other filter values from earlier reports; only threshold and the
    /// error are reset.
    /// </summary>
    private void OpenParameters(ReportDefinition definition)
    {
        selectedReport = definition;
        parameterError = null;
        threshold = definition.DefaultThreshold > 0 ? definition.DefaultThreshold : 1;
    }

    private void CloseParameters()
    {
        selectedReport = null;
        parameterError = null;
    }

    /// <summary>
    /// Section, teacher and room depend on the campus, so they are cleared; grade, day and the
    /// other filters stay.
    /// </summary>
    private void OnCampusChanged()
    {
        sectionId = 0;
        staffId = 0;
        roomName = string.Empty;
    }

    /// <summary>
    /// Sections are listed per grade, so a grade change clears the section.
    /// </summary>
    private void OnGradeChanged() => sectionId = 0;

    /// <summary>
    /// Lists the labels of every flag set on the report, in enum value order; three get friendly
    /// names and the rest use the enum name, e.g. Year, Day and Teacher give "Academic year, Day,
    /// Teacher".
    /// </summary>
    private static string ParameterSummary(ReportDefinition definition)
    {
        var names = Enum.GetValues<ParameterKind>()
            .Where(kind => kind != ParameterKind.None && (definition.Parameters & kind) == kind)
            .Select(kind => kind switch
            {
                ParameterKind.Year => "Academic year",
                ParameterKind.Day => "Day",
                ParameterKind.Threshold => "Minimum periods",
                _ => kind.ToString()
            });
        return string.Join(", ", names);
    }

    /// <summary>
    /// Returns the message for the first missing required filter, or null when the run may go on.
    /// </summary>
    private string? ValidateParameters(ReportDefinition definition)
    {
        // Year and campus are checked for every report, before the report's own required filter.
        if (academicYearId <= 0) return "Select an academic year.";
        if (campusId <= 0) return "Select a campus.";
        // A report names at most one required filter; None, or a required filter that has a value,
        // returns null.
        return definition.Required switch
        {
            RequiredParameter.Section when sectionId <= 0 => "Select a grade and section for this report.",
            RequiredParameter.Teacher when staffId <= 0 => "Select a teacher for this report.",
            RequiredParameter.Room when string.IsNullOrWhiteSpace(roomName) => "Select a room for this report.",
            _ => null
        };
    }

    /// <summary>
    /// Returns at once when no report is open or a run is in progress, so repeated clicks do not
    /// start a second run. A validation message leaves the parameter sheet open.
    /// </summary>
    private async Task RunReportAsync()
    {
        if (selectedReport is null || isRunning) return;
        var definition = selectedReport;
        parameterError = ValidateParameters(definition);
        if (parameterError is not null) return;

        isRunning = true;
        try
        {
            // Comparing the nullable tuple with the selection is true while loadedScope is null,
            // so the first run always loads.
            if (loadedScope != (campusId, academicYearId)) await LoadRowsAsync();
            // Filtering comes before projection, so summaries and conflict checks only see the
            // filtered slots.
            var rows = BuildRows(definition, FilterRows(sourceRows, definition));
            // The note counts every loaded slot, not the filtered ones: 240 slots loaded and
            // filtered down to 12 rows still reads 240. RunAt is local time.
            result = new ReportResult(definition, rows, SelectedParameters(definition), DateTime.Now,
                $"{sourceRows.Count} timetable slots read for the selected campus and academic year.");
            // The sheet closes only on success; on a caught error it stays open and shows
            // parameterError.
            selectedReport = null;
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException)
        {
            parameterError = "The report could not be run. " + ex.Message;
        }
        finally
        {
            // Runs on every exit path, so an uncaught exception does not leave the page stuck as
            // running.
            isRunning = false;
        }
    }

    /// <summary>
    /// Applies each filter the report allows. A filter at its "all" value (0 or empty) keeps every row.
    /// </summary>
    private IEnumerable<TimetableReportRowResponse> FilterRows(IEnumerable<TimetableReportRowResponse> rows, ReportDefinition definition)
    {
        // Same full-flag test as Uses, but on the given definition rather than selectedReport.
        bool Allowed(ParameterKind kind) => (definition.Parameters & kind) == kind;
        // Each clause passes when the report does not offer that filter, when the filter is at its
        // "all" value, or when the row matches. Room matching ignores case. Any non-blank
        // publication other than "Published" keeps unpublished rows: "Draft" keeps rows where
        // IsPublished is false.
        return rows.Where(row =>
            (!Allowed(ParameterKind.Grade) || gradeLevelId <= 0 || row.GradeLevelId == gradeLevelId)
            && (!Allowed(ParameterKind.Section) || sectionId <= 0 || row.SectionId == sectionId)
            && (!Allowed(ParameterKind.Day) || dayOfWeek <= 0 || row.DayOfWeek == dayOfWeek)
            && (!Allowed(ParameterKind.Teacher) || staffId <= 0 || row.StaffId == staffId)
            && (!Allowed(ParameterKind.Subject) || subjectId <= 0 || row.SubjectId == subjectId)
            && (!Allowed(ParameterKind.Room) || string.IsNullOrWhiteSpace(roomName) || string.Equals(row.RoomName, roomName, StringComparison.OrdinalIgnoreCase))
            && (!Allowed(ParameterKind.Period) || periodNumber <= 0 || row.PeriodNumber == periodNumber)
            && (!Allowed(ParameterKind.Publication) || string.IsNullOrWhiteSpace(publication) || row.IsPublished == (publication == "Published")));
    }

    /// <summary>
    /// Picks the row shape from the report's Projection; any value not listed falls to
    /// ConsecutiveRows. Only the detail and timetable shapes also use the report key.
    /// </summary>
    private IReadOnlyCollection<ReportRow> BuildRows(ReportDefinition definition, IEnumerable<TimetableReportRowResponse> rows) => definition.Projection switch
    {
        Projection.Detail => DetailRows(definition.Key, rows),
        Projection.Timetable => TimetableRows(definition.Key, rows),
        Projection.Teacher => TeacherSummaryRows(rows),
        Projection.TeacherDay => TeacherDayRows(rows),
        Projection.Designation => DesignationRows(rows),
        Projection.Room => RoomSummaryRows(rows),
        Projection.Subject => SubjectSummaryRows(rows),
        Projection.SectionSubject => SectionSubjectRows(rows),
        Projection.Period => PeriodSummaryRows(rows),
        Projection.Day => DaySummaryRows(rows),
        Projection.Grade => GradeSummaryRows(rows),
        Projection.Publication => PublicationRows(rows),
        Projection.TeacherConflict => ExactConflictRows(rows, ConflictTarget.Teacher),
        Projection.RoomConflict => ExactConflictRows(rows, ConflictTarget.Room),
        Projection.SectionConflict => ExactConflictRows(rows, ConflictTarget.Section),
        Projection.TimeOverlap => TimeOverlapRows(rows),
        Projection.TeacherMovement => TeacherMovementRows(rows),
        Projection.RoomTransition => RoomTransitionRows(rows),
        _ => ConsecutiveRows(rows)
    };

    /// <summary>
    /// One row per slot. The key picks the slots a detail report is about; the others list every slot
    /// in scope.
    /// </summary>
    private static IReadOnlyCollection<ReportRow> DetailRows(string key, IEnumerable<TimetableReportRowResponse> rows)
    {
        // The key picks a subset and an unknown key keeps all slots. "missing-teacher" and
        // "missing-room" only count slots that have a subject, so a slot with neither subject nor
        // teacher appears under "missing-subject" and "unassigned".
        var selected = key switch
        {
            "published" => rows.Where(row => row.IsPublished),
            "invalid-duration" => rows.Where(row => row.EndTime <= row.StartTime),
            "unassigned" => rows.Where(row => row.SubjectId is null || row.StaffId is null),
            "missing-subject" => rows.Where(row => row.SubjectId is null),
            "missing-teacher" => rows.Where(row => row.SubjectId is not null && row.StaffId is null),
            "missing-room" => rows.Where(row => row.SubjectId is not null && string.IsNullOrWhiteSpace(row.RoomName)),
            "practical-room" => rows.Where(row => row.IsPractical),
            _ => rows
        };
        // Sorted by grade, section, day and period. Each row adds 1 to the total, so the footer
        // equals the slot count.
        return selected.OrderBy(row => row.GradeName).ThenBy(row => row.SectionName).ThenBy(row => row.DayOfWeek).ThenBy(row => row.PeriodNumber)
            .Select(row => new ReportRow(
            [
                Text(row.GradeName), Text(row.SectionName ?? "All sections"), Text(DayName(row.DayOfWeek)), Number(row.PeriodNumber),
                Text(FormatTime(row.StartTime)), Text(FormatTime(row.EndTime)), Text(row.SubjectName ?? "Unassigned"),
                Text(row.StaffName ?? "Unassigned"), Text(row.RoomName ?? "-"), Status(row.IsPublished ? "Published" : "Draft")
            ], 1M)).ToArray();
    }

    /// <summary>
    /// One row per timetable. A slot counts as assigned when it has both a subject and a teacher.
    /// </summary>
    private IReadOnlyCollection<ReportRow> TimetableRows(string key, IEnumerable<TimetableReportRowResponse> rows)
    {
        // Names come from the current selection, with "-" when the id is not in the lists.
        var yearName = AcademicYearOptions.FirstOrDefault(year => year.AcademicYearId == academicYearId)?.YearName ?? "-";
        var campusName = CampusOptions.FirstOrDefault(campus => campus.CampusId == campusId)?.CampusName ?? "-";
        // One group per timetable. Name, grade, section and publish state are read from the
        // group's first slot; Assigned needs both a subject and a teacher.
        var groups = rows.GroupBy(row => row.TimetableId)
            .Select(group => (First: group.First(), Slots: group.Count(), Assigned: group.Count(row => row.SubjectId is not null && row.StaffId is not null)));
        // "incomplete" keeps timetables with any slot lacking subject or teacher; "unpublished"
        // reads the first slot's state.
        groups = key switch
        {
            "incomplete" => groups.Where(group => group.Assigned < group.Slots),
            "unpublished" => groups.Where(group => !group.First.IsPublished),
            _ => groups
        };
        // Math.Max guards the division, though a GroupBy group always has at least one slot.
        // Example: 30 slots with 27 assigned give 90%. The row adds its slot count to the total.
        return groups.OrderBy(group => group.First.GradeName).ThenBy(group => group.First.SectionName)
            .Select(group => new ReportRow(
            [
                Text(group.First.TimetableName), Text(yearName), Text(campusName), Text(group.First.GradeName),
                Text(group.First.SectionName ?? "All sections"), Status(group.First.IsPublished ? "Published" : "Draft"),
                Number(group.Slots), Number(group.Assigned), Percent(group.Assigned * 100M / Math.Max(1, group.Slots))
            ], group.Slots)).ToArray();
    }

    /// <summary>
    /// The filters the report used, as shown on the sheet and in the export.
    /// </summary>
    private IReadOnlyCollection<ReportParameter> SelectedParameters(ReportDefinition definition)
    {
        bool Allowed(ParameterKind kind) => (definition.Parameters & kind) == kind;
        // Year and campus are always listed. Each other filter appears only when the report offers
        // it, and an id not found in its list shows the "All ..." label.
        List<ReportParameter> parameters =
        [
            new("Academic year", AcademicYearOptions.FirstOrDefault(year => year.AcademicYearId == academicYearId)?.YearName ?? "-"),
            new("Campus", CampusOptions.FirstOrDefault(campus => campus.CampusId == campusId)?.CampusName ?? "-")
        ];
        if (Allowed(ParameterKind.Grade)) parameters.Add(new("Grade", GradeOptions.FirstOrDefault(grade => grade.GradeLevelId == gradeLevelId)?.GradeName ?? "All grades"));
        if (Allowed(ParameterKind.Section)) parameters.Add(new("Section", sections.FirstOrDefault(section => section.SectionId == sectionId)?.SectionName ?? "All sections"));
        if (Allowed(ParameterKind.Day)) parameters.Add(new("Day", dayOfWeek > 0 ? DayName(dayOfWeek) : "All days"));
        if (Allowed(ParameterKind.Teacher)) parameters.Add(new("Teacher", staff.FirstOrDefault(member => member.StaffId == staffId)?.StaffName ?? "All teachers"));
        if (Allowed(ParameterKind.Subject)) parameters.Add(new("Subject", SubjectOptions.FirstOrDefault(subject => subject.SubjectId == subjectId)?.SubjectName ?? "All subjects"));
        if (Allowed(ParameterKind.Room)) parameters.Add(new("Room", string.IsNullOrWhiteSpace(roomName) ? "All rooms" : roomName));
        if (Allowed(ParameterKind.Period)) parameters.Add(new("Period", periodNumber > 0 ? "Period " + periodNumber : "All periods"));
        if (Allowed(ParameterKind.Publication)) parameters.Add(new("Publication state", string.IsNullOrWhiteSpace(publication) ? "All states" : publication));
        // Invariant "0.##" format, so 1.5 shows as "1.5" and 2 as "2" whatever the browser
        // culture.
        if (Allowed(ParameterKind.Threshold)) parameters.Add(new("Minimum periods", threshold.ToString("0.##", CultureInfo.InvariantCulture)));
        return parameters;
    }

    /// <summary>
    /// Calls the browser's window.print for the whole page.
    /// </summary>
    private async Task PrintAsync() => await JS.InvokeVoidAsync("print");

    private async Task ExportToExcelAsync()
    {
        if (result is null) return;
        var html = BuildExcelHtml(result);
        // The file name joins the report key and the run time as yyyyMMdd-HHmm. The HTML is
        // encoded as UTF-8, then Base64, and passed to the page's download helper with the Excel
        // MIME type.
        await JS.InvokeVoidAsync("belbeTroFiles.download", $"timetable-{result.Definition.Key}-{result.RunAt:yyyyMMdd-HHmm}.xls", "application/vnd.ms-excel", Convert.ToBase64String(Encoding.UTF8.GetBytes(html)));
    }

    /// <summary>
    /// The export is an HTML table saved as .xls: title, parameters, header, rows and, where the
    /// report shows one, the total. Every text is HTML-encoded so it cannot break the markup.
    /// </summary>
    private static string BuildExcelHtml(ReportResult report)
    {
        // The charset meta tag makes Excel read the UTF-8 bytes correctly.
        var html = new StringBuilder("<html><head><meta charset='utf-8'></head><body><h1>").Append(E(report.Definition.Name)).Append("</h1>");
        foreach (var parameter in report.Parameters) html.Append("<p>").Append(E(parameter.Label)).Append(": ").Append(E(parameter.Value)).Append("</p>");
        html.Append("<table border='1'><tr>");
        foreach (var column in report.Definition.Columns) html.Append("<th>").Append(E(column)).Append("</th>");
        html.Append("</tr>");
        foreach (var row in report.Rows)
        {
            html.Append("<tr>");
            // Numeric cells are right-aligned so figures line up in Excel.
            foreach (var cell in row.Cells) html.Append(cell.IsNumeric ? "<td align='right'>" : "<td>").Append(E(cell.Value)).Append("</td>");
            html.Append("</tr>");
        }
        if (report.Definition.ShowTotal && report.Rows.Count > 0)
        {
            // The label spans every column but the last, and the total sits in the last column: 10
            // columns give colspan 9. It is skipped when there are no rows.
            html.Append("<tr><th colspan='").Append(report.Definition.Columns.Count - 1).Append("'>Total periods</th><th>")
                .Append(report.Total.ToString("0.##", CultureInfo.InvariantCulture)).Append("</th></tr>");
        }
        return html.Append("</table></body></html>").ToString();
    }

    private static string E(string value) => WebUtility.HtmlEncode(value);

    /// <summary>
    /// Builds a ReportDefinition with no total, no required filter and a default threshold of 0
    /// unless the caller sets them.
    /// </summary>
    private static ReportDefinition R(string key, string name, string category, string description, string hint, string icon, Projection projection, IReadOnlyCollection<string> columns, ParameterKind parameters, bool showTotal = false, RequiredParameter required = RequiredParameter.None, decimal defaultThreshold = 0) =>
        new(key, name, category, description, hint, icon, projection, columns, parameters, showTotal, required, defaultThreshold);

    /// <summary>
    /// A null text shows as "-".
    /// </summary>
    private static ReportCell Text(string? value) => new(value ?? "-", false);
    /// <summary>
    /// Invariant "0.##" drops trailing zeros: 2.50 becomes "2.5".
    /// </summary>
    private static ReportCell Number(decimal value) => new(value.ToString("0.##", CultureInfo.InvariantCulture), true);
    /// <summary>
    /// One decimal place: 66.666 becomes "66.7%".
    /// </summary>
    private static ReportCell Percent(decimal value) => new(value.ToString("0.#", CultureInfo.InvariantCulture) + "%", true);
    private static ReportCell Status(string value) => new(value, false);

    /// <summary>
    /// Length of a slot in hours; a slot whose end is not after its start counts as zero.
    /// </summary>
    private static decimal DurationHours(TimetableReportRowResponse row) => row.EndTime > row.StartTime ? (decimal)(row.EndTime - row.StartTime).TotalHours : 0M;

    /// <summary>
    /// Days are numbered 1 (Monday) to 7 (Sunday), as the timetable slots store them.
    /// </summary>
    private static string DayName(int dayOfWeek) => dayOfWeek is >= 1 and <= 7
        ? CultureInfo.InvariantCulture.DateTimeFormat.GetDayName((DayOfWeek)(dayOfWeek % 7))
        : "Day " + dayOfWeek;

    /// <summary>
    /// Shows the time of day on a 12-hour clock with AM/PM in invariant culture: 13:30 becomes
    /// "01:30 PM".
    /// </summary>
    private static string FormatTime(TimeSpan time) => DateTime.Today.Add(time).ToString("hh:mm tt", CultureInfo.InvariantCulture);

    /// <summary>
    /// Total is the sum of the rows' totals, shown in the footer of reports that ask for it.
    /// </summary>
    private sealed record ReportResult(
        ReportDefinition Definition,
        IReadOnlyCollection<ReportRow> Rows,
        IReadOnlyCollection<ReportParameter> Parameters,
        DateTime RunAt,
        string SourceNote)
    {
        /// <summary>
        /// Sum of each row's Total, so detail reports count slots and timetable reports add their
        /// slot counts.
        /// </summary>
        public decimal Total => Rows.Sum(row => row.Total);
    }

    /// <summary>
    /// Total is what the row adds to the report total: one per slot, or the group's period count.
    /// </summary>
    private sealed record ReportRow(IReadOnlyCollection<ReportCell> Cells, decimal Total);

    private sealed record ReportCell(string Value, bool IsNumeric);

    private sealed record ReportParameter(string Label, string Value);

    /// <summary>
    /// An id and display name pair, as built for DayOptions.
    /// </summary>
    private sealed record LovOption(long Id, string Name);
}
