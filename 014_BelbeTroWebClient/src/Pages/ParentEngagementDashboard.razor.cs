/*
 * Renders a parent-teacher page that loads one dashboard of students, their subjects, teachers and
 * message threads from the API client. The user can filter and page the student list, pick a
 * student, read or post per-subject messages, and queue WhatsApp notifications. Access is checked
 * through RoleAccessMatrix against the client session, which OnInitializedAsync restores before
 * the first LoadAsync. Every view is derived on each render from the dashboard field plus the
 * filter, page and selection fields, so handlers only change those fields and the component
 * re-renders after each event. After a successful send, LoadAsync fetches the dashboard again and
 * the open conversation is re-pointed at the fresh objects by id. The render tree is built by hand
 * in BuildRenderTree and three helpers, whose sequence numbers run in one range with no overlap
 * between methods, and a fixed scope attribute is stamped on each element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

using Microsoft.AspNetCore.Components; // Essential for Blazor annotations like [Inject] or [Parameter]

/// <summary>
/// Routable page at /parent-engagement that builds its whole UI in BuildRenderTree; the injected
/// ApiClient supplies both the session used for role checks and every data call.
/// </summary>
[Route("/parent-engagement")]
public class ParentEngagementDashboard : ComponentBase
{
    /// <summary>
    /// Page size for the student grid, used by both PagedStudents and TotalStudentPages; for
    /// example, 50 matching students give Ceiling(50 / 24.0) = 3 pages, and the last page holds 2.
    /// </summary>
    private const int StudentsPerPage = 24;
    /// <summary>
    /// Bare attribute added to every element this code opens. The same literal is also hard-coded
    /// inside each AddMarkupContent string and on the style tag, so changing this value means
    /// changing those strings too.
    /// </summary>
    private const string CssScope = "b-ffvk5zv9q7";

    /// <summary>
    /// Latest payload from GetParentEngagementDashboardAsync; it stays null until the first
    /// successful load and keeps its previous value if a later load throws.
    /// </summary>
    private ParentEngagementDashboardResponse dashboard;
    /// <summary>
    /// Chosen student's id; when it is null or no longer in the dashboard, SelectedStudent falls
    /// back to the first student.
    /// </summary>
    private long? selectedStudentId;
    /// <summary>
    /// Student and subject of the open conversation panel; the panel renders only when both are
    /// set, and CloseConversation clears both.
    /// </summary>
    private ParentEngagementStudentResponse activeStudent;
    private ParentEngagementSubjectResponse activeSubject;
    /// <summary>
    /// Single line shown in the status region. LoadAsync, SelectStudent and SendWhatsAppAsync clear
    /// it, while a failed load, a failed send and every WhatsApp result set it.
    /// </summary>
    private string statusMessage;
    /// <summary>
    /// True while SendAsync awaits the API, which disables the Send button and changes its label to
    /// Sending.
    /// </summary>
    private bool isSending;
    /// <summary>
    /// Key from WhatsAppKey for the subject whose WhatsApp request is in flight, or null when none
    /// is; only the button with a matching key shows as sending.
    /// </summary>
    private string sendingWhatsAppKey;
    /// <summary>
    /// Draft bound to the textarea; it is cleared when a panel opens or closes and after a
    /// successful send, but kept after a failed one.
    /// </summary>
    private string messageText = string.Empty;
    /// <summary>
    /// Starts true so that, once access passes, a render before the first load completes shows the
    /// loading skeleton instead of the empty-state panel; BuildRenderTree needs isLoading together
    /// with a null dashboard for that.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Filter inputs, where empty or whitespace means no filter; every change from the UI also
    /// resets studentPage to 1.
    /// </summary>
    private string studentSearch = string.Empty;
    private string selectedGrade = string.Empty;
    private string selectedSection = string.Empty;
    /// <summary>
    /// One-based page into FilteredStudents; only the pager buttons move it, clamped to
    /// 1..TotalStudentPages, and filter changes reset it.
    /// </summary>
    private int studentPage = 1;

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; }

    /// <summary>
    /// Route-level permission check for this page against the session's roles and permissions.
    /// LoadAsync and BuildRenderTree both test it, so without access no fetch happens and only the
    /// denial panel is shown.
    /// </summary>
    private bool HasAccess =>
        RoleAccessMatrix.CanAccessRoute("/parent-engagement", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// Decides whether each subject card shows a WhatsApp button; when false, the chat button is
    /// styled to span the full row instead.
    /// </summary>
    private bool CanUseWhatsApp => RoleAccessMatrix.CanUseParentTeacherWhatsApp(ApiClient.Session?.Roles);

    /// <summary>
    /// Only changes the wording of the WhatsApp success message: teachers are told the guardian was
    /// notified, and everyone else is told the subject teacher was.
    /// </summary>
    private bool IsTeacher => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["Teacher"]);

    /// <summary>
    /// Resolves the selection against the current dashboard so it survives reloads. The stored id
    /// is looked up first, and if it is missing or unmatched the first student is used; the result
    /// is null only when there is no dashboard or no students.
    /// </summary>
    private ParentEngagementStudentResponse SelectedStudent =>
        dashboard?.Students.FirstOrDefault(item => item.StudentId == selectedStudentId)
        ?? dashboard?.Students.FirstOrDefault();

    /// <summary>
    /// Filter and sort pipeline that re-runs on every read, because it is a property over a lazy
    /// query. Search text is trimmed and matched case-insensitively as a substring of name or code,
    /// while grade and section must match exactly. For example, search " ali " with grade "5" keeps
    /// grade-5 students whose name or code contains "ali", ordered by grade, section, then name.
    /// </summary>
    private IEnumerable<ParentEngagementStudentResponse> FilteredStudents =>
        (dashboard?.Students ?? Array.Empty<ParentEngagementStudentResponse>())
            .Where(student => string.IsNullOrWhiteSpace(studentSearch)
                || student.StudentName.Contains(studentSearch.Trim(), StringComparison.OrdinalIgnoreCase)
                || student.StudentCode.Contains(studentSearch.Trim(), StringComparison.OrdinalIgnoreCase))
            .Where(student => string.IsNullOrWhiteSpace(selectedGrade) || student.GradeName == selectedGrade)
            .Where(student => string.IsNullOrWhiteSpace(selectedSection) || student.SectionName == selectedSection)
            .OrderBy(student => student.GradeName)
            .ThenBy(student => student.SectionName)
            .ThenBy(student => student.StudentName);

    /// <summary>
    /// One page of the filtered list; page 2 skips (2 - 1) * 24 = 24 items and takes the next 24.
    /// </summary>
    private IEnumerable<ParentEngagementStudentResponse> PagedStudents =>
        FilteredStudents.Skip((studentPage - 1) * StudentsPerPage).Take(StudentsPerPage);

    /// <summary>
    /// Distinct, sorted, non-blank grades taken from all students, not only the filtered ones, so
    /// picking a section never narrows the grade list.
    /// </summary>
    private IReadOnlyList<string> GradeOptions =>
        (dashboard?.Students ?? Array.Empty<ParentEngagementStudentResponse>())
            .Select(student => student.GradeName)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct()
            .Order()
            .ToList();

    /// <summary>
    /// Built from section names in the same way as GradeOptions, and likewise not narrowed by the
    /// selected grade.
    /// </summary>
    private IReadOnlyList<string> SectionOptions =>
        (dashboard?.Students ?? Array.Empty<ParentEngagementStudentResponse>())
            .Select(student => student.SectionName)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(value => value)
            .Distinct()
            .Order()
            .ToList();

    /// <summary>
    /// Ceiling of the filtered count over the page size, floored at 1 so an empty result still
    /// reports one page: 0 students give Ceiling(0) = 0, which is raised to 1, and 48 students give
    /// exactly 2.
    /// </summary>
    private int TotalStudentPages =>
        Math.Max(1, (int)Math.Ceiling(FilteredStudents.Count() / (double)StudentsPerPage));

    protected override async Task OnInitializedAsync()
    {
        // Opened straight from its route, the page must restore the stored session before the
        // access check; inside Home the session is already loaded and this returns at once.
        await ApiClient.InitializeAsync();
        // Runs only after the session is in place, because the access check in LoadAsync reads it.
        await LoadAsync();
    }

    /// <summary>
    /// Fetches the dashboard and seeds the first selection. It serves the first load, the refresh
    /// button and every successful send, and it clears statusMessage, so callers that report an
    /// outcome must set their message after awaiting it.
    /// </summary>
    private async Task LoadAsync()
    {
        // Without access nothing is fetched, but isLoading must still drop to false so the refresh
        // button is enabled again.
        if (!HasAccess)
        {
            isLoading = false;
            return;
        }

        isLoading = true;
        statusMessage = null;
        try
        {
            // Replaces the whole object graph; references taken earlier, such as activeStudent and
            // activeSubject, keep pointing at the old objects.
            dashboard = await ApiClient.GetParentEngagementDashboardAsync();
            // Only the first load chooses a default. An existing choice is kept even if that
            // student disappeared, since SelectedStudent then falls back on its own.
            if (!selectedStudentId.HasValue)
            {
                selectedStudentId = dashboard?.Students.FirstOrDefault()?.StudentId;
            }
        }
        catch (Exception)
        {
            // Any failure is reduced to one generic message, and the previous dashboard, if any,
            // stays on screen.
            statusMessage = "Parent-teacher information is temporarily unavailable.";
        }
        finally
        {
            // Placed in finally so the refresh button and the skeleton state are released on both
            // success and failure.
            isLoading = false;
        }
    }

    /// <summary>
    /// Opens the modal panel for one subject of one student; the draft is reset so text never
    /// carries over between subjects.
    /// </summary>
    private void OpenConversation(ParentEngagementStudentResponse student, ParentEngagementSubjectResponse subject)
    {
        activeStudent = student;
        activeSubject = subject;
        messageText = string.Empty;
    }

    /// <summary>
    /// Invoked by the backdrop and by the close button; clearing either reference would hide the
    /// panel, and both are cleared together.
    /// </summary>
    private void CloseConversation()
    {
        activeStudent = null;
        activeSubject = null;
        messageText = string.Empty;
    }

    /// <summary>
    /// Used by both buttons on a student card; it only changes the summary below the directory and
    /// does not open a conversation.
    /// </summary>
    private void SelectStudent(ParentEngagementStudentResponse student)
    {
        selectedStudentId = student.StudentId;
        statusMessage = null;
    }

    /// <summary>
    /// Called by each filter binder so a narrower result never leaves the user on a page past its
    /// end.
    /// </summary>
    private void ResetStudentPage()
    {
        studentPage = 1;
    }

    private void PreviousStudentPage()
    {
        // Clamped at 1, so pressing previous on the first page has no effect.
        studentPage = Math.Max(1, studentPage - 1);
    }

    private void NextStudentPage()
    {
        // Clamped at the last page; for example, on page 3 of 3 it stays at 3.
        studentPage = Math.Min(TotalStudentPages, studentPage + 1);
    }

    /// <summary>
    /// Action behind Clear filters in the empty-result view; the empty strings match the All
    /// options of both dropdowns.
    /// </summary>
    private void ClearStudentFilters()
    {
        studentSearch = string.Empty;
        selectedGrade = string.Empty;
        selectedSection = string.Empty;
        studentPage = 1;
    }

    /// <summary>
    /// Posts the trimmed draft for the open conversation, then reloads so the new message appears.
    /// The guard mirrors the disabled rule of the Send button and covers an event that arrives
    /// anyway.
    /// </summary>
    private async Task SendAsync()
    {
        if (activeStudent is null || activeSubject is null || string.IsNullOrWhiteSpace(messageText))
        {
            return;
        }

        // Set before the await so the re-render during the call shows Sending and disables the
        // button.
        isSending = true;
        var (success, error) = await ApiClient.SendParentEngagementMessageAsync(new SendParentEngagementMessageRequest(
            activeStudent.StudentId,
            activeSubject.SubjectId,
            activeSubject.TeacherStaffId,
            messageText.Trim(),
            "WhatsApp"));
        isSending = false;

        // On failure the draft stays in the textarea for another try, and the API's error text is
        // shown when there is one.
        if (!success)
        {
            statusMessage = error ?? "Message could not be saved.";
            return;
        }

        // The ids are copied before LoadAsync because the reload swaps the dashboard objects, and
        // the old ones would still hold the previous message list.
        var studentId = activeStudent.StudentId;
        var subjectId = activeSubject.SubjectId;
        messageText = string.Empty;
        // LoadAsync also clears statusMessage, which removes any error left from an earlier
        // attempt.
        await LoadAsync();

        var refreshedStudent = dashboard?.Students.FirstOrDefault(item => item.StudentId == studentId);
        var refreshedSubject = refreshedStudent?.Subjects.FirstOrDefault(item => item.SubjectId == subjectId);
        // If the student or subject is gone after the reload, the panel keeps showing the old
        // objects instead of closing.
        if (refreshedStudent is not null && refreshedSubject is not null)
        {
            activeStudent = refreshedStudent;
            activeSubject = refreshedSubject;
        }
    }

    /// <summary>
    /// Queues a WhatsApp notice for one student, subject and teacher triple and reports the outcome
    /// in the status line; only the targeted button shows as sending meanwhile.
    /// </summary>
    private async Task SendWhatsAppAsync(ParentEngagementStudentResponse student, ParentEngagementSubjectResponse subject)
    {
        sendingWhatsAppKey = WhatsAppKey(student, subject);
        // Cleared before the call so an old message is not shown next to the Sending state.
        statusMessage = null;
        var (success, error) = await ApiClient.QueueParentTeacherWhatsAppAsync(
            new QueueParentTeacherWhatsAppRequest(student.StudentId, subject.SubjectId, subject.TeacherStaffId));
        sendingWhatsAppKey = null;

        if (success)
        {
            // Reloads only on success. LoadAsync clears statusMessage, which is why the message is
            // assigned afterwards rather than before.
            await LoadAsync();
        }

        // A failure shows the API error or a default text. The success wording depends on
        // IsTeacher and names the subject teacher for everyone who is not a teacher.
        statusMessage = !success
            ? error ?? "The WhatsApp message could not be queued."
            : IsTeacher
                ? "WhatsApp notification queued for the student's primary guardian. Delivery runs in the background."
                : "WhatsApp notification queued for " + subject.TeacherName + ". Delivery runs in the background.";
    }

    /// <summary>
    /// Compares composite keys rather than object references, so the match still holds after a
    /// reload replaces the objects.
    /// </summary>
    private bool IsWhatsAppSending(ParentEngagementStudentResponse student, ParentEngagementSubjectResponse subject)
    {
        return sendingWhatsAppKey == WhatsAppKey(student, subject);
    }

    /// <summary>
    /// Joins the three ids with colons; for example, student 12, subject 5 and teacher 7 give
    /// "12:5:7". The separator keeps different triples from producing the same text.
    /// </summary>
    private static string WhatsAppKey(ParentEngagementStudentResponse student, ParentEngagementSubjectResponse subject)
    {
        return $"{student.StudentId}:{subject.SubjectId}:{subject.TeacherStaffId}";
    }

    /// <summary>
    /// Takes the first letter of at most the first two space-separated words and upper-cases it.
    /// "ama kofi mensah" gives "AK", a single word gives one letter, and an empty or all-space
    /// string gives an empty result; the value must not be null.
    /// </summary>
    private static string Initials(string value)
    {
        return string.Join("", value
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Take(2)
            .Select(part => char.ToUpperInvariant(part[0])));
    }

    /// <summary>
    /// Writes the page with fixed sequence numbers: the title, the header with refresh, one of four
    /// states, then the status line, with the conversation panel and style block after the shell
    /// closes. The helper methods continue this numbering so each source position keeps its own
    /// number across renders, which the render diff relies on.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Parent-Teacher Connect")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "engagement-shell");
        builder.AddAttribute(6, CssScope);

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "engagement-head");
        builder.AddAttribute(9, CssScope);
        builder.AddMarkupContent(10, "<div b-ffvk5zv9q7><span b-ffvk5zv9q7>Parent-teacher partnership</span><h1 b-ffvk5zv9q7>Every child, teacher, and subject in one place</h1></div>\n        ");
        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "icon-button");
        // The refresh button reuses LoadAsync and is disabled while a load runs. During a refresh
        // the current content stays visible, because the skeleton requires a null dashboard.
        builder.AddAttribute(13, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddAttribute(14, "disabled", isLoading);
        builder.AddAttribute(15, "title", "Refresh");
        builder.AddAttribute(16, "aria-label", "Refresh parent-teacher information");
        builder.AddAttribute(17, CssScope);
        builder.AddMarkupContent(18, "<i class=\"bi bi-arrow-clockwise\" b-ffvk5zv9q7></i>");
        builder.CloseElement();
        builder.CloseElement();

        // Order matters here: access denial wins over everything, the skeleton shows only before
        // any dashboard exists, and an empty student list is treated like a missing dashboard.
        if (!HasAccess)
        {
            builder.AddMarkupContent(19, "<section class=\"state-panel\" b-ffvk5zv9q7>You do not have access to parent-teacher conversations.</section>");
        }
        else if (isLoading && dashboard is null)
        {
            builder.AddMarkupContent(20, "<section class=\"loading-grid\" aria-label=\"Loading parent information\" aria-busy=\"true\" b-ffvk5zv9q7><span b-ffvk5zv9q7></span><span b-ffvk5zv9q7></span><span b-ffvk5zv9q7></span></section>");
        }
        else if (dashboard is null || dashboard.Students.Count == 0)
        {
            builder.AddMarkupContent(21, "<section class=\"state-panel\" b-ffvk5zv9q7><i class=\"bi bi-person-exclamation\" b-ffvk5zv9q7></i><strong b-ffvk5zv9q7>No linked students or conversations found</strong><p b-ffvk5zv9q7>Ask school administration to verify the parent-student or teacher assignment link.</p></section>");
        }
        else
        {
            BuildStudentDirectory(builder);

            // Read once into a local, since the property searches the student list on each access.
            var selectedStudent = SelectedStudent;
            if (selectedStudent is not null)
            {
                BuildStudentSummary(builder, selectedStudent);
            }
        }

        // Rendered in every state, including denial and empty, so load and send outcomes are
        // always visible.
        if (!string.IsNullOrWhiteSpace(statusMessage))
        {
            builder.OpenElement(269, "div");
            builder.AddAttribute(270, "class", "status-message");
            builder.AddAttribute(271, "role", "status");
            builder.AddAttribute(272, CssScope);
            builder.AddContent(273, statusMessage);
            builder.CloseElement();
        }

        // Closes the shell; the panel below is a sibling, so its backdrop is not nested inside the
        // engagement-shell element.
        builder.CloseElement();

        // Both references must be set. SendAsync may leave old objects here, but it never leaves
        // just one of them null.
        if (activeStudent is not null && activeSubject is not null)
        {
            BuildConversationPanel(builder);
        }

        // The style block holds rules for the directory classes, and its sequence number follows
        // the range used by the conversation panel.
        builder.AddMarkupContent(341, "<style b-ffvk5zv9q7>\n    .student-directory { display: grid; gap: .85rem; padding: 1rem; background: #fff; border: 1px solid #d9e3df; border-radius: 8px; }\n    .directory-head { display: flex; align-items: end; justify-content: space-between; gap: 1rem; }\n    .directory-head > div:first-child > span { color: #39705d; font-size: .68rem; font-weight: 800; text-transform: uppercase; }\n    .directory-head h2 { margin: .08rem 0; font-family: \"Space Grotesk\", \"Segoe UI\", sans-serif; font-size: 1.15rem; }\n    .directory-head p { margin: 0; color: #718286; font-size: .78rem; }\n    .directory-filters { display: grid; grid-template-columns: minmax(220px, 1fr) 145px 125px; gap: .55rem; align-items: end; }\n    .directory-filters label { display: grid; gap: .25rem; }\n    .directory-filters label > span { color: #607578; font-size: .67rem; font-weight: 700; text-transform: uppercase; }\n    .directory-filters input, .directory-filters select { width: 100%; height: 2.35rem; border: 1px solid #dbe4f5; border-radius: 6px; background: #fff; color: #18333a; font: inherit; font-size: .8rem; outline: none; }\n    .directory-filters input:focus, .directory-filters select:focus { border-color: #28765d; box-shadow: 0 0 0 2px rgba(40, 118, 93, .12); }\n    .student-search { position: relative; }\n    .student-search i { position: absolute; left: .7rem; bottom: .68rem; color: #718982; }\n    .student-search input { padding: 0 .7rem 0 2rem; }\n    .directory-filters select { padding: 0 .55rem; }\n    .student-grid { display: grid; grid-template-columns: repeat(auto-fill, minmax(245px, 1fr)); gap: .5rem; max-height: 355px; overflow-y: auto; padding: .1rem .2rem .1rem .1rem; scrollbar-width: thin; }\n    .student-item { display: grid; grid-template-columns: minmax(0, 1fr) 2.4rem; align-items: center; min-height: 4.25rem; border: 1px solid #d9e3df; border-radius: 7px; background: #fbfcfc; transition: border-color 150ms ease, box-shadow 150ms ease; }\n    .student-item:hover { border-color: #a9c7bc; box-shadow: 0 3px 10px rgba(26, 75, 61, .08); }\n    .student-item.active { border-color: #24745b; background: #f1f8f5; box-shadow: inset 3px 0 #24745b; }\n    .student-select { display: grid; grid-template-columns: 2.35rem minmax(0, 1fr); align-items: center; gap: .6rem; min-width: 0; height: 100%; padding: .5rem; border: 0; background: transparent; text-align: left; color: #18333a; }\n    .student-avatar { display: grid; place-items: center; width: 2.35rem; height: 2.35rem; border-radius: 50%; background: #e4f0eb; color: #23634f; font-size: .72rem; font-weight: 800; }\n    .student-identity { display: grid; min-width: 0; }\n    .student-identity strong, .student-identity small, .student-identity em { overflow: hidden; text-overflow: ellipsis; white-space: nowrap; }\n    .student-identity strong { font-size: .82rem; }\n    .student-identity small { color: #718286; font-size: .68rem; }\n    .student-identity em { margin-top: .15rem; color: #39705d; font-size: .67rem; font-style: normal; font-weight: 700; }\n    .student-chat { position: relative; display: grid; place-items: center; width: 2.15rem; height: 2.15rem; border: 1px solid #bad7cc; border-radius: 6px; background: #e9f4f0; color: #17624d; }\n    .student-chat:hover { border-color: #17624d; background: #17624d; color: #fff; }\n    .student-chat span { position: absolute; right: -.2rem; top: -.3rem; display: grid; place-items: center; min-width: 1.05rem; height: 1.05rem; padding: 0 .2rem; border: 2px solid #fff; border-radius: 1rem; background: #d68a17; color: #fff; font-size: .55rem; font-weight: 800; }\n    .directory-pages { display: flex; align-items: center; justify-content: flex-end; gap: .7rem; color: #607578; font-size: .72rem; }\n    .directory-pages div { display: flex; gap: .3rem; }\n    .directory-pages button { display: grid; place-items: center; width: 2rem; height: 2rem; border: 1px solid #dbe4f5; border-radius: 5px; background: #fff; color: #28634f; }\n    .directory-pages button:disabled { opacity: .4; }\n    .directory-empty { display: flex; align-items: center; justify-content: center; gap: .55rem; min-height: 7rem; color: #718286; }\n    .directory-empty button { border: 0; background: transparent; color: #17624d; font-weight: 700; text-decoration: underline; }\n\n    @media (max-width: 900px) {\n        .directory-head { display: grid; align-items: start; }\n        .directory-filters { grid-template-columns: minmax(200px, 1fr) 1fr 1fr; width: 100%; }\n        .student-grid { grid-template-columns: repeat(auto-fill, minmax(220px, 1fr)); }\n    }\n\n    @media (max-width: 600px) {\n        .student-directory { padding: .75rem; }\n        .directory-filters { grid-template-columns: 1fr 1fr; }\n        .student-search { grid-column: 1 / -1; }\n        .student-grid { grid-template-columns: 1fr; max-height: 420px; }\n        .directory-pages { justify-content: space-between; }\n        .child-summary { scroll-margin-top: 5rem; }\n    }\n</style>");
    }

    /// <summary>
    /// Renders the directory card: a header with the match count, a search box and two filter
    /// dropdowns, then either an empty-result view or the current page of student cards with an
    /// optional pager.
    /// </summary>
    private void BuildStudentDirectory(RenderTreeBuilder builder)
    {
        builder.OpenElement(22, "section");
        builder.AddAttribute(23, "class", "student-directory");
        builder.AddAttribute(24, "aria-label", "Student directory");
        builder.AddAttribute(25, CssScope);

        builder.OpenElement(26, "header");
        builder.AddAttribute(27, "class", "directory-head");
        builder.AddAttribute(28, CssScope);
        builder.OpenElement(29, "div");
        builder.AddAttribute(30, CssScope);
        builder.AddMarkupContent(31, "<span b-ffvk5zv9q7>Student directory</span>");
        builder.AddMarkupContent(32, "<h2 b-ffvk5zv9q7>Find a student</h2>");
        builder.OpenElement(33, "p");
        builder.AddAttribute(34, CssScope);
        // Shows the filtered count against the total, for example "7 of 52 students". dashboard is
        // non-null here because BuildRenderTree calls this only in the content state.
        builder.AddContent(35, FilteredStudents.Count());
        builder.AddContent(36, " of ");
        builder.AddContent(37, dashboard.Students.Count);
        builder.AddContent(38, " students");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(39, "\n                ");

        builder.OpenElement(40, "div");
        builder.AddAttribute(41, "class", "directory-filters");
        builder.AddAttribute(42, CssScope);

        builder.OpenElement(43, "label");
        builder.AddAttribute(44, "class", "student-search");
        builder.AddAttribute(45, CssScope);
        builder.AddMarkupContent(46, "<i class=\"bi bi-search\" aria-hidden=\"true\" b-ffvk5zv9q7></i>");
        builder.OpenElement(47, "input");
        builder.AddAttribute(48, "type", "search");
        builder.AddAttribute(49, "placeholder", "Search name or student code");
        builder.AddAttribute(50, "aria-label", "Search students by name or code");
        builder.AddAttribute(51, "value", BindConverter.FormatValue(studentSearch));
        // Binds on oninput so the grid filters on each keystroke, and resets the page in the same
        // handler.
        builder.AddAttribute(52, "oninput", EventCallback.Factory.CreateBinder(this, (string value) =>
        {
            studentSearch = value;
            ResetStudentPage();
        }, studentSearch));
        // Marks value as the attribute this event updates, so the renderer keeps what the user
        // typed instead of overwriting it.
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(53, CssScope);
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(54, "\n                    ");

        builder.OpenElement(55, "label");
        builder.AddAttribute(56, CssScope);
        builder.AddMarkupContent(57, "<span b-ffvk5zv9q7>Grade</span>");
        builder.OpenElement(58, "select");
        builder.AddAttribute(59, "aria-label", "Filter students by grade");
        builder.AddAttribute(60, "value", BindConverter.FormatValue(selectedGrade));
        // The select uses onchange, and the chosen grade string is compared exactly with GradeName
        // in FilteredStudents.
        builder.AddAttribute(61, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
        {
            selectedGrade = value;
            ResetStudentPage();
        }, selectedGrade));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(62, CssScope);
        // The empty value is the no-filter choice, since the filters test IsNullOrWhiteSpace.
        builder.OpenElement(63, "option");
        builder.AddAttribute(64, "value");
        builder.AddAttribute(65, CssScope);
        builder.AddContent(66, "All grades");
        builder.CloseElement();
        foreach (var grade in GradeOptions)
        {
            builder.OpenElement(67, "option");
            builder.AddAttribute(68, "value", grade);
            builder.AddAttribute(69, CssScope);
            builder.AddContent(70, grade);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(71, "\n                    ");

        builder.OpenElement(72, "label");
        builder.AddAttribute(73, CssScope);
        builder.AddMarkupContent(74, "<span b-ffvk5zv9q7>Section</span>");
        builder.OpenElement(75, "select");
        builder.AddAttribute(76, "aria-label", "Filter students by section");
        builder.AddAttribute(77, "value", BindConverter.FormatValue(selectedSection));
        builder.AddAttribute(78, "onchange", EventCallback.Factory.CreateBinder(this, (string value) =>
        {
            selectedSection = value;
            ResetStudentPage();
        }, selectedSection));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(79, CssScope);
        builder.OpenElement(80, "option");
        builder.AddAttribute(81, "value");
        builder.AddAttribute(82, CssScope);
        builder.AddContent(83, "All sections");
        builder.CloseElement();
        foreach (var section in SectionOptions)
        {
            builder.OpenElement(84, "option");
            builder.AddAttribute(85, "value", section);
            builder.AddAttribute(86, CssScope);
            builder.AddContent(87, section);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();

        // When the current page has no students, the clear-filters prompt replaces the grid.
        if (!PagedStudents.Any())
        {
            builder.OpenElement(88, "div");
            builder.AddAttribute(89, "class", "directory-empty");
            builder.AddAttribute(90, CssScope);
            builder.AddMarkupContent(91, "<i class=\"bi bi-search\" aria-hidden=\"true\" b-ffvk5zv9q7></i>");
            builder.AddMarkupContent(92, "<span b-ffvk5zv9q7>No students match these filters.</span>");
            builder.OpenElement(93, "button");
            builder.AddAttribute(94, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClearStudentFilters));
            builder.AddAttribute(95, CssScope);
            builder.AddContent(96, "Clear filters");
            builder.CloseElement();
            builder.CloseElement();
        }
        else
        {
            builder.OpenElement(97, "div");
            builder.AddAttribute(98, "class", "student-grid");
            builder.AddAttribute(99, CssScope);
            foreach (var student in PagedStudents)
            {
                // Compared with SelectedStudent rather than selectedStudentId, so the fallback
                // first student is highlighted when nothing was chosen.
                var isSelected = student.StudentId == SelectedStudent?.StudentId;
                // Badge total across all subjects; for example, 3 and 2 messages give 5, and no
                // badge is drawn for 0.
                var messageCount = student.Subjects.Sum(subject => subject.Messages.Count);

                builder.OpenElement(100, "article");
                // Yields "student-item active", or "student-item " with a trailing space, which
                // class parsing ignores.
                builder.AddAttribute(101, "class", "student-item " + (isSelected ? "active" : null));
                builder.AddAttribute(102, CssScope);

                builder.OpenElement(103, "button");
                builder.AddAttribute(104, "class", "student-select");
                // The lambda captures the loop variable, and foreach gives each iteration its own
                // variable, so each card selects its own student.
                builder.AddAttribute(105, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectStudent(student)));
                builder.AddAttribute(106, "aria-pressed", isSelected);
                builder.AddAttribute(107, CssScope);
                builder.OpenElement(108, "span");
                builder.AddAttribute(109, "class", "student-avatar");
                builder.AddAttribute(110, CssScope);
                builder.AddContent(111, Initials(student.StudentName));
                builder.CloseElement();
                builder.AddMarkupContent(112, "\n                                ");
                builder.OpenElement(113, "span");
                builder.AddAttribute(114, "class", "student-identity");
                builder.AddAttribute(115, CssScope);
                builder.OpenElement(116, "strong");
                builder.AddAttribute(117, CssScope);
                builder.AddContent(118, student.StudentName);
                builder.CloseElement();
                builder.OpenElement(119, "small");
                builder.AddAttribute(120, CssScope);
                builder.AddContent(121, student.StudentCode);
                builder.CloseElement();
                builder.OpenElement(122, "em");
                builder.AddAttribute(123, CssScope);
                builder.AddContent(124, student.GradeName);
                // The section is appended only when present, giving for example "Grade 5 · B", or
                // just the grade.
                builder.AddContent(125, string.IsNullOrWhiteSpace(student.SectionName) ? "" : " · " + student.SectionName);
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(126, "\n                            ");

                builder.OpenElement(127, "button");
                builder.AddAttribute(128, "class", "student-chat");
                // Does the same as the main button: it selects the student so their subject cards
                // appear below, where chats are opened.
                builder.AddAttribute(129, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SelectStudent(student)));
                builder.AddAttribute(130, "title", "Open conversations for " + student.StudentName);
                builder.AddAttribute(131, "aria-label", "Open conversations for " + student.StudentName);
                builder.AddAttribute(132, CssScope);
                builder.AddMarkupContent(133, "<i class=\"bi bi-chat-dots-fill\" aria-hidden=\"true\" b-ffvk5zv9q7></i>");
                if (messageCount > 0)
                {
                    builder.OpenElement(134, "span");
                    builder.AddAttribute(135, CssScope);
                    builder.AddContent(136, messageCount);
                    builder.CloseElement();
                }
                builder.CloseElement();

                builder.CloseElement();
            }
            builder.CloseElement();

            // The pager is hidden when every match fits on one page.
            if (TotalStudentPages > 1)
            {
                builder.OpenElement(137, "footer");
                builder.AddAttribute(138, "class", "directory-pages");
                builder.AddAttribute(139, CssScope);
                builder.OpenElement(140, "span");
                builder.AddAttribute(141, CssScope);
                builder.AddContent(142, "Page ");
                builder.AddContent(143, studentPage);
                builder.AddContent(144, " of ");
                builder.AddContent(145, TotalStudentPages);
                builder.CloseElement();
                builder.OpenElement(146, "div");
                builder.AddAttribute(147, CssScope);
                builder.OpenElement(148, "button");
                builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousStudentPage));
                // These disabled states mirror the clamps in PreviousStudentPage and
                // NextStudentPage.
                builder.AddAttribute(150, "disabled", studentPage == 1);
                builder.AddAttribute(151, "title", "Previous students");
                builder.AddAttribute(152, "aria-label", "Previous student page");
                builder.AddAttribute(153, CssScope);
                builder.AddMarkupContent(154, "<i class=\"bi bi-chevron-left\" b-ffvk5zv9q7></i>");
                builder.CloseElement();
                builder.OpenElement(155, "button");
                builder.AddAttribute(156, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextStudentPage));
                builder.AddAttribute(157, "disabled", studentPage == TotalStudentPages);
                builder.AddAttribute(158, "title", "Next students");
                builder.AddAttribute(159, "aria-label", "Next student page");
                builder.AddAttribute(160, CssScope);
                builder.AddMarkupContent(161, "<i class=\"bi bi-chevron-right\" b-ffvk5zv9q7></i>");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Renders the selected student's header with three counts, then one card per subject showing
    /// position, teacher, latest score and the chat and WhatsApp actions.
    /// </summary>
    private void BuildStudentSummary(RenderTreeBuilder builder, ParentEngagementStudentResponse selectedStudent)
    {
        builder.OpenElement(162, "section");
        builder.AddAttribute(163, "class", "child-summary");
        builder.AddAttribute(164, "id", "student-conversations");
        builder.AddAttribute(165, CssScope);

        builder.OpenElement(166, "div");
        builder.AddAttribute(167, CssScope);
        builder.OpenElement(168, "span");
        builder.AddAttribute(169, "class", "child-avatar");
        builder.AddAttribute(170, CssScope);
        builder.AddContent(171, Initials(selectedStudent.StudentName));
        builder.CloseElement();
        builder.OpenElement(172, "div");
        builder.AddAttribute(173, CssScope);
        builder.AddMarkupContent(174, "<span b-ffvk5zv9q7>Student profile</span>");
        builder.OpenElement(175, "h2");
        builder.AddAttribute(176, CssScope);
        builder.AddContent(177, selectedStudent.StudentName);
        builder.CloseElement();
        builder.OpenElement(178, "p");
        builder.AddAttribute(179, CssScope);
        builder.AddContent(180, selectedStudent.GradeName);
        builder.AddContent(181, string.IsNullOrWhiteSpace(selectedStudent.SectionName) ? "" : " · Section " + selectedStudent.SectionName);
        builder.AddMarkupContent(182, " · ");
        builder.AddContent(183, selectedStudent.CampusName);
        builder.AddMarkupContent(184, " · ");
        builder.AddContent(185, selectedStudent.StudentCode);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(186, "\n                ");

        builder.OpenElement(187, "dl");
        builder.AddAttribute(188, CssScope);
        builder.OpenElement(189, "div");
        builder.AddAttribute(190, CssScope);
        builder.AddMarkupContent(191, "<dt b-ffvk5zv9q7>Subjects</dt>");
        builder.OpenElement(192, "dd");
        builder.AddAttribute(193, CssScope);
        builder.AddContent(194, selectedStudent.Subjects.Count);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(195, "div");
        builder.AddAttribute(196, CssScope);
        builder.AddMarkupContent(197, "<dt b-ffvk5zv9q7>Results available</dt>");
        builder.OpenElement(198, "dd");
        builder.AddAttribute(199, CssScope);
        // Counts subjects that have a SubjectPosition, which the cards below also treat as a
        // published result.
        builder.AddContent(200, selectedStudent.Subjects.Count(item => item.SubjectPosition.HasValue));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(201, "div");
        builder.AddAttribute(202, CssScope);
        builder.AddMarkupContent(203, "<dt b-ffvk5zv9q7>Conversations</dt>");
        builder.OpenElement(204, "dd");
        builder.AddAttribute(205, CssScope);
        // Counts subjects with at least one message, not the message total shown on the directory
        // badge.
        builder.AddContent(206, selectedStudent.Subjects.Count(item => item.Messages.Count > 0));
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(207, "section");
        builder.AddAttribute(208, "class", "subject-grid");
        builder.AddAttribute(209, CssScope);
        foreach (var subject in selectedStudent.Subjects)
        {
            builder.OpenElement(210, "article");
            builder.AddAttribute(211, "class", "subject-card");
            builder.AddAttribute(212, CssScope);

            builder.OpenElement(213, "header");
            builder.AddAttribute(214, CssScope);
            builder.OpenElement(215, "div");
            builder.AddAttribute(216, CssScope);
            builder.AddMarkupContent(217, "<span b-ffvk5zv9q7>Subject</span>");
            builder.OpenElement(218, "h3");
            builder.AddAttribute(219, CssScope);
            builder.AddContent(220, subject.SubjectName);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(221, "span");
            // Adds the published class only when a position exists; otherwise the class string
            // ends with a space.
            builder.AddAttribute(222, "class", "position " + (subject.SubjectPosition.HasValue ? "published" : null));
            builder.AddAttribute(223, CssScope);
            builder.AddMarkupContent(224, "<small b-ffvk5zv9q7>Position</small>");
            builder.OpenElement(225, "strong");
            builder.AddAttribute(226, CssScope);
            // Shows a position such as "#3", or a dash when there is none.
            builder.AddContent(227, subject.SubjectPosition.HasValue ? $"#{subject.SubjectPosition}" : "-");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(228, "\n                        ");

            builder.OpenElement(229, "div");
            builder.AddAttribute(230, "class", "teacher-row");
            builder.AddAttribute(231, CssScope);
            builder.OpenElement(232, "span");
            builder.AddAttribute(233, "class", "teacher-avatar");
            builder.AddAttribute(234, CssScope);
            builder.AddContent(235, Initials(subject.TeacherName));
            builder.CloseElement();
            builder.OpenElement(236, "div");
            builder.AddAttribute(237, CssScope);
            builder.AddMarkupContent(238, "<small b-ffvk5zv9q7>Subject teacher</small>");
            builder.OpenElement(239, "strong");
            builder.AddAttribute(240, CssScope);
            builder.AddContent(241, subject.TeacherName);
            builder.CloseElement();
            builder.OpenElement(242, "span");
            builder.AddAttribute(243, CssScope);
            // The format 0.# keeps at most one decimal and drops a zero decimal, so 72.46 shows
            // 72.5 and 87.0 shows 87.
            builder.AddContent(244, subject.Percentage.HasValue
                ? $"Latest published score {subject.Percentage:0.#}%"
                : "Published result not available");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(245, "\n                        ");

            builder.OpenElement(246, "div");
            builder.AddAttribute(247, "class", "subject-actions");
            builder.AddAttribute(248, CssScope);
            builder.OpenElement(249, "button");
            builder.AddAttribute(250, "class", "chat-button");
            // When the WhatsApp button is absent, this inline style stretches the chat button
            // across all grid columns.
            builder.AddAttribute(251, "style", CanUseWhatsApp ? null : "grid-column: 1 / -1");
            // Captures selectedStudent and this iteration's subject so the panel opens for exactly
            // this card.
            builder.AddAttribute(252, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenConversation(selectedStudent, subject)));
            builder.AddAttribute(253, CssScope);
            builder.AddMarkupContent(254, "<i class=\"bi bi-chat-dots\" b-ffvk5zv9q7></i>");
            builder.AddMarkupContent(255, "<span b-ffvk5zv9q7>School chat</span>");
            if (subject.Messages.Count > 0)
            {
                builder.OpenElement(256, "em");
                builder.AddAttribute(257, CssScope);
                builder.AddContent(258, subject.Messages.Count);
                builder.CloseElement();
            }
            builder.CloseElement();

            if (CanUseWhatsApp)
            {
                // Computed once per card and used for both the disabled state and the label.
                var isWhatsAppSending = IsWhatsAppSending(selectedStudent, subject);
                builder.OpenElement(259, "button");
                builder.AddAttribute(260, "class", "whatsapp-button");
                builder.AddAttribute(261, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SendWhatsAppAsync(selectedStudent, subject)));
                builder.AddAttribute(262, "disabled", isWhatsAppSending);
                builder.AddAttribute(263, "title", "Send through the school WhatsApp provider");
                builder.AddAttribute(264, CssScope);
                builder.AddMarkupContent(265, "<i class=\"bi bi-whatsapp\" b-ffvk5zv9q7></i>");
                builder.OpenElement(266, "span");
                builder.AddAttribute(267, CssScope);
                builder.AddContent(268, isWhatsAppSending ? "Sending" : "WhatsApp");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();

            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Modal conversation view for activeStudent and activeSubject: a header with a close button,
    /// the message history, and a composer bound to messageText whose button calls SendAsync.
    /// </summary>
    private void BuildConversationPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(274, "div");
        builder.AddAttribute(275, "class", "chat-backdrop");
        builder.AddAttribute(276, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseConversation));
        builder.AddAttribute(277, CssScope);

        builder.OpenElement(278, "section");
        builder.AddAttribute(279, "class", "chat-panel");
        // Stops clicks inside the panel from bubbling to the backdrop, whose handler would
        // otherwise close the conversation.
        builder.AddEventStopPropagationAttribute(280, "onclick", true);
        builder.AddAttribute(281, "aria-label", "Conversation with " + activeSubject.TeacherName);
        builder.AddAttribute(282, CssScope);

        builder.OpenElement(283, "header");
        builder.AddAttribute(284, CssScope);
        builder.OpenElement(285, "div");
        builder.AddAttribute(286, CssScope);
        builder.OpenElement(287, "span");
        builder.AddAttribute(288, CssScope);
        builder.AddContent(289, activeSubject.SubjectName);
        builder.AddMarkupContent(290, " · ");
        builder.AddContent(291, activeStudent.StudentName);
        builder.CloseElement();
        builder.OpenElement(292, "h2");
        builder.AddAttribute(293, CssScope);
        builder.AddContent(294, activeSubject.TeacherName);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(295, "button");
        builder.AddAttribute(296, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseConversation));
        builder.AddAttribute(297, "aria-label", "Close conversation");
        builder.AddAttribute(298, "title", "Close");
        builder.AddAttribute(299, CssScope);
        builder.AddMarkupContent(300, "<i class=\"bi bi-x-lg\" b-ffvk5zv9q7></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(301, "\n            ");

        builder.OpenElement(302, "div");
        builder.AddAttribute(303, "class", "message-history");
        builder.AddAttribute(304, CssScope);
        // The placeholder shows only when there are no messages, and the loop below then adds
        // nothing.
        if (activeSubject.Messages.Count == 0)
        {
            builder.AddMarkupContent(305, "<div class=\"empty-chat\" b-ffvk5zv9q7><i class=\"bi bi-chat-heart\" b-ffvk5zv9q7></i><strong b-ffvk5zv9q7>Start the conversation</strong><p b-ffvk5zv9q7>Your message and the teacher's replies will remain available to authorized school leadership.</p></div>");
        }
        foreach (var message in activeSubject.Messages)
        {
            builder.OpenElement(306, "article");
            builder.AddAttribute(307, "class", "message");
            builder.AddAttribute(308, CssScope);
            builder.OpenElement(309, "header");
            builder.AddAttribute(310, CssScope);
            builder.OpenElement(311, "strong");
            builder.AddAttribute(312, CssScope);
            builder.AddContent(313, message.SenderName);
            builder.CloseElement();
            builder.OpenElement(314, "span");
            builder.AddAttribute(315, CssScope);
            builder.AddContent(316, message.SenderRole);
            builder.AddMarkupContent(317, " · ");
            // Converted to local time, then formatted with day, short month and a 12-hour clock.
            builder.AddContent(318, message.SentAt.ToLocalTime().ToString("dd MMM, h:mm tt"));
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(319, "p");
            builder.AddAttribute(320, CssScope);
            builder.AddContent(321, message.MessageBody);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(322, "\n            ");

        builder.OpenElement(323, "footer");
        builder.AddAttribute(324, CssScope);
        builder.OpenElement(325, "textarea");
        // Length limit enforced by the browser; the text is trimmed again when sent.
        builder.AddAttribute(326, "maxlength", "2000");
        builder.AddAttribute(327, "placeholder", "Write a respectful message about this subject");
        builder.AddAttribute(328, "aria-label", "Message");
        builder.AddAttribute(329, "value", BindConverter.FormatValue(messageText));
        // The draft is committed on every input event, so messageText and the Send button's
        // disabled state follow what has been typed.
        builder.AddAttribute(330, "oninput", EventCallback.Factory.CreateBinder(this, (string value) => messageText = value, messageText));
        builder.SetUpdatesAttributeName("value");
        builder.AddAttribute(331, CssScope);
        builder.CloseElement();
        builder.OpenElement(332, "button");
        builder.AddAttribute(333, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SendAsync));
        // Uses the same blank-text condition that SendAsync checks, plus isSending to block a
        // second send while one is pending.
        builder.AddAttribute(334, "disabled", isSending || string.IsNullOrWhiteSpace(messageText));
        builder.AddAttribute(335, "title", "Send message");
        builder.AddAttribute(336, CssScope);
        builder.AddMarkupContent(337, "<i class=\"bi bi-send-fill\" b-ffvk5zv9q7></i>");
        builder.OpenElement(338, "span");
        builder.AddAttribute(339, CssScope);
        builder.AddContent(340, isSending ? "Sending" : "Send");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
