/*
 * Drives the exam pages. On the first parameter set it loads exam terms and campuses together,
 * picks a default term and campus, and loads that term's schedule; after that, the term and campus
 * selects reload the schedule. The schedule, seating and admit-card keys share the datesheet view,
 * while marks and results have their own views. Marks entry loads one exam's roster, copies its
 * marks into markEdits, lets the inputs edit that copy and posts it back, while results loads
 * analytics for the selected term. The busy flag and status message are shared by all views, and
 * the render tree is built by hand with fixed sequence numbers.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Markup and handlers of the exam workspaces: the datesheet, halls and seating, admit cards, marks
/// entry and results. Each workspace reads the term and campus chosen at the top.
/// </summary>
public partial class ExamOperations : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    [Inject] private IJSRuntime JS { get; set; } = default!;

    /// <summary>
    /// Stays false until the first initialization pass ends, including when that pass stops early
    /// or catches a load error, so the Loading panel then gives way.
    /// </summary>
    private bool loaded;
    private IReadOnlyCollection<ExamTermResponse> terms = [];
    private IReadOnlyCollection<CampusResponse> campuses = [];
    private IReadOnlyCollection<ExamScheduleResponse> schedule = [];
    /// <summary>
    /// Edited theory and practical marks, keyed by StudentId. LoadRosterAsync seeds one entry per
    /// roster student, the mark inputs replace entries, and SaveMarksAsync reads them back.
    /// </summary>
    private readonly Dictionary<long, (decimal? Theory, decimal? Practical)> markEdits = [];

    /// <summary>
    /// The known workspace keys; a key not listed here renders the does-not-exist panel.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> Titles = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["schedule"] = "Datesheet",
        ["seating"] = "Halls & Seating",
        ["admit-cards"] = "Admit Cards",
        ["marks"] = "Marks Entry",
        ["results"] = "Results & Analytics"
    };

    /// <summary>
    /// Trimmed and lowercased once here, so the Titles lookup, the access route and the view switch
    /// all see the same key; " Marks " becomes "marks".
    /// </summary>
    private string WorkspaceKey => (Workspace ?? string.Empty).Trim().ToLowerInvariant();
    private string Title => Titles.TryGetValue(WorkspaceKey, out var title) ? title : "Exam Operations";
    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// Access is checked against the route rebuilt from the key, such as "/exams/manage/results".
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/exams/manage/" + WorkspaceKey, ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// The datesheet after the subject and teacher filters, in date and start-time order.
    /// </summary>
    private IEnumerable<ExamScheduleResponse> Datesheet => schedule
        .Where(row => (datesheetSubjectFilterId <= 0 || row.SubjectId == datesheetSubjectFilterId)
            && (datesheetTeacherFilterId <= 0 || row.TeacherStaffId == datesheetTeacherFilterId))
        .OrderBy(row => row.ExamDate ?? DateTime.MaxValue).ThenBy(row => row.StartTime);

    /// <summary>
    /// Runs on every parameter change, such as moving between workspaces, so the per-view results
    /// are cleared before the initialized guard.
    /// </summary>
    protected override async Task OnParametersSetAsync()
    {
        // Another workspace keeps the term and campus but starts without a roster or analytics.
        markRoster = null;
        analytics = null;
        statusMessage = null;
        // Everything after this runs once per component instance. Later workspace changes reuse
        // the loaded terms, campuses and schedule.
        if (initialized) return;
        initialized = true;
        await ApiClient.InitializeAsync();
        // Users who are not signed in, or have no access, skip all API calls. Setting loaded lets
        // the render show the matching panel instead of Loading.
        if (!IsReady || !HasAccess)
        {
            loaded = true;
            return;
        }

        try
        {
            // Both requests start before either is awaited, so they run at the same time; awaiting
            // the finished tasks afterwards only reads their results.
            var termTask = ApiClient.GetExamTermsAsync(null);
            var campusTask = ApiClient.GetCampusesAsync();
            await Task.WhenAll(termTask, campusTask);
            terms = await termTask;
            campuses = await campusTask;
            // Defaults to the first term returned, or 0 when there is none, which
            // LoadScheduleAsync treats as nothing to load. A campus is preselected only when
            // exactly one exists; otherwise 0 means all campuses.
            selectedTermId = terms.FirstOrDefault()?.ExamTermId ?? 0;
            scheduleCampusId = campuses.Count == 1 ? campuses.First().CampusId : 0;
            await LoadScheduleAsync();
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException)
        {
            // Only these three exception types become a message; any other exception propagates
            // out of this method.
            statusMessage = "Exam data could not be loaded. " + ex.Message;
        }
        // Also set after a caught failure, so the page still renders the filters and the error
        // message.
        loaded = true;
    }

    /// <summary>
    /// Records which term the schedule belongs to, then fetches it. A zero campus, grade or section
    /// id is sent as null, meaning no filter, and a zero term skips the call and leaves the
    /// schedule empty.
    /// </summary>
    private async Task LoadScheduleAsync()
    {
        scheduleTermId = selectedTermId;
        schedule = selectedTermId > 0
            ? await ApiClient.GetExamScheduleAsync(selectedTermId, scheduleCampusId > 0 ? scheduleCampusId : null, scheduleGradeId > 0 ? scheduleGradeId : null, scheduleSectionId > 0 ? scheduleSectionId : null)
            : [];
        // The previous exam choice may not exist in the new schedule, so the marks select goes
        // back to "Select exam".
        selectedExamId = 0;
    }

    private async Task OnFilterChangedAsync()
    {
        // The datesheet shows its loading panel while isBusy is set; the finally clears the flag
        // however the load ends.
        isBusy = true;
        try
        {
            await LoadScheduleAsync();
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException)
        {
            statusMessage = "The datesheet could not be loaded. " + ex.Message;
        }
        finally
        {
            isBusy = false;
        }
    }

    private async Task LoadRosterAsync(long examId)
    {
        // Clears the previous roster, edits and message first. Choosing "Select exam" (value 0)
        // therefore leaves an empty marks view, and a failed load does not leave the previous
        // exam's rows on screen.
        selectedExamId = examId;
        markRoster = null;
        markEdits.Clear();
        statusMessage = null;
        if (examId <= 0) return;
        try
        {
            markRoster = await ApiClient.GetExamMarkRosterAsync(examId);
            // Copies each student's stored marks, so the inputs start from saved values and the
            // save request can index every roster student.
            foreach (var student in markRoster.Students) markEdits[student.StudentId] = (student.TheoryMarks, student.PracticalMarks);
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException)
        {
            statusMessage = ex.Message;
        }
    }

    private async Task SaveMarksAsync()
    {
        // Needs a loaded roster, and the isBusy check drops repeat clicks while a save is in
        // flight.
        if (markRoster is null || isBusy) return;
        // SubjectId comes from the schedule row of the roster's exam; if that row is no longer in
        // the schedule, 0 is sent.
        var exam = schedule.FirstOrDefault(row => row.ExamId == markRoster.ExamId);
        isBusy = true;
        try
        {
            // Sends every roster student, not only the edited ones, pairing the current markEdits
            // values with the remarks as loaded.
            var request = new SaveExamMarksRequest(markRoster.ExamId, exam?.SubjectId ?? 0, null,
                markRoster.Students.Select(student => new ExamMarkInput(student.StudentId, markEdits[student.StudentId].Theory, markEdits[student.StudentId].Practical, student.Remarks)).ToArray());
            var (response, message) = await ApiClient.SaveExamMarksWithStatusAsync(markRoster.ExamId, request);
            // Prefers the server response's message, then the message returned with the status,
            // then a fixed failure text.
            statusMessage = response?.Message ?? message ?? "The marks could not be saved.";
        }
        finally
        {
            // Cleared in finally, so the Save button re-enables however the call ends.
            isBusy = false;
        }
    }

    private async Task LoadAnalyticsAsync()
    {
        // Clears the previous figures first; with no term selected it stops there, and the results
        // view shows only the button.
        analytics = null;
        statusMessage = null;
        if (selectedTermId <= 0) return;
        try
        {
            analytics = await ApiClient.GetExamAnalyticsAsync(selectedTermId);
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException or System.Text.Json.JsonException)
        {
            statusMessage = ex.Message;
        }
    }

    private async Task PrintAsync()
    {
        // Switches the datesheet to its print-mode class and asks for a re-render before calling
        // the browser's window.print. The flag is cleared once that call returns, and the event
        // callback's re-render after the handler restores the screen layout.
        isDatesheetPrintMode = true;
        StateHasChanged();
        await JS.InvokeVoidAsync("print");
        isDatesheetPrintMode = false;
    }

    /// <summary>
    /// Reads the value with the invariant culture and returns null for empty or non-numeric text,
    /// which clears that mark: "45.5" gives 45.5 and "" gives null.
    /// </summary>
    private static decimal? ParseMarks(object? value) =>
        decimal.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Number, CultureInfo.InvariantCulture, out var marks) ? marks : null;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sequence numbers are fixed literals, and each helper uses its own range, so Blazor's
        // diff can match elements between renders. They must stay constant per call site and never
        // be computed.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, Title)));
        builder.CloseComponent();
        builder.OpenElement(3, "main");
        builder.AddAttribute(4, "class", "exam-operations");
        builder.OpenElement(5, "header");
        builder.AddAttribute(6, "class", "page-head screen-only");
        builder.AddMarkupContent(7, "<span>Exams</span>");
        builder.OpenElement(8, "h1");
        builder.AddContent(9, Title);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenComponent<ExamModuleTabs>(10);
        builder.CloseComponent();

        // Panels are checked in order: first load unfinished, not signed in, no access, unknown
        // key. Only past all four are the filters and a view rendered.
        if (!loaded)
        {
            builder.AddMarkupContent(11, "<section class=\"state-panel\">Loading exam workspace...</section>");
        }
        else if (!IsReady)
        {
            builder.AddMarkupContent(12, "<section class=\"state-panel\">Sign in from Home to use the exam workspaces.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(13, "<section class=\"state-panel\">You do not have access to this exam workspace.</section>");
        }
        else if (!Titles.ContainsKey(WorkspaceKey))
        {
            builder.AddMarkupContent(14, "<section class=\"state-panel\">This exam workspace does not exist.</section>");
        }
        else
        {
            BuildFilters(builder);
            // The status line sits above every view, so load and save messages from any workspace
            // appear here.
            if (!string.IsNullOrWhiteSpace(statusMessage))
            {
                builder.OpenElement(40, "div");
                builder.AddAttribute(41, "class", "status-message");
                builder.AddAttribute(42, "role", "status");
                builder.AddContent(43, statusMessage);
                builder.CloseElement();
            }

            // schedule, seating and admit-cards all reach the default arm and share the datesheet
            // view.
            switch (WorkspaceKey)
            {
                case "marks":
                    BuildMarks(builder);
                    break;
                case "results":
                    BuildResults(builder);
                    break;
                default:
                    BuildDatesheet(builder);
                    break;
            }
        }
        builder.CloseElement();
    }

    private void BuildFilters(RenderTreeBuilder builder)
    {
        // Holds the term and campus selects used by all views; each writes its parsed id and
        // reloads the schedule.
        builder.OpenElement(20, "section");
        builder.AddAttribute(21, "class", "filters screen-only");
        builder.OpenElement(22, "label");
        builder.AddContent(23, "Exam term ");
        builder.OpenElement(24, "select");
        builder.AddAttribute(25, "value", BindConverter.FormatValue(selectedTermId));
        builder.AddAttribute(26, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async args =>
        {
            // A value that does not parse becomes 0, the same as the placeholder option.
            selectedTermId = long.TryParse(Convert.ToString(args.Value), out var id) ? id : 0;
            // The schedule reloads first; only the results view then also refreshes its analytics
            // for the new term.
            await OnFilterChangedAsync();
            if (WorkspaceKey == "results") await LoadAnalyticsAsync();
        }));
        builder.AddMarkupContent(27, "<option value=\"0\">Select term</option>");
        foreach (var term in terms)
        {
            builder.OpenElement(28, "option");
            builder.AddAttribute(29, "value", term.ExamTermId);
            builder.AddContent(30, term.TermName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(31, "label");
        builder.AddContent(32, "Campus ");
        builder.OpenElement(33, "select");
        builder.AddAttribute(34, "value", BindConverter.FormatValue(scheduleCampusId));
        builder.AddAttribute(35, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, async args =>
        {
            // Campus changes reload only the schedule. Analytics are requested by term alone, so
            // they are not refreshed here.
            scheduleCampusId = long.TryParse(Convert.ToString(args.Value), out var id) ? id : 0;
            await OnFilterChangedAsync();
        }));
        builder.AddMarkupContent(36, "<option value=\"0\">All campuses</option>");
        foreach (var campus in campuses)
        {
            builder.OpenElement(37, "option");
            builder.AddAttribute(38, "value", campus.CampusId);
            builder.AddContent(39, campus.CampusName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// The datesheet serves the schedule, seating and admit-card workspaces: each lists the term's
    /// papers, and prints them.
    /// </summary>
    private void BuildDatesheet(RenderTreeBuilder builder)
    {
        builder.OpenElement(50, "section");
        builder.AddAttribute(51, "class", isDatesheetPrintMode ? "datesheet print-mode" : "datesheet");
        builder.OpenElement(52, "div");
        builder.AddAttribute(53, "class", "actions screen-only");
        builder.OpenElement(54, "label");
        builder.AddContent(55, "Subject ");
        builder.OpenElement(56, "select");
        builder.AddAttribute(57, "value", BindConverter.FormatValue(datesheetSubjectFilterId));
        // CreateBinder writes the converted value straight into the filter field. Unlike term and
        // campus, these filters only narrow the loaded schedule through Datesheet, with no reload.
        builder.AddAttribute(58, "onchange", EventCallback.Factory.CreateBinder(this, value => datesheetSubjectFilterId = value, datesheetSubjectFilterId));
        builder.AddMarkupContent(59, "<option value=\"0\">All subjects</option>");
        // Options come from the whole loaded schedule, one per distinct non-null subject, so a
        // subject stays offered even when the teacher filter hides its rows.
        foreach (var subject in schedule.Where(row => row.SubjectId is not null).DistinctBy(row => row.SubjectId))
        {
            builder.OpenElement(60, "option");
            builder.AddAttribute(61, "value", subject.SubjectId);
            builder.AddContent(62, subject.SubjectName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(63, "label");
        builder.AddContent(64, "Teacher ");
        builder.OpenElement(65, "select");
        builder.AddAttribute(66, "value", BindConverter.FormatValue(datesheetTeacherFilterId));
        builder.AddAttribute(67, "onchange", EventCallback.Factory.CreateBinder(this, value => datesheetTeacherFilterId = value, datesheetTeacherFilterId));
        builder.AddMarkupContent(68, "<option value=\"0\">All teachers</option>");
        foreach (var teacher in schedule.Where(row => row.TeacherStaffId is not null).DistinctBy(row => row.TeacherStaffId))
        {
            builder.OpenElement(69, "option");
            builder.AddAttribute(70, "value", teacher.TeacherStaffId);
            builder.AddContent(71, teacher.TeacherName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(72, "button");
        builder.AddAttribute(73, "type", "button");
        builder.AddAttribute(74, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PrintAsync));
        builder.AddMarkupContent(75, "<i class=\"bi bi-printer\"></i> Print");
        builder.CloseElement();
        builder.CloseElement();

        // While a term or campus reload is running, the loading panel replaces the table.
        if (isBusy)
        {
            builder.AddMarkupContent(76, "<div class=\"state-panel\">Loading datesheet...</div>");
        }
        else if (!Datesheet.Any())
        {
            // Shown both when the term has no schedule and when the subject and teacher filters
            // exclude every row.
            builder.AddMarkupContent(77, "<div class=\"state-panel\">No exams are scheduled for the selected term and campus.</div>");
        }
        else
        {
            builder.OpenElement(78, "table");
            builder.AddMarkupContent(79, "<thead><tr><th>Date</th><th>Time</th><th>Grade / Section</th><th>Subject</th><th>Teacher</th><th>Max marks</th><th>Students</th><th>Status</th></tr></thead>");
            builder.OpenElement(80, "tbody");
            foreach (var row in Datesheet)
            {
                builder.OpenElement(81, "tr");
                builder.OpenElement(82, "td");
                // Undated exams show "Not dated" and, through DateTime.MaxValue in Datesheet's
                // ordering, sort after all dated ones.
                builder.AddContent(83, row.ExamDate?.ToString("dd MMM yyyy") ?? "Not dated");
                builder.CloseElement();
                builder.OpenElement(84, "td");
                // The escaped colon is a literal in the custom format, giving for example "09:00 -
                // 11:30"; a row with no start time shows a dash.
                builder.AddContent(85, row.StartTime is null ? "-" : $"{row.StartTime:hh\\:mm} - {row.EndTime:hh\\:mm}");
                builder.CloseElement();
                builder.OpenElement(86, "td");
                builder.AddContent(87, row.GradeName + (row.SectionName is null ? string.Empty : " " + row.SectionName));
                builder.CloseElement();
                builder.OpenElement(88, "td");
                builder.AddContent(89, row.SubjectName ?? row.ExamName);
                builder.CloseElement();
                builder.OpenElement(90, "td");
                builder.AddContent(91, row.TeacherName ?? "-");
                builder.CloseElement();
                builder.OpenElement(92, "td");
                // "0.##" drops trailing zeros, so 100 shows "100" and 37.5 shows "37.5".
                builder.AddContent(93, row.MaxMarks.ToString("0.##"));
                builder.CloseElement();
                builder.OpenElement(94, "td");
                builder.AddContent(95, row.RegisteredStudents);
                builder.CloseElement();
                builder.OpenElement(96, "td");
                // Published takes precedence over the stored Status text.
                builder.AddContent(97, row.IsPublished ? "Published" : row.Status);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildMarks(RenderTreeBuilder builder)
    {
        builder.OpenElement(100, "section");
        builder.AddAttribute(101, "class", "marks-entry");
        builder.OpenElement(102, "label");
        builder.AddContent(103, "Exam ");
        builder.OpenElement(104, "select");
        builder.AddAttribute(105, "value", BindConverter.FormatValue(selectedExamId));
        // The list follows Datesheet, so subject and teacher filters chosen in the datesheet view
        // also narrow it. Choosing an exam loads its roster.
        builder.AddAttribute(106, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args =>
            LoadRosterAsync(long.TryParse(Convert.ToString(args.Value), out var id) ? id : 0)));
        builder.AddMarkupContent(107, "<option value=\"0\">Select exam</option>");
        foreach (var exam in Datesheet)
        {
            builder.OpenElement(108, "option");
            builder.AddAttribute(109, "value", exam.ExamId);
            builder.AddContent(110, $"{exam.GradeName} {exam.SectionName} - {exam.SubjectName ?? exam.ExamName}");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // The table appears only after a roster loads; a reset or failed load leaves just the
        // select.
        if (markRoster is not null)
        {
            builder.OpenElement(111, "table");
            builder.AddMarkupContent(112, "<thead><tr><th>Code</th><th>Student</th><th>Roll</th><th>Theory</th><th>Practical</th><th>Total</th><th>Grade</th></tr></thead>");
            builder.OpenElement(113, "tbody");
            foreach (var student in markRoster.Students)
            {
                // Copied to a local so each row's handlers capture that row's id.
                var studentId = student.StudentId;
                builder.OpenElement(114, "tr");
                builder.OpenElement(115, "td");
                builder.AddContent(116, student.StudentCode);
                builder.CloseElement();
                builder.OpenElement(117, "td");
                builder.AddContent(118, student.StudentName);
                builder.CloseElement();
                builder.OpenElement(119, "td");
                builder.AddContent(120, student.RollNumber ?? "-");
                builder.CloseElement();
                builder.OpenElement(121, "td");
                builder.OpenElement(122, "input");
                builder.AddAttribute(123, "type", "number");
                // Inputs show markEdits rather than the roster, so unsaved edits survive
                // re-renders until the roster is reloaded.
                builder.AddAttribute(124, "value", markEdits[studentId].Theory?.ToString(CultureInfo.InvariantCulture));
                // Replaces the tuple and keeps the practical mark; an emptied or unparsable input
                // stores null.
                builder.AddAttribute(125, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => markEdits[studentId] = (ParseMarks(args.Value), markEdits[studentId].Practical)));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(126, "td");
                builder.OpenElement(127, "input");
                builder.AddAttribute(128, "type", "number");
                builder.AddAttribute(129, "value", markEdits[studentId].Practical?.ToString(CultureInfo.InvariantCulture));
                builder.AddAttribute(130, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, args => markEdits[studentId] = (markEdits[studentId].Theory, ParseMarks(args.Value))));
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(131, "td");
                // Total and grade come from the roster as loaded and do not change with unsaved
                // edits.
                builder.AddContent(132, student.TotalMarks?.ToString("0.##") ?? "-");
                builder.CloseElement();
                builder.OpenElement(133, "td");
                builder.AddContent(134, student.GradeName ?? "-");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(135, "button");
            builder.AddAttribute(136, "type", "button");
            // Disabled while a save runs; SaveMarksAsync checks isBusy as well.
            builder.AddAttribute(137, "disabled", isBusy);
            builder.AddAttribute(138, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveMarksAsync));
            builder.AddContent(139, isBusy ? "Saving..." : "Save marks");
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    private void BuildResults(RenderTreeBuilder builder)
    {
        builder.OpenElement(150, "section");
        builder.AddAttribute(151, "class", "results");
        builder.OpenElement(152, "button");
        builder.AddAttribute(153, "type", "button");
        // Analytics load only from this button, or from a term change while on results, and not on
        // entering the view.
        builder.AddAttribute(154, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAnalyticsAsync));
        builder.AddContent(155, "Load results");
        builder.CloseElement();
        if (analytics is not null)
        {
            builder.OpenElement(156, "dl");
            // Counts show as integers and percentages to one decimal, all in invariant culture;
            // 66.67 shows as "66.7".
            foreach (var (label, value) in new[]
            {
                ("Students", analytics.Students.ToString(CultureInfo.InvariantCulture)),
                ("Passed", analytics.Passed.ToString(CultureInfo.InvariantCulture)),
                ("Failed", analytics.Failed.ToString(CultureInfo.InvariantCulture)),
                ("Pass %", analytics.PassPercent.ToString("0.#", CultureInfo.InvariantCulture)),
                ("Average %", analytics.AveragePercent.ToString("0.#", CultureInfo.InvariantCulture)),
                ("Highest %", analytics.HighestPercent.ToString("0.#", CultureInfo.InvariantCulture)),
                ("Lowest %", analytics.LowestPercent.ToString("0.#", CultureInfo.InvariantCulture))
            })
            {
                builder.OpenElement(157, "dt");
                builder.AddContent(158, label);
                builder.CloseElement();
                builder.OpenElement(159, "dd");
                builder.AddContent(160, value);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
}
