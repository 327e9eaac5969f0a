/*
 * Builds the Marks Grading page by hand with a render tree. The user picks an academic year, a
 * campus and a grading scheme, edits a list of percentage grade bands, and saves them. On the
 * first render, OnAfterRenderAsync initializes the API client. If the user is signed in and has
 * access, LoadAsync fetches four lookup lists in parallel, chooses a current scheme and fills the
 * editable rows. Changes to the selects pass through BuildSelect's binder into OnScopeChanged or
 * OnSchemeChanged, and both reload the rows. SaveAsync validates the rows, creates a scheme when
 * none is selected, replaces that scheme's bands and reloads. The render methods only read the
 * scope ids and the rows list, and the handlers only write them.
 */
using System.Globalization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/exams/grading")]
public class ExamGradeSettings : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to each element and written into every raw markup string, so
    /// styles keyed on that attribute also reach markup that the builder inserts verbatim.
    /// </summary>
    private const string CssScope = "b-w3n9880z5k";

    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Set on the first after-render pass so that the client initialization and data load run once
    /// per component instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Starts true so the first paint shows the loading panel until LoadAsync, or the no-access
    /// path in OnAfterRenderAsync, clears it.
    /// </summary>
    private bool isLoading = true;
    private bool isSaving;
    private string schemeName = "Standard";
    private string? statusMessage;
    /// <summary>
    /// Zero means nothing is chosen for the year, campus and scheme ids. It matches the value "0"
    /// of the leading option that BuildSelect emits.
    /// </summary>
    private long academicYearId;
    private long campusId;
    private long selectedSchemeId;
    /// <summary>
    /// The working copy that the grid edits. Binders mutate the GradeRow objects in place, so the
    /// loaders clear and refill this list rather than replacing it.
    /// </summary>
    private readonly List<GradeRow> rows = [];
    private IReadOnlyCollection<MasterDataOptionResponse> academicYearOptions = Array.Empty<MasterDataOptionResponse>();
    private IReadOnlyCollection<MasterDataOptionResponse> campusOptions = Array.Empty<MasterDataOptionResponse>();
    private IReadOnlyCollection<ExamGradeSchemeResponse> gradeSchemes = Array.Empty<ExamGradeSchemeResponse>();
    private IReadOnlyCollection<ExamGradeScaleResponse> gradeScales = Array.Empty<ExamGradeScaleResponse>();
    private bool IsReady => ApiClient.IsAuthenticated;
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/exams/grading", ApiClient.Session?.Roles);
    /// <summary>
    /// True when the scheme select sits on its "Create new scheme" option. This shows the name
    /// input and makes SaveAsync create a scheme first.
    /// </summary>
    private bool creatingNew => selectedSchemeId <= 0;
    /// <summary>
    /// A year of 0 disables the year filter. A campus of 0 shows every campus, and a scheme with a
    /// null campus always passes the campus test. For example, with campusId 5, schemes for campus
    /// 5 and campus-less schemes are listed.
    /// </summary>
    private IEnumerable<ExamGradeSchemeResponse> FilteredSchemes => gradeSchemes.Where(scheme =>
        (academicYearId <= 0 || scheme.AcademicYearId == academicYearId) &&
        (campusId <= 0 || scheme.CampusId is null || scheme.CampusId == campusId));

    /// <summary>
    /// The branches use distinct sequence numbers 6, 7 and 8, so the diff treats each message as a
    /// different frame. They are checked in order: not signed in, then no access, then still
    /// loading.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Marks Grading")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "grading-shell");
        builder.AddAttribute(4, CssScope);
        BuildHeader(builder, 5);
        if (!IsReady)
        {
            builder.AddMarkupContent(6, $"<section class=\"panel\" {CssScope}><p {CssScope}>Sign in from Home to set the grading scale.</p></section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(7, $"<section class=\"panel\" {CssScope}><p {CssScope}>You do not have access to Exam Management.</p></section>");
        }
        else if (isLoading)
        {
            builder.AddMarkupContent(8, $"<section class=\"panel status-panel\" {CssScope}><span class=\"spinner\" {CssScope}></span><p {CssScope}>Loading grading scale...</p></section>");
        }
        else
        {
            builder.OpenComponent<ExamModuleTabs>(9);
            builder.CloseComponent();
            BuildScopeBar(builder, 10);
            builder.OpenComponent<ActionableStatus>(11);
            builder.AddComponentParameter(12, "Message", statusMessage);
            builder.CloseComponent();
            BuildScaleCard(builder, 13);
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Each helper receives a single sequence number and opens a region, so its inner numbers can
    /// restart at 0 without clashing with the caller's.
    /// </summary>
    private void BuildHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "page-head");
        builder.AddAttribute(2, CssScope);
        builder.AddMarkupContent(3,
            $"<div {CssScope}><div class=\"eyebrow\" {CssScope}>Exam Management</div>" +
            $"<h1 {CssScope}>Marks Grading</h1>" +
            $"<p {CssScope}>Define percentage bands, pass or fail status, and the letter grades used on result cards.</p></div>");
        builder.OpenComponent<NavLink>(4);
        builder.AddComponentParameter(5, "class", "back-link");
        builder.AddComponentParameter(6, "href", "/exams");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(link =>
            link.AddMarkupContent(0, $"<i class=\"bi bi-grid\" aria-hidden=\"true\" {CssScope}></i> Exam Dashboard")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildScopeBar(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "panel scope-bar");
        builder.AddAttribute(2, CssScope);
        // Each setter lambda writes its field before the follow-up handler runs. The handler
        // therefore sees the new value.
        BuildSelect(builder, 3, "Academic year", academicYearId, value => academicYearId = value, OnScopeChanged,
            "Select year", academicYearOptions, option => option.Id, option => option.Name);
        BuildSelect(builder, 4, "Campus", campusId, value => campusId = value, OnScopeChanged,
            "All campuses", campusOptions, option => option.Id, option => option.Name);
        BuildSelect(builder, 5, "Grading scheme", selectedSchemeId, value => selectedSchemeId = value, OnSchemeChanged,
            "Create new scheme", FilteredSchemes, scheme => scheme.GradeSchemeId,
            scheme => $"{scheme.SchemeName} ({scheme.CampusName ?? "All campuses"})");
        // The name input appears only while creating, because an existing scheme's name comes from
        // the server in OnSchemeChanged and LoadAsync.
        if (creatingNew)
        {
            builder.OpenElement(6, "label");
            builder.AddAttribute(7, CssScope);
            builder.AddContent(8, "Scheme name ");
            builder.OpenElement(9, "input");
            builder.AddAttribute(10, "class", "input");
            builder.AddAttribute(11, "placeholder", "Standard");
            builder.AddAttribute(12, "value", BindConverter.FormatValue(schemeName));
            // The binder copies the change event's text into schemeName. SetUpdatesAttributeName
            // marks "value" as the attribute this event changes, so the renderer keeps it in step
            // with the field.
            builder.AddAttribute(13, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => schemeName = value, schemeName));
            builder.SetUpdatesAttributeName("value");
            builder.AddAttribute(14, CssScope);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Renders a labelled select whose first option has value 0 and shows emptyOption, followed by
    /// one option per item. On change, the binder parses the option value as a long, calls assign,
    /// then calls afterChange in the same event. For example, picking campus 5 sets campusId to 5
    /// and then runs OnScopeChanged.
    /// </summary>
    private void BuildSelect<TItem>(RenderTreeBuilder builder, int sequence, string caption, long value,
        Action<long> assign, Action afterChange, string emptyOption, IEnumerable<TItem> items,
        Func<TItem, object> valueOf, Func<TItem, string?> textOf)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "label");
        builder.AddAttribute(1, CssScope);
        builder.AddContent(2, caption + " ");
        builder.OpenElement(3, "select");
        builder.AddAttribute(4, "class", "input");
        builder.AddAttribute(5, "value", BindConverter.FormatValue(value));
        builder.AddAttribute(6, "onchange", EventCallback.Factory.CreateBinder(this, (long selected) =>
        {
            assign(selected);
            afterChange();
        }, value));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(7, CssScope);
        builder.OpenElement(8, "option");
        builder.AddAttribute(9, "value", "0");
        builder.AddAttribute(10, CssScope);
        builder.AddContent(11, emptyOption);
        builder.CloseElement();
        // The option sequence numbers repeat on every loop pass, which the render tree diff
        // supports.
        foreach (var item in items)
        {
            builder.OpenElement(12, "option");
            builder.AddAttribute(13, "value", valueOf(item));
            builder.AddAttribute(14, CssScope);
            builder.AddContent(15, textOf(item));
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildScaleCard(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "panel scale-card");
        builder.AddAttribute(2, CssScope);
        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "scale-table");
        builder.AddAttribute(5, "role", "table");
        builder.AddAttribute(6, "aria-label", "Marks grading scale");
        builder.AddAttribute(7, CssScope);
        builder.AddMarkupContent(8,
            $"<div class=\"scale-head\" role=\"row\" {CssScope}>" +
            $"<span role=\"columnheader\" {CssScope}>Grade</span>" +
            $"<span role=\"columnheader\" {CssScope}>% From</span>" +
            $"<span role=\"columnheader\" {CssScope}>% Upto</span>" +
            $"<span role=\"columnheader\" {CssScope}>Status</span>" +
            $"<span class=\"actions-col\" role=\"columnheader\" {CssScope}></span></div>");
        // One region per GradeRow, in the list's current order.
        foreach (var row in rows)
        {
            BuildGradeRow(builder, 9, row);
        }
        builder.CloseElement();
        BuildScaleActions(builder, 10);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildGradeRow(RenderTreeBuilder builder, int sequence, GradeRow row)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "scale-row");
        builder.AddAttribute(2, "role", "row");
        builder.AddAttribute(3, CssScope);

        builder.OpenElement(4, "input");
        builder.AddAttribute(5, "class", "input");
        builder.AddAttribute(6, "placeholder", "A+");
        builder.AddAttribute(7, "aria-label", "Grade");
        builder.AddAttribute(8, "value", BindConverter.FormatValue(row.GradeName));
        builder.AddAttribute(9, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => row.GradeName = value, row.GradeName));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(10, CssScope);
        builder.CloseElement();

        // Both bounds write straight into the same row object captured by the lambdas.
        BuildPercentInput(builder, 11, "Percent from", row.MinPercent, value => row.MinPercent = value);
        BuildPercentInput(builder, 12, "Percent upto", row.MaxPercent, value => row.MaxPercent = value);

        builder.OpenElement(13, "select");
        builder.AddAttribute(14, "class", "input");
        builder.AddAttribute(15, "aria-label", "Status");
        builder.AddAttribute(16, "value", BindConverter.FormatValue(row.Status));
        builder.AddAttribute(17, "onchange", EventCallback.Factory.CreateBinder(this, (string value) => row.Status = value, row.Status));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(18, CssScope);
        // Only PASS and FAIL are offered, the same two values that ValidateRows accepts.
        foreach (var status in new[] { "PASS", "FAIL" })
        {
            builder.OpenElement(19, "option");
            builder.AddAttribute(20, "value", status);
            builder.AddAttribute(21, CssScope);
            builder.AddContent(22, status);
            builder.CloseElement();
        }
        builder.CloseElement();

        builder.OpenElement(23, "button");
        builder.AddAttribute(24, "class", "icon-delete");
        builder.AddAttribute(25, "type", "button");
        builder.AddAttribute(26, "title", "Remove grade");
        builder.AddAttribute(27, "aria-label", "Remove grade");
        // The lambda captures this specific row object, so RemoveRow removes it by reference even
        // after other rows move.
        builder.AddAttribute(28, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRow(row)));
        // Disabled while only one row remains. RemoveRow repeats the check, so the grid never
        // drops to zero rows through this button.
        builder.AddAttribute(29, "disabled", rows.Count <= 1);
        builder.AddAttribute(30, CssScope);
        builder.AddMarkupContent(31, $"<i class=\"bi bi-trash\" aria-hidden=\"true\" {CssScope}></i>");
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Formats and parses with the invariant culture, so decimals use "." whatever the browser
    /// culture is. For example, 33.5 round-trips as "33.5". The min, max and step attributes are
    /// only browser hints, and ValidateRows enforces the 0 to 100 range.
    /// </summary>
    private void BuildPercentInput(RenderTreeBuilder builder, int sequence, string ariaLabel, decimal value, Action<decimal> assign)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "input");
        builder.AddAttribute(1, "class", "input");
        builder.AddAttribute(2, "type", "number");
        builder.AddAttribute(3, "min", "0");
        builder.AddAttribute(4, "max", "100");
        builder.AddAttribute(5, "step", "0.01");
        builder.AddAttribute(6, "aria-label", ariaLabel);
        builder.AddAttribute(7, "value", BindConverter.FormatValue(value, CultureInfo.InvariantCulture));
        builder.AddAttribute(8, "onchange", EventCallback.Factory.CreateBinder(this, (decimal changed) => assign(changed), value, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(9, CssScope);
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void BuildScaleActions(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "scale-actions");
        builder.AddAttribute(2, CssScope);

        builder.OpenElement(3, "button");
        builder.AddAttribute(4, "class", "add-grade");
        builder.AddAttribute(5, "type", "button");
        builder.AddAttribute(6, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRow));
        builder.AddAttribute(7, CssScope);
        builder.AddMarkupContent(8, $"<i class=\"bi bi-plus-lg\" aria-hidden=\"true\" {CssScope}></i> Add Grade");
        builder.CloseElement();

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "save-group");
        builder.AddAttribute(11, CssScope);

        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "class", "ghost");
        builder.AddAttribute(14, "type", "button");
        // Overwrites the grid with the built-in bands without saving. Nothing is stored until
        // SaveAsync runs.
        builder.AddAttribute(15, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadDefaultRows));
        builder.AddAttribute(16, CssScope);
        builder.AddContent(17, "Load default scale");
        builder.CloseElement();

        builder.OpenElement(18, "button");
        builder.AddAttribute(19, "class", "primary");
        builder.AddAttribute(20, "type", "button");
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        // Disabled during the save's awaits so that a second click cannot start a parallel save.
        builder.AddAttribute(22, "disabled", isSaving);
        builder.AddAttribute(23, CssScope);
        if (isSaving)
        {
            builder.AddMarkupContent(24, $"<span class=\"spinner\" {CssScope}></span> <span {CssScope}>Saving…</span>");
        }
        else
        {
            builder.AddMarkupContent(25, $"<i class=\"bi bi-check2\" aria-hidden=\"true\" {CssScope}></i> <span {CssScope}>Save Grading Scale</span>");
        }
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Loading after the first render lets the spinner paint first. StateHasChanged is called
    /// explicitly because an after-render callback does not itself trigger another render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized) return;
        initialized = true;
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess) await LoadAsync();
        else { isLoading = false; StateHasChanged(); }
    }

    /// <summary>
    /// The four requests start before any await, so they run concurrently. After Task.WhenAll,
    /// awaiting each task only unwraps its finished result.
    /// </summary>
    private async Task LoadAsync()
    {
        isLoading = true;
        StateHasChanged();
        var yearTask = ApiClient.GetAcademicYearOptionsAsync();
        var campusTask = ApiClient.GetCampusOptionsAsync();
        var schemeTask = ApiClient.GetExamGradeSchemesAsync();
        var scaleTask = ApiClient.GetExamGradeScalesAsync();
        await Task.WhenAll(yearTask, campusTask, schemeTask, scaleTask);

        academicYearOptions = await yearTask;
        campusOptions = await campusTask;
        gradeSchemes = await schemeTask;
        gradeScales = await scaleTask;
        // Defaults to the first offered year only when no year is set yet, which keeps the user's
        // year across reloads.
        if (academicYearId <= 0) academicYearId = academicYearOptions.FirstOrDefault()?.Id ?? 0;
        // Prefers the previously selected id, then the first scheme in the current scope, then any
        // scheme at all. The chosen scheme then overwrites the year and campus so the filters
        // match it. For example, on first load with no selection, year 3 picks the first scheme
        // listed for year 3.
        var current = gradeSchemes.FirstOrDefault(scheme => scheme.GradeSchemeId == selectedSchemeId)
            ?? FilteredSchemes.FirstOrDefault()
            ?? gradeSchemes.FirstOrDefault();
        selectedSchemeId = current?.GradeSchemeId ?? 0;
        if (current is not null)
        {
            academicYearId = current.AcademicYearId;
            campusId = current.CampusId ?? 0;
            schemeName = current.SchemeName;
        }
        LoadRowsForSelectedScheme();
        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// After a year or campus change, selects the first scheme in the new scope. With none, the id
    /// becomes 0 and the page switches to creating, keeping the typed name.
    /// </summary>
    private void OnScopeChanged()
    {
        var current = FilteredSchemes.FirstOrDefault();
        selectedSchemeId = current?.GradeSchemeId ?? 0;
        if (current is not null) schemeName = current.SchemeName;
        LoadRowsForSelectedScheme();
    }

    /// <summary>
    /// Pulls the year, campus and name from the chosen scheme so the filters stay consistent with
    /// it. Choosing "Create new scheme" keeps the scope and only restores "Standard" when the name
    /// is blank.
    /// </summary>
    private void OnSchemeChanged()
    {
        var current = gradeSchemes.FirstOrDefault(item => item.GradeSchemeId == selectedSchemeId);
        if (current is not null)
        {
            academicYearId = current.AcademicYearId;
            campusId = current.CampusId ?? 0;
            schemeName = current.SchemeName;
        }
        else if (string.IsNullOrWhiteSpace(schemeName))
        {
            schemeName = "Standard";
        }
        LoadRowsForSelectedScheme();
    }

    /// <summary>
    /// Loads the stored bands for the selected scheme, highest MinPercent first. When there are
    /// none, including the id 0 case while creating, the default bands are used instead.
    /// </summary>
    private void LoadRowsForSelectedScheme()
    {
        rows.Clear();
        var existing = gradeScales.Where(row => row.GradeSchemeId == selectedSchemeId)
            .OrderByDescending(row => row.MinPercent)
            .Select(ToRow)
            .ToList();
        if (existing.Count == 0) LoadDefaultRows();
        else rows.AddRange(existing);
    }

    /// <summary>
    /// Seven bands, highest first, with whole-number bounds such as 70 to 79 and 80 to 100. The
    /// fractional gaps between them pass ValidateRows, which rejects only overlaps.
    /// </summary>
    private void LoadDefaultRows()
    {
        rows.Clear();
        rows.AddRange([
            new("A+", 80, 100, "PASS"),
            new("A", 70, 79, "PASS"),
            new("B+", 60, 69, "PASS"),
            new("B", 50, 59, "PASS"),
            new("C", 40, 49, "PASS"),
            new("D", 33, 39, "PASS"),
            new("F", 0, 32, "FAIL")
        ]);
    }

    private void AddRow() => rows.Add(new GradeRow());
    private void RemoveRow(GradeRow row) { if (rows.Count > 1) rows.Remove(row); }

    /// <summary>
    /// The validation exits return before isSaving is set, so the button stays enabled and only the
    /// status message changes.
    /// </summary>
    private async Task SaveAsync()
    {
        statusMessage = null;
        if (academicYearId <= 0) { statusMessage = "Select an academic year."; return; }
        if (creatingNew && string.IsNullOrWhiteSpace(schemeName)) { statusMessage = "Enter a scheme name."; return; }
        var validation = ValidateRows();
        if (validation is not null) { statusMessage = validation; return; }

        isSaving = true;
        var targetSchemeId = selectedSchemeId;
        // Create first, then replace. Item1 of the create result is the success flag and Item2 is
        // an optional error message.
        if (targetSchemeId <= 0)
        {
            var created = await ApiClient.CreateExamGradeSchemeAsync(new CreateExamGradeSchemeRequest(
                academicYearId,
                campusId > 0 ? campusId : null,
                schemeName.Trim()));
            if (!created.Item1)
            {
                isSaving = false;
                statusMessage = created.Item2 ?? "The grade scheme could not be created.";
                return;
            }
            // The new scheme's id is recovered by reloading the schemes and matching the year, the
            // campus (null when 0) and the trimmed name, ignoring case. If nothing matches, the
            // save stops with a message.
            gradeSchemes = await ApiClient.GetExamGradeSchemesAsync();
            targetSchemeId = gradeSchemes.FirstOrDefault(scheme =>
                    scheme.AcademicYearId == academicYearId &&
                    scheme.CampusId == (campusId > 0 ? campusId : null) &&
                    scheme.SchemeName.Equals(schemeName.Trim(), StringComparison.OrdinalIgnoreCase))?.GradeSchemeId ?? 0;
            if (targetSchemeId <= 0)
            {
                isSaving = false;
                statusMessage = "The grade scheme was created, but it could not be selected. Refresh and try again.";
                return;
            }
            selectedSchemeId = targetSchemeId;
        }

        // Sends every row in grid order, with grade names trimmed and grade points derived by
        // GradePointFor instead of entered by the user.
        var request = new ReplaceExamGradeScaleRequest(
            targetSchemeId,
            rows.Select(row => new ExamGradeBandRequest(
                    row.GradeName.Trim(),
                    row.MinPercent,
                    row.MaxPercent,
                    GradePointFor(row),
                    row.Status))
                .ToArray());

        // isSaving is cleared once the call returns, whether it succeeds or fails.
        var (success, message) = await ApiClient.ReplaceExamGradeScaleAsync(targetSchemeId, request);
        isSaving = false;
        if (!success)
        {
            statusMessage = message ?? "The grading scale could not be saved.";
            return;
        }
        // Reloads from the server so the grid shows the stored bands in descending order.
        gradeScales = await ApiClient.GetExamGradeScalesAsync();
        gradeSchemes = await ApiClient.GetExamGradeSchemesAsync();
        LoadRowsForSelectedScheme();
        statusMessage = "Grading scale saved successfully.";
    }

    /// <summary>
    /// Returns the first problem as a user-facing message, or null when the rows are valid. Per-row
    /// checks run first, covering the name, duplicate names ignoring case, the range and the
    /// status. Overlap is checked afterwards. For example, B+ 60 to 70 followed by A 70 to 79 fails
    /// because equal endpoints count as an overlap.
    /// </summary>
    private string? ValidateRows()
    {
        if (rows.Count == 0) return "Add at least one grade.";
        var names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var row in rows)
        {
            if (string.IsNullOrWhiteSpace(row.GradeName)) return "Every row needs a grade name.";
            if (!names.Add(row.GradeName.Trim())) return $"Grade '{row.GradeName.Trim()}' is duplicated.";
            if (row.MinPercent < 0 || row.MaxPercent > 100 || row.MinPercent > row.MaxPercent)
                return $"Grade {row.GradeName.Trim()} must use a valid 0-100 percentage range.";
            if (row.Status is not ("PASS" or "FAIL")) return $"Grade {row.GradeName.Trim()} needs PASS or FAIL status.";
        }
        // Sorting by lower bound and then by upper bound lets a single pass compare each band only
        // with its predecessor.
        var ordered = rows.OrderBy(row => row.MinPercent).ThenBy(row => row.MaxPercent).ToArray();
        for (var i = 1; i < ordered.Length; i++)
        {
            if (ordered[i].MinPercent <= ordered[i - 1].MaxPercent)
                return $"Grade bands {ordered[i - 1].GradeName} and {ordered[i].GradeName} overlap.";
        }
        return null;
    }

    private static GradeRow ToRow(ExamGradeScaleResponse row) =>
        new(row.GradeName, row.MinPercent, row.MaxPercent, StatusFrom(row));

    /// <summary>
    /// Uses Remarks when it reads PASS or FAIL in any case, uppercased. Otherwise the band counts
    /// as FAIL when its grade point is 0 or its name is "F" or "Fail", and as PASS in all other
    /// cases.
    /// </summary>
    private static string StatusFrom(ExamGradeScaleResponse row) =>
        string.Equals(row.Remarks, "PASS", StringComparison.OrdinalIgnoreCase) ||
        string.Equals(row.Remarks, "FAIL", StringComparison.OrdinalIgnoreCase)
            ? row.Remarks!.ToUpperInvariant()
            : row.GradePoint == 0 || row.GradeName.Equals("F", StringComparison.OrdinalIgnoreCase) ||
              row.GradeName.Equals("Fail", StringComparison.OrdinalIgnoreCase)
                ? "FAIL"
                : "PASS";

    /// <summary>
    /// A FAIL row gets 0. A passing row is graded by its lower bound. For example, MinPercent 60
    /// gives 3.30, and a passing row starting below 33 gets 0.
    /// </summary>
    private static decimal GradePointFor(GradeRow row) =>
        row.Status == "FAIL" ? 0 :
        row.MinPercent >= 80 ? 4.00m :
        row.MinPercent >= 70 ? 3.70m :
        row.MinPercent >= 60 ? 3.30m :
        row.MinPercent >= 50 ? 3.00m :
        row.MinPercent >= 40 ? 2.00m : row.MinPercent >= 33 ? 1.00m : 0m;

    /// <summary>
    /// A mutable row whose reference identity matters, because the binders and RemoveRow all target
    /// the exact instance.
    /// </summary>
    private sealed class GradeRow
    {
        /// <summary>
        /// Used by AddRow. The new row has an empty name, the range 0 to 0 and PASS, so it fails
        /// ValidateRows until it is named.
        /// </summary>
        public GradeRow() { }
        public GradeRow(string gradeName, decimal minPercent, decimal maxPercent, string status)
        {
            GradeName = gradeName;
            MinPercent = minPercent;
            MaxPercent = maxPercent;
            Status = status;
        }
        public string GradeName { get; set; } = string.Empty;
        public decimal MinPercent { get; set; }
        public decimal MaxPercent { get; set; }
        public string Status { get; set; } = "PASS";
    }
}
