/*
 * A Blazor page, built by hand with RenderTreeBuilder, where an authorised user picks an exam term
 * and then a subject rule, edits that subject's attendance and clearance criteria, and records
 * per-student eligibility decisions. On the first render, OnAfterRenderAsync loads the terms once.
 * Changing the term runs LoadRulesAsync, which clears the previous selection and fetches that
 * term's rules. Clicking a subject runs SelectRuleAsync, which copies the rule's criteria into
 * editable fields and loads the roster as StudentDecision rows. Saving the criteria or a student
 * row posts through ApiClient and, on success, reloads, so the table reflects the server. The
 * criteria fields, the students list and the paging fields are shared by the render helpers,
 * GridPager and the async handlers.
 */
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/exams/subject-eligibility")]
public class SubjectEligibility : ComponentBase
{
    /// <summary>
    /// Source of authentication state, session roles and every data call on this page; the null!
    /// initializer only silences nullability, because injection assigns it before any render.
    /// </summary>
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = null!;

    /// <summary>
    /// Set on the first OnAfterRenderAsync run so that the term load happens once for this
    /// component instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// True while a save call is awaiting; the criteria and row save buttons read it to disable
    /// themselves.
    /// </summary>
    private bool isBusy;
    private string? statusMessage;
    /// <summary>
    /// Zero means no term is chosen; it matches the value "0" of the "Select term" option, and
    /// LoadRulesAsync treats it as "no rules".
    /// </summary>
    private long selectedTermId;

    private List<ExamTermResponse> terms = [];
    private List<SubjectEligibilityRuleResponse> rules = [];
    private List<StudentDecision> students = [];
    /// <summary>
    /// Mirrors selectedRule.ExamId so the subject list can mark the active button; reset to 0
    /// whenever the term changes.
    /// </summary>
    private long selectedExamId;
    private SubjectEligibilityRuleResponse? selectedRule;
    /// <summary>
    /// Page size for the student table, kept to one of the 10/20/50/100 options offered in the
    /// entries selector.
    /// </summary>
    private int pageSize = 20;
    private int currentPage = 1;
    /// <summary>
    /// The next four fields are working copies of the selected rule's criteria; the inputs edit
    /// these rather than selectedRule, and SaveRuleAsync sends them.
    /// </summary>
    private decimal minimumAttendance;
    private bool requireHomework;
    private bool requireFee;
    private bool requireDiscipline;

    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// Access is decided by asking the role matrix about the "/exams/records" route with the
    /// session's roles; Session may be null, in which case null roles are passed.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/exams/records", ApiClient.Session?.Roles);
    /// <summary>
    /// Current page slice of the roster; for example, with pageSize 20 and currentPage 3 it skips
    /// 40 and takes 20, giving records 41 to 60.
    /// </summary>
    private IEnumerable<StudentDecision> PagedStudents => students.Skip((currentPage - 1) * pageSize).Take(pageSize);

    /// <summary>
    /// Renders one of three states: not signed in, signed in without access, or the full workspace.
    /// Sequence numbers are fixed per call site so the renderer can diff successive trees.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        RenderFragment pageTitle = title => title.AddContent(0, "Subject Eligibility");
        RenderFragment backLinkContent = link => link.AddMarkupContent(0, "<i class=\"bi bi-person-vcard\" aria-hidden=\"true\"></i> Admit Cards");

        builder.OpenComponent<PageTitle>(0);
        builder.AddComponentParameter(1, nameof(PageTitle.ChildContent), pageTitle);
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "eligibility-shell");
        builder.OpenElement(4, "header");
        builder.AddAttribute(5, "class", "page-head");
        builder.AddMarkupContent(6, "<div><div class=\"eyebrow\">Exam Management</div><h1>Subject Eligibility</h1><p>Set paper-specific criteria and record reviewed student exceptions.</p></div>");
        builder.OpenComponent<NavLink>(7);
        builder.AddComponentParameter(8, "class", "back-link");
        builder.AddComponentParameter(9, "href", "/exams/manage/admit-cards");
        builder.AddComponentParameter(10, nameof(NavLink.ChildContent), backLinkContent);
        builder.CloseComponent();
        builder.CloseElement();

        // IsReady is tested before HasAccess, so an unauthenticated user sees the sign-in prompt
        // rather than the access message.
        if (!IsReady)
        {
            builder.AddMarkupContent(11, "<section class=\"panel\"><p>Sign in from Home to manage subject eligibility.</p></section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(12, "<section class=\"panel\"><p>You do not have access to Exam Management.</p></section>");
        }
        else
        {
            builder.OpenComponent<ExamModuleTabs>(13);
            builder.CloseComponent();

            // Each helper is wrapped in a region so that its own sequence numbers, which restart
            // at 0, do not collide with the numbers used here.
            builder.OpenRegion(14);
            RenderScopeBar(builder);
            builder.CloseRegion();

            builder.OpenComponent<ActionableStatus>(15);
            builder.AddComponentParameter(16, "Message", statusMessage);
            builder.CloseComponent();

            builder.OpenElement(17, "div");
            builder.AddAttribute(18, "class", "eligibility-workspace");

            builder.OpenRegion(19);
            RenderSubjectList(builder);
            builder.CloseRegion();

            builder.OpenElement(20, "main");
            builder.AddAttribute(21, "class", "main-column");
            // Until a subject is clicked, the main column shows only a prompt, and the criteria
            // and student panels are not built.
            if (selectedRule is null)
            {
                builder.AddMarkupContent(22, "<section class=\"panel empty\">Select a subject to review its criteria and students.</section>");
            }
            else
            {
                builder.OpenRegion(23);
                RenderCriteria(builder, selectedRule);
                builder.CloseRegion();

                builder.OpenRegion(24);
                RenderStudents(builder, selectedRule);
                builder.CloseRegion();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Term selector plus two counters: how many rules the term has, and how many of them the user
    /// may edit.
    /// </summary>
    private void RenderScopeBar(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "panel scope-bar");

        builder.OpenElement(2, "label");
        builder.AddContent(3, "Exam term ");
        builder.OpenElement(4, "select");
        builder.AddAttribute(5, "class", "input");
        builder.AddAttribute(6, "value", BindConverter.FormatValue(selectedTermId));
        // The binder parses the chosen option's value into a long, then reloads rules; choosing
        // "Select term" yields 0, which empties the rule list.
        builder.AddAttribute(7, "onchange", EventCallback.Factory.CreateBinder(this, async (long value) =>
        {
            selectedTermId = value;
            await LoadRulesAsync();
        }, selectedTermId));
        // Marks "value" as the attribute that the onchange handler updates, so the renderer keeps
        // the select's DOM value in step with selectedTermId.
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(8, "option");
        builder.AddAttribute(9, "value", "0");
        builder.AddContent(10, "Select term");
        builder.CloseElement();
        // Terms arrive already sorted newest StartDate first from OnAfterRenderAsync.
        foreach (var term in terms)
        {
            builder.OpenElement(11, "option");
            builder.AddAttribute(12, "value", term.ExamTermId);
            builder.AddContent(13, term.TermName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.OpenElement(15, "strong");
        builder.AddContent(16, rules.Count);
        builder.CloseElement();
        builder.AddMarkupContent(17, "<span>published subjects</span>");
        builder.CloseElement();

        builder.OpenElement(18, "div");
        builder.OpenElement(19, "strong");
        builder.AddContent(20, rules.Count(rule => rule.CanModify));
        builder.CloseElement();
        builder.AddMarkupContent(21, "<span>available to modify</span>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderSubjectList(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "panel subject-list");
        builder.AddMarkupContent(2, "<h2>Subjects</h2>");
        // Shown only when no term is chosen; the rule list is empty then, because LoadRulesAsync
        // clears it for term 0.
        if (selectedTermId == 0)
            builder.AddMarkupContent(3, "<p class=\"empty\">Select an exam term.</p>");

        foreach (var rule in rules)
        {
            builder.OpenElement(4, "button");
            // Adds "active" only to the button whose ExamId equals selectedExamId; for other
            // buttons, null is concatenated, so the class is "subject-item " with a trailing
            // space.
            builder.AddAttribute(5, "class", "subject-item " + (selectedExamId == rule.ExamId ? "active" : null));
            // The lambda captures the foreach variable, which is fresh per iteration in C#, so
            // each button selects its own rule.
            builder.AddAttribute(6, "onclick", EventCallback.Factory.Create(this, () => SelectRuleAsync(rule)));
            builder.OpenElement(7, "span");
            builder.OpenElement(8, "strong");
            builder.AddContent(9, rule.SubjectName);
            builder.CloseElement();
            builder.OpenElement(10, "small");
            builder.AddContent(11, rule.GradeName);
            builder.AddContent(12, " · ");
            builder.AddContent(13, rule.SectionName ?? "All sections");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(14, "i");
            // A pencil icon marks editable subjects and a lock marks view-only ones; the tooltip
            // repeats the same distinction.
            builder.AddAttribute(15, "class", "bi " + (rule.CanModify ? "bi-pencil-square" : "bi-lock"));
            builder.AddAttribute(16, "title", rule.CanModify ? "You can modify this subject" : "View only");
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Criteria editor bound to the working copies; every input and the save button are disabled
    /// when the rule's CanModify is false.
    /// </summary>
    private void RenderCriteria(RenderTreeBuilder builder, SubjectEligibilityRuleResponse rule)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "panel criteria-panel");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "section-head");
        builder.OpenElement(4, "div");
        builder.OpenElement(5, "h2");
        builder.AddContent(6, rule.SubjectName);
        builder.CloseElement();
        builder.OpenElement(7, "p");
        builder.AddContent(8, rule.GradeName);
        builder.AddContent(9, " · ");
        builder.AddContent(10, rule.SectionName ?? "All sections");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(11, "span");
        builder.AddAttribute(12, "class", "access-badge");
        builder.AddContent(13, rule.CanModify ? "Editable" : "View only");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "criteria-grid");

        builder.OpenElement(16, "label");
        builder.AddContent(17, "Minimum attendance %");
        builder.OpenElement(18, "input");
        builder.AddAttribute(19, "class", "input");
        builder.AddAttribute(20, "type", "number");
        builder.AddAttribute(21, "min", "0");
        builder.AddAttribute(22, "max", "100");
        builder.AddAttribute(23, "step", "0.01");
        builder.AddAttribute(24, "disabled", !rule.CanModify);
        // The value is formatted with the invariant culture so the number input always receives a
        // "." decimal separator, whatever the current culture is.
        builder.AddAttribute(25, "value", BindConverter.FormatValue(minimumAttendance, CultureInfo.InvariantCulture));
        // The binder parses with the same invariant culture, so the value round-trips; for
        // example, "75.5" becomes 75.5m in every culture.
        builder.AddAttribute(26, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => minimumAttendance = value, minimumAttendance, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(27, "label");
        builder.AddAttribute(28, "class", "check");
        builder.OpenElement(29, "input");
        builder.AddAttribute(30, "type", "checkbox");
        builder.AddAttribute(31, "disabled", !rule.CanModify);
        builder.AddAttribute(32, "checked", BindConverter.FormatValue(requireHomework));
        builder.AddAttribute(33, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => requireHomework = value, requireHomework));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(34, " Homework clearance");
        builder.CloseElement();

        builder.OpenElement(35, "label");
        builder.AddAttribute(36, "class", "check");
        builder.OpenElement(37, "input");
        builder.AddAttribute(38, "type", "checkbox");
        builder.AddAttribute(39, "disabled", !rule.CanModify);
        builder.AddAttribute(40, "checked", BindConverter.FormatValue(requireFee));
        builder.AddAttribute(41, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => requireFee = value, requireFee));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(42, " Fee clearance");
        builder.CloseElement();

        builder.OpenElement(43, "label");
        builder.AddAttribute(44, "class", "check");
        builder.OpenElement(45, "input");
        builder.AddAttribute(46, "type", "checkbox");
        builder.AddAttribute(47, "disabled", !rule.CanModify);
        builder.AddAttribute(48, "checked", BindConverter.FormatValue(requireDiscipline));
        builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => requireDiscipline = value, requireDiscipline));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(50, " Disciplinary clearance");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(51, "div");
        builder.AddAttribute(52, "class", "actions");
        builder.OpenElement(53, "button");
        builder.AddAttribute(54, "class", "primary");
        builder.AddAttribute(55, "onclick", EventCallback.Factory.Create(this, SaveRuleAsync));
        // Saving is blocked for view-only rules and while another save is in flight.
        builder.AddAttribute(56, "disabled", !rule.CanModify || isBusy);
        builder.AddMarkupContent(57, "<i class=\"bi bi-check2-circle\"></i> Save criteria");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Student table for the selected rule plus the pager; row edits write straight into
    /// StudentDecision objects and are sent one row at a time.
    /// </summary>
    private void RenderStudents(RenderTreeBuilder builder, SubjectEligibilityRuleResponse rule)
    {
        var canModify = rule.CanModify;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "panel students-panel");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "section-head");
        builder.AddMarkupContent(4, "<div><h2>Student decisions</h2><p>Automatic checks remain active unless a teacher records a manual decision.</p></div>");
        builder.OpenElement(5, "label");
        builder.AddAttribute(6, "class", "entries-control");
        builder.AddContent(7, "Show ");
        builder.OpenElement(8, "select");
        builder.AddAttribute(9, "class", "input");
        builder.AddAttribute(10, "value", BindConverter.FormatValue(pageSize));
        // A new page size resets to page 1; for example, at page 5 of size 20 with 95 students,
        // switching to 50 would otherwise skip 200 rows and show none.
        builder.AddAttribute(11, "onchange", EventCallback.Factory.CreateBinder(this, (int value) =>
        {
            pageSize = value;
            ResetPage();
        }, pageSize));
        builder.SetUpdatesAttributeName("value");
        // These options carry no value attribute, so the browser submits their text, which the int
        // binder parses.
        builder.OpenElement(12, "option");
        builder.AddContent(13, "10");
        builder.CloseElement();
        builder.OpenElement(14, "option");
        builder.AddContent(15, "20");
        builder.CloseElement();
        builder.OpenElement(16, "option");
        builder.AddContent(17, "50");
        builder.CloseElement();
        builder.OpenElement(18, "option");
        builder.AddContent(19, "100");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddContent(20, " entries");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "table-wrap");
        builder.OpenElement(23, "table");
        builder.AddMarkupContent(24, "<thead><tr><th>Student</th><th>Attendance</th><th>Fee</th><th>Homework</th><th>Discipline</th><th>Decision</th><th>Reason</th><th></th></tr></thead>");
        builder.OpenElement(25, "tbody");
        // For an empty roster, this row appears and the pager below still renders "Showing 0 to 0
        // of 0 records".
        if (students.Count == 0)
            builder.AddMarkupContent(26, "<tr><td colspan=\"8\">Generate eligibility from Admit Cards to create this subject roster.</td></tr>");

        foreach (var student in PagedStudents)
        {
            builder.OpenElement(27, "tr");

            builder.OpenElement(28, "td");
            builder.OpenElement(29, "strong");
            builder.AddContent(30, student.StudentName);
            builder.CloseElement();
            builder.OpenElement(31, "small");
            builder.AddContent(32, student.StudentCode);
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(33, "td");
            builder.AddContent(34, student.AttendancePercent);
            builder.AddContent(35, "%");
            builder.CloseElement();

            builder.OpenElement(36, "td");
            // Fees are shown with two decimals in the current culture and are read-only; fee
            // clearance has no per-row control here.
            builder.AddContent(37, student.OutstandingFees.ToString("N2"));
            builder.CloseElement();

            builder.OpenElement(38, "td");
            builder.OpenElement(39, "input");
            builder.AddAttribute(40, "type", "checkbox");
            builder.AddAttribute(41, "disabled", !canModify);
            builder.AddAttribute(42, "checked", BindConverter.FormatValue(student.HomeworkCleared));
            // Toggling only changes the in-memory row; nothing is sent until that row's save
            // button is pressed.
            builder.AddAttribute(43, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => student.HomeworkCleared = value, student.HomeworkCleared));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(44, "td");
            builder.OpenElement(45, "input");
            builder.AddAttribute(46, "type", "checkbox");
            builder.AddAttribute(47, "disabled", !canModify);
            builder.AddAttribute(48, "checked", BindConverter.FormatValue(student.DisciplineCleared));
            builder.AddAttribute(49, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => student.DisciplineCleared = value, student.DisciplineCleared));
            builder.SetUpdatesAttributeName("checked");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(50, "td");
            builder.OpenElement(51, "select");
            builder.AddAttribute(52, "class", "input decision");
            builder.AddAttribute(53, "disabled", !canModify);
            // Decision holds "auto", "eligible" or "ineligible", matching the option values below;
            // SaveStudentAsync maps it to a nullable bool.
            builder.AddAttribute(54, "value", BindConverter.FormatValue(student.Decision));
            builder.AddAttribute(55, "onchange", EventCallback.Factory.CreateBinder(this, value => student.Decision = value, student.Decision));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(56, "option");
            builder.AddAttribute(57, "value", "auto");
            builder.AddContent(58, "Automatic");
            builder.CloseElement();
            builder.OpenElement(59, "option");
            builder.AddAttribute(60, "value", "eligible");
            builder.AddContent(61, "Eligible");
            builder.CloseElement();
            builder.OpenElement(62, "option");
            builder.AddAttribute(63, "value", "ineligible");
            builder.AddContent(64, "Not eligible");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(65, "small");
            builder.AddAttribute(66, "class", "current");
            builder.AddContent(67, "Current: ");
            // IsEligible is the server's status as of the last load; it does not follow the
            // dropdown until a save triggers a reload.
            builder.AddContent(68, student.IsEligible ? "Eligible" : "Not eligible");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(69, "td");
            builder.OpenElement(70, "input");
            builder.AddAttribute(71, "class", "input reason");
            builder.AddAttribute(72, "placeholder", "Required for exceptions");
            builder.AddAttribute(73, "disabled", !canModify);
            builder.AddAttribute(74, "value", BindConverter.FormatValue(student.Reason));
            builder.AddAttribute(75, "onchange", EventCallback.Factory.CreateBinder(this, value => student.Reason = value, student.Reason));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(76, "td");
            builder.OpenElement(77, "button");
            builder.AddAttribute(78, "class", "icon-button");
            builder.AddAttribute(79, "title", "Save student eligibility");
            // The lambda captures this row's StudentDecision, so saving sends that row's current
            // edits.
            builder.AddAttribute(80, "onclick", EventCallback.Factory.Create(this, () => SaveStudentAsync(student)));
            builder.AddAttribute(81, "disabled", !canModify || isBusy);
            builder.AddMarkupContent(82, "<i class=\"bi bi-check-lg\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        // The pager receives the full roster count, not the page slice, so its totals and Next
        // button cover all records.
        builder.AddContent(83, GridPager(students.Count));

        builder.CloseElement();
    }

    /// <summary>
    /// Loading is done after the first render rather than during initialization, and initialized
    /// blocks a second run. InitializeAsync must finish before IsReady and HasAccess are read, and
    /// terms are fetched only when both pass. StateHasChanged is needed because returning from
    /// OnAfterRenderAsync does not re-render by itself.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
            return;

        initialized = true;
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            var loadedTerms = await ApiClient.GetExamTermsAsync();
            terms = loadedTerms.OrderByDescending(term => term.StartDate).ToList();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Everything tied to the previous term (page, selected subject, roster, status) is cleared
    /// before fetching, so stale students never show against the new term's rules; a term of 0
    /// yields an empty list without calling the API.
    /// </summary>
    private async Task LoadRulesAsync()
    {
        ResetPage();
        selectedExamId = 0;
        selectedRule = null;
        students = [];
        statusMessage = null;
        rules = selectedTermId == 0
            ? []
            : (await ApiClient.GetSubjectEligibilityRulesAsync(selectedTermId)).ToList();
    }

    /// <summary>
    /// Copies the rule's criteria into the editable fields, then loads the roster and wraps each
    /// student in a mutable StudentDecision; the returned message replaces the status, and a null
    /// message clears it.
    /// </summary>
    private async Task SelectRuleAsync(SubjectEligibilityRuleResponse rule)
    {
        ResetPage();
        selectedRule = rule;
        selectedExamId = rule.ExamId;
        minimumAttendance = rule.MinimumAttendancePercent;
        requireHomework = rule.RequireHomeworkClearance;
        requireFee = rule.RequireFeeClearance;
        requireDiscipline = rule.RequireDisciplinaryClearance;
        var (loadedStudents, message) = await ApiClient.GetSubjectEligibilityStudentsAsync(rule.ExamId);
        students = loadedStudents.Select(student => new StudentDecision(student)).ToList();
        statusMessage = message;
    }

    /// <summary>
    /// Sends the working criteria for the selected exam. The status shows the error if there is
    /// one, or else the workflow message. On success, it refetches the term's rules and reselects
    /// the same exam, so the panel shows the saved values and a fresh roster.
    /// </summary>
    private async Task SaveRuleAsync()
    {
        if (selectedRule is null)
            return;

        isBusy = true;
        var (workflow, error) = await ApiClient.SaveSubjectEligibilityRuleAsync(
            selectedRule.ExamId,
            new SaveSubjectEligibilityRuleRequest(
                minimumAttendance,
                requireHomework,
                requireFee,
                requireDiscipline));
        statusMessage = error ?? workflow?.Message;
        isBusy = false;
        if (workflow is not null)
            await LoadRulesAndReselectAsync(selectedRule.ExamId);
    }

    private async Task SaveStudentAsync(StudentDecision student)
    {
        if (selectedRule is null)
            return;

        isBusy = true;
        // Maps the dropdown to the request: "eligible" becomes true, "ineligible" becomes false,
        // and "auto" or any other text becomes null.
        bool? result = student.Decision switch
        {
            "eligible" => true,
            "ineligible" => false,
            _ => null,
        };
        var (workflow, error) = await ApiClient.UpdateSubjectEligibilityAsync(
            selectedRule.ExamId,
            student.StudentId,
            new UpdateSubjectEligibilityRequest(
                student.HomeworkCleared,
                student.DisciplineCleared,
                result,
                student.Reason));
        statusMessage = error ?? workflow?.Message;
        isBusy = false;
        // After a successful row save, the whole roster is reloaded through SelectRuleAsync, which
        // also resets the table to page 1.
        if (workflow is not null)
            await SelectRuleAsync(selectedRule);
    }

    /// <summary>
    /// Refetches rules for the current term and reselects the given exam. If that exam is no longer
    /// in the list, SelectRuleAsync is not called, and the previous selectedRule and roster remain
    /// in place.
    /// </summary>
    private async Task LoadRulesAndReselectAsync(long examId)
    {
        var updatedRules = await ApiClient.GetSubjectEligibilityRulesAsync(selectedTermId);
        rules = updatedRules.ToList();
        var defaultRule = rules.FirstOrDefault(item => item.ExamId == examId);
        if (defaultRule is not null)
            await SelectRuleAsync(defaultRule);
    }

    private void ResetPage() => currentPage = 1;
    /// <summary>
    /// Always at least 1; for example, a total of 45 with pageSize 20 gives ceil(2.25) = 3, and a
    /// total of 0 gives 1.
    /// </summary>
    private int PageCount(int total) => Math.Max(1, (int)Math.Ceiling(total / (double)pageSize));
    private void PreviousPage() => currentPage = Math.Max(1, currentPage - 1);
    /// <summary>
    /// Clamped to the last page; for example, with a total of 45 at size 20, Next from page 3 stays
    /// on page 3.
    /// </summary>
    private void NextPage(int total) => currentPage = Math.Min(PageCount(total), currentPage + 1);

    private RenderFragment GridPager(int total) => builder =>
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "grid-pager");
        builder.OpenElement(2, "span");
        builder.AddContent(3, "Showing ");
        // The first and last record numbers shown; for example, page 3, size 20 and a total of 45
        // give "Showing 41 to 45 of 45 records", while a total of 0 gives 0 to 0.
        builder.AddContent(4, total == 0 ? 0 : (currentPage - 1) * pageSize + 1);
        builder.AddContent(5, " to ");
        builder.AddContent(6, Math.Min(currentPage * pageSize, total));
        builder.AddContent(7, " of ");
        builder.AddContent(8, total);
        builder.AddContent(9, " records");
        builder.CloseElement();
        builder.OpenElement(10, "span");
        builder.AddAttribute(11, "class", "grid-pager-actions");
        builder.OpenElement(12, "button");
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create(this, PreviousPage));
        builder.AddAttribute(14, "disabled", currentPage <= 1);
        builder.AddContent(15, "Previous");
        builder.CloseElement();
        builder.OpenElement(16, "span");
        builder.AddAttribute(17, "class", "grid-page-number");
        builder.AddContent(18, currentPage);
        builder.CloseElement();
        builder.OpenElement(19, "button");
        builder.AddAttribute(20, "onclick", EventCallback.Factory.Create(this, () => NextPage(total)));
        // Next is disabled on the last page, which for an empty roster is page 1.
        builder.AddAttribute(21, "disabled", currentPage >= PageCount(total));
        builder.AddContent(22, "Next");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    };

    /// <summary>
    /// Editable row model copied from a roster response; identity, attendance, fees and IsEligible
    /// are fixed, while homework, discipline, decision and reason can be changed in the table.
    /// </summary>
    private sealed class StudentDecision(SubjectEligibilityStudentResponse student)
    {
        public long StudentId { get; } = student.StudentId;
        public string StudentCode { get; } = student.StudentCode;
        public string StudentName { get; } = student.StudentName;
        public decimal AttendancePercent { get; } = student.AttendancePercent;
        public decimal OutstandingFees { get; } = student.OutstandingFees;
        public bool IsEligible { get; } = student.IsEligible;
        public bool HomeworkCleared { get; set; } = student.HomeworkCleared;
        public bool DisciplineCleared { get; set; } = student.DisciplineCleared;
        /// <summary>
        /// A manual override is shown as "eligible" or "ineligible" according to IsEligible;
        /// without an override, the row starts as "auto".
        /// </summary>
        public string Decision { get; set; } = student.IsManualOverride
            ? student.IsEligible ? "eligible" : "ineligible"
            : "auto";
        /// <summary>
        /// Prefers the recorded override reason and falls back to the general Reason when it is
        /// null.
        /// </summary>
        public string? Reason { get; set; } = student.OverrideReason ?? student.Reason;
    }
}
