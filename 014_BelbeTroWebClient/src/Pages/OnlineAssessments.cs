/*
 * Runs a routed Blazor page where staff build, preview and publish timed multiple-choice
 * assessments, and where students see their assigned papers and start them. BuildRenderTree draws
 * exactly one view, chosen from the shared `loading`, `preview` and `editing` fields and the
 * student role: the loading notice, the student list, a server-paged preview, the editor, or the
 * paper library. Event handlers change those fields and the mutable `draft` model, and Blazor then
 * renders again. OnAfterRenderAsync has to finish before any list holds data. In the editor,
 * RequestSave validates the draft and opens a confirmation dialog, and only that dialog calls
 * SaveAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Both routes render the same component. The optional `action` query string read through the
/// Action property can open the editor as soon as the data has loaded.
/// </summary>
[Route("/exams/online")]
[Route("/online-assessments")]
public class OnlineAssessments : ComponentBase
{
    /// <summary>
    /// One page size serves both views. It is the number of draft questions per editor page, and it
    /// is sent to the server as the page size for preview requests. Changing it changes both at
    /// once.
    /// </summary>
    private const int QuestionsPerPage = 25;
    /// <summary>
    /// Used only by StartAsync, to move a student to the attempt page once the server has created
    /// an attempt.
    /// </summary>
    [Inject]
    private NavigationManager Navigation { get; set; } = null!;
    /// <summary>
    /// Every server call and the current session (roles and permissions) go through this client.
    /// OnAfterRenderAsync awaits InitializeAsync on it before the first role check that loads data.
    /// </summary>
    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = null!;
    /// <summary>
    /// Bound from the `?action=` query string. Only the value "create" is checked,
    /// case-insensitively, in OnAfterRenderAsync, where it opens a new draft for non-students.
    /// </summary>
    [SupplyParameterFromQuery(Name = "action")]
    public string? Action { get; set; }
    /// <summary>
    /// True while the editor is shown. BuildRenderTree checks `preview` before this flag, so an
    /// open preview hides the editor. EditAsync clears `preview` before it sets this flag.
    /// </summary>
    private bool editing;
    /// <summary>
    /// Set around the save request in SaveAsync. While it is true the Save button is disabled and
    /// reads "Saving...", which stops a second submit.
    /// </summary>
    private bool saving;
    /// <summary>
    /// True while LoadQuestionsAsync reads and sends a file. It disables the Load button. The
    /// finally block in that method resets it, and so does ResetImport.
    /// </summary>
    private bool importing;
    /// <summary>
    /// Controls the modal summary drawn after the editor. RequestSave sets it only after
    /// ValidateDraft passes. SaveAsync, CancelEdit and CancelSaveConfirmation clear it.
    /// </summary>
    private bool confirmingSave;
    /// <summary>
    /// A single status or error line shared by the student view and the editor. NewDraft,
    /// EditAsync, CancelEdit, SaveAsync and StartAsync clear it before starting new work.
    /// </summary>
    private string? message;
    /// <summary>
    /// The file chosen for import. It stays null when the extension or size check fails, and it is
    /// cleared again after a successful import. The Load button is enabled only when it is set.
    /// </summary>
    private IBrowserFile? questionPaperFile;
    /// <summary>
    /// Holds one server page of a paper preview, not the whole paper. When it is non-null the
    /// preview view replaces the library and the editor.
    /// </summary>
    private OnlineAssessmentPreviewPageResponse? preview;
    /// <summary>
    /// Starts true, so the first render shows the loading notice before any data exists.
    /// OnAfterRenderAsync sets it to false only after the lists are filled.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// A 1-based page over FilteredQuestions, not over all draft questions. Every change to the
    /// filter or the question list resets or clamps it.
    /// </summary>
    private int questionPage = 1;
    /// <summary>
    /// A 1-based page number sent to the preview endpoint. It changes only after a page request
    /// returns a result.
    /// </summary>
    private int previewPage = 1;
    /// <summary>
    /// Free-text search for the student picker. It is updated on every keystroke through `oninput`.
    /// </summary>
    private string studentSearch = "";
    private string paperSearch = "";
    /// <summary>
    /// "All" turns the status filter off. Any other value must match a paper's Status, ignoring
    /// case.
    /// </summary>
    private string statusFilter = "All";
    /// <summary>
    /// One of "All", "Answered" or "Unanswered". Any other value would match nothing in
    /// FilteredQuestions, and the empty-state heading also prints it in lowercase.
    /// </summary>
    private string answerFilter = "All";
    /// <summary>
    /// Messages shown above the question list. They come from the local file checks, from the
    /// server import response, and from the summaries LoadQuestionsAsync adds itself.
    /// </summary>
    private List<string> importWarnings = [];
    /// <summary>
    /// Paper summaries from the server. It is reloaded after each save or publish so that the
    /// library and its counters stay current.
    /// </summary>
    private List<OnlineAssessmentSummaryResponse> assessments = [];
    /// <summary>
    /// Lookup lists for the editor's dropdowns and the preview header. They are loaded only for
    /// non-students, so for students they stay empty.
    /// </summary>
    private List<ExamTermResponse> terms = [];
    private List<CampusResponse> campuses = [];
    private List<GradeLevelResponse> grades = [];
    private List<SectionResponse> sections = [];
    private List<SubjectResponse> subjects = [];
    private List<StudentOnboardingRowResponse> students = [];
    /// <summary>
    /// The editable paper. It is replaced as a whole by NewDraft and EditAsync. The render code and
    /// the binders write to its fields and to its nested question and option objects in place.
    /// </summary>
    private DraftModel draft = new();
    /// <summary>
    /// The session is read on every call and not cached. A missing session counts as not a student,
    /// so the staff views and staff data loading apply.
    /// </summary>
    private bool IsStudent
    {
        get
        {
            AuthResponse? session = ApiClient.Session;
            return session is not null && session.Roles.Contains("Student");
        }
    }
    /// <summary>
    /// Publishing is allowed with the SuperAdmin role or the named publish permission. PublishAsync
    /// checks this again before calling the server, in addition to hiding the button.
    /// </summary>
    private bool CanPublish => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"]) || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, ["Academics.OnlineAssessment.Publish"]);
    /// <summary>
    /// A question counts as missing an answer when none of its options has IsCorrect set. A
    /// question with no options at all is also counted here.
    /// </summary>
    private int MissingAnswerCount => draft.Questions.Count(question => !question.Options.Any(option => option.IsCorrect));
    private int AnsweredCount => draft.Questions.Count - MissingAnswerCount;
    /// <summary>
    /// Applies the answer filter to the draft questions in their list order. It is evaluated again
    /// on each access, so counts and pages always reflect the current edits.
    /// </summary>
    private IEnumerable<QuestionModel> FilteredQuestions => draft.Questions.Where(question => answerFilter == "All" || (answerFilter == "Answered" && question.Options.Any(option => option.IsCorrect)) || (answerFilter == "Unanswered" && !question.Options.Any(option => option.IsCorrect)));
    private int FilteredQuestionCount => FilteredQuestions.Count();
    /// <summary>
    /// Page count over the filtered questions, with a minimum of 1. For example, 51 questions give
    /// ceil(51 / 25) = 3 pages, and 0 questions give 1 page instead of 0, so questionPage 1 stays
    /// valid.
    /// </summary>
    private int QuestionPageCount => Math.Max(1, (int)Math.Ceiling(FilteredQuestionCount / (double)QuestionsPerPage));
    /// <summary>
    /// The 1-based number of the first question on the page, or 0 when nothing matches. For
    /// example, page 3 starts at (3 - 1) * 25 + 1 = 51.
    /// </summary>
    private int FirstVisibleQuestion => FilteredQuestionCount == 0 ? 0 : (questionPage - 1) * QuestionsPerPage + 1;
    /// <summary>
    /// Capped by the filtered total. With 51 questions, page 3 ends at min(75, 51) = 51, and with 0
    /// questions it gives 0.
    /// </summary>
    private int LastVisibleQuestion => Math.Min(questionPage * QuestionsPerPage, FilteredQuestionCount);
    /// <summary>
    /// Skips whole earlier pages and takes up to 25 questions. It relies on questionPage already
    /// being within 1 to QuestionPageCount.
    /// </summary>
    private IEnumerable<QuestionModel> VisibleQuestions => FilteredQuestions.Skip((questionPage - 1) * QuestionsPerPage).Take(QuestionsPerPage);
    /// <summary>
    /// Derived from the server-reported TotalQuestions, because the preview holds only one page of
    /// questions. For example, 60 questions give 3 pages.
    /// </summary>
    private int PreviewPageCount => preview is null ? 1 : Math.Max(1, (int)Math.Ceiling(preview.TotalQuestions / (double)QuestionsPerPage));
    /// <summary>
    /// Gives the index of the first question on the current preview page. It also sets the `start`
    /// of the ordered list, so that page 2 numbers from 26.
    /// </summary>
    private int FirstPreviewQuestion => (previewPage - 1) * QuestionsPerPage + 1;
    private int LastPreviewQuestion => preview is null ? 0 : Math.Min(previewPage * QuestionsPerPage, preview.TotalQuestions);
    /// <summary>
    /// Only sorts the questions. The server has already limited the preview to the requested page,
    /// so no Skip or Take is applied here.
    /// </summary>
    private IEnumerable<OnlineAssessmentQuestionInput> VisiblePreviewQuestions => preview is null ? Enumerable.Empty<OnlineAssessmentQuestionInput>() : preview.Questions.OrderBy(question => question.SortOrder);
    /// <summary>
    /// Both filters must pass. The search text matches title, subject name or grade name as a
    /// case-insensitive substring, and blank search text matches everything.
    /// </summary>
    private IEnumerable<OnlineAssessmentSummaryResponse> FilteredAssessments => assessments.Where(item => (statusFilter == "All" || item.Status.Equals(statusFilter, StringComparison.OrdinalIgnoreCase)) && (string.IsNullOrWhiteSpace(paperSearch) || item.Title.Contains(paperSearch, StringComparison.OrdinalIgnoreCase) || item.SubjectName.Contains(paperSearch, StringComparison.OrdinalIgnoreCase) || item.GradeName.Contains(paperSearch, StringComparison.OrdinalIgnoreCase)));
    /// <summary>
    /// A campus or grade of 0 means "not chosen" and does not filter. So before a campus and grade
    /// are picked, every loaded section is offered.
    /// </summary>
    private IEnumerable<SectionResponse> FilteredSections => sections.Where(section => (draft.CampusId == 0L || section.CampusId == draft.CampusId) && (draft.GradeLevelId == 0L || section.GradeLevelId == draft.GradeLevelId));
    /// <summary>
    /// Lists active students matching the draft's campus, grade and optional section, plus the
    /// search text on name, code or roll number. A missing roll number never matches. At most 100
    /// rows are shown.
    /// </summary>
    private IEnumerable<StudentOnboardingRowResponse> FilteredStudents => students.Where(student => student.IsActive && (draft.CampusId == 0 || student.CampusId == draft.CampusId) && (draft.GradeLevelId == 0 || student.GradeLevelId == draft.GradeLevelId) && (!draft.SectionId.HasValue || student.SectionId == draft.SectionId) && (string.IsNullOrWhiteSpace(studentSearch) || student.StudentName.Contains(studentSearch, StringComparison.OrdinalIgnoreCase) || student.StudentCode.Contains(studentSearch, StringComparison.OrdinalIgnoreCase) || (student.RollNumber?.Contains(studentSearch, StringComparison.OrdinalIgnoreCase) == true))).Take(100);
    /// <summary>
    /// Draws the title and header, then exactly one body view chosen in priority order: loading,
    /// student, preview, editor, library. The style blocks are added last on every render.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the browser tab title through the framework's PageTitle component.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Online Assessments")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");
        builder.OpenElement(4, "header");
        builder.AddAttribute(5, "class", "oa-head");
        builder.AddMarkupContent(6, "<div><span>Online assessment</span><h1>Assessment Workspace</h1><p>Create timed MCQ papers, choose the audience, and publish them to students.</p></div>");
        // The header's create button is shown only to staff on the library view. It is hidden
        // while the editor or a preview is open.
        if (!IsStudent && !editing && preview is null)
        {
            builder.OpenElement(7, "button");
            builder.AddAttribute(8, "class", "btn btn-primary");
            builder.AddAttribute(9, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewDraft));
            builder.AddMarkupContent(10, "<i class=\"bi bi-plus-lg\"></i> Create assessment");
            builder.CloseElement();
        }
        builder.CloseElement();
        // The order of checks matters. `loading` wins first, so that neither the student view nor
        // the staff views draw before the data arrives.
        if (loading)
        {
            builder.AddMarkupContent(11, "<div class=\"oa-state\">Loading assessments...</div>");
        }
        else if (IsStudent)
        {
            RenderStudentAssessments(builder);
        }
        else if (preview is not null)
        {
            RenderPreview(builder);
        }
        else if (editing)
        {
            RenderEditor(builder);
        }
        else
        {
            RenderLibrary(builder);
        }
        // The styles are added on every render path, including the loading state, so the classes
        // used by each view are always defined.
        RenderStyles(builder);
    }
    /// <summary>
    /// Lists every assessment the server returned for the student, without search or status
    /// filtering. Each entry has a start button, followed by any message from a failed start.
    /// </summary>
    private void RenderStudentAssessments(RenderTreeBuilder builder)
    {
        builder.OpenElement(12, "section");
        builder.AddAttribute(13, "class", "oa-workspace");
        builder.OpenElement(14, "div");
        builder.AddAttribute(15, "class", "oa-section-head");
        builder.AddMarkupContent(16, "<div><span class=\"oa-kicker\">Student workspace</span><h2>Available assessments</h2></div>");
        builder.OpenElement(17, "span");
        builder.AddAttribute(18, "class", "oa-count");
        builder.AddContent(19, assessments.Count);
        builder.AddContent(20, " available");
        builder.CloseElement();
        builder.CloseElement();
        if (assessments.Count == 0)
        {
            builder.AddMarkupContent(21, "<div class=\"oa-empty\"><i class=\"bi bi-clipboard-check\"></i><h3>No assessments available</h3><p>Published assessments assigned to you will appear here.</p></div>");
        }
        else
        {
            builder.OpenElement(22, "div");
            builder.AddAttribute(23, "class", "oa-list");
            foreach (OnlineAssessmentSummaryResponse item in assessments)
            {
                builder.OpenElement(24, "article");
                builder.AddMarkupContent(25, "<div class=\"oa-item-icon\"><i class=\"bi bi-journal-check\"></i></div>");
                builder.OpenElement(26, "div");
                builder.AddAttribute(27, "class", "oa-item-copy");
                builder.OpenElement(28, "strong");
                builder.AddContent(29, item.Title);
                builder.CloseElement();
                builder.OpenElement(30, "small");
                builder.AddContent(31, item.SubjectName);
                builder.AddMarkupContent(32, " · ");
                builder.AddContent(33, item.QuestionCount);
                builder.AddMarkupContent(34, " questions · ");
                builder.AddContent(35, item.MaximumMarks);
                builder.AddContent(36, " marks");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(37, "button");
                builder.AddAttribute(38, "class", "btn btn-primary");
                // The lambda captures this iteration's `item`, so each button starts its own
                // assessment.
                builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartAsync(item.AssessmentId)));
                builder.AddContent(40, "Start assessment");
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        // Shows the error that StartAsync stores when the server refuses to start an attempt.
        if (!string.IsNullOrWhiteSpace(message))
        {
            builder.OpenElement(739, "p");
            builder.AddAttribute(740, "class", "oa-message");
            builder.AddContent(741, message);
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    /// <summary>
    /// Draws the fetched preview page as a question paper: a toolbar, header and metadata, the
    /// instructions, pagers above and below the list, the questions with correct options marked,
    /// and an answer key for the visible page only.
    /// </summary>
    private void RenderPreview(RenderTreeBuilder builder)
    {
        // The preview view is drawn only when `preview` is non-null, so the null-forgiving
        // operator holds here.
        OnlineAssessmentPreviewPageResponse paper = preview!;
        builder.OpenElement(41, "section");
        builder.AddAttribute(42, "class", "paper-preview");
        builder.OpenElement(43, "div");
        builder.AddAttribute(44, "class", "preview-toolbar");
        builder.OpenElement(45, "button");
        builder.AddAttribute(46, "class", "btn btn-light");
        builder.AddAttribute(47, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ClosePreview));
        builder.AddMarkupContent(48, "<i class=\"bi bi-arrow-left\"></i> Back to papers");
        builder.CloseElement();
        builder.OpenElement(49, "div");
        // The Edit button depends only on Draft status. The library's edit button also requires
        // CanManage on the summary.
        if (paper.Status == "Draft")
        {
            builder.OpenElement(50, "button");
            builder.AddAttribute(51, "class", "btn btn-light");
            // The lambda reads `preview!` when the button is clicked, not when it is rendered, so
            // it uses whatever page is loaded at that moment.
            builder.AddAttribute(52, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditAsync(preview!.AssessmentId)));
            builder.AddMarkupContent(53, "<i class=\"bi bi-pencil\"></i> Edit");
            builder.CloseElement();
        }
        // Publishing needs both Draft status and the publish right. PublishAsync checks the right
        // a second time.
        if (paper.Status == "Draft" && CanPublish)
        {
            builder.OpenElement(54, "button");
            builder.AddAttribute(55, "class", "btn btn-primary");
            builder.AddAttribute(56, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PublishAsync(preview!.AssessmentId)));
            builder.AddMarkupContent(57, "<i class=\"bi bi-broadcast\"></i> Publish paper");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(58, "\n            ");
        builder.OpenElement(59, "article");
        builder.AddAttribute(60, "class", "paper-sheet");
        builder.OpenElement(61, "header");
        builder.AddMarkupContent(62, "<span>Question paper preview</span>");
        builder.OpenElement(63, "h2");
        builder.AddContent(64, paper.Title);
        builder.CloseElement();
        builder.OpenElement(65, "p");
        // The ids are resolved against the locally loaded lookups. An id that is not found falls
        // back to a generic word such as "Term".
        builder.AddContent(66, TermName(paper.ExamTermId));
        builder.AddMarkupContent(67, " · ");
        builder.AddContent(68, GradeName(paper.GradeLevelId));
        builder.AddMarkupContent(69, " · ");
        builder.AddContent(70, SubjectName(paper.SubjectId));
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(71, "div");
        builder.AddAttribute(72, "class", "paper-meta");
        builder.OpenElement(73, "span");
        builder.OpenElement(74, "strong");
        builder.AddContent(75, paper.TotalQuestions);
        builder.CloseElement();
        builder.AddContent(76, " Questions");
        builder.CloseElement();
        builder.OpenElement(77, "span");
        builder.OpenElement(78, "strong");
        // The "0.##" format drops trailing zeros. For example, 40.50 shows as "40.5" and 40.00 as
        // "40".
        builder.AddContent(79, paper.AssessableMarks.ToString("0.##"));
        builder.CloseElement();
        builder.AddContent(80, " Assessable marks");
        builder.CloseElement();
        builder.OpenElement(81, "span");
        builder.OpenElement(82, "strong");
        builder.AddContent(83, paper.PassPercentage.ToString("0.##"));
        builder.AddContent(84, "%");
        builder.CloseElement();
        builder.AddContent(85, " Pass mark");
        builder.CloseElement();
        builder.OpenElement(86, "span");
        builder.OpenElement(87, "strong");
        builder.AddContent(88, paper.MaxAttempts);
        builder.CloseElement();
        builder.AddContent(89, " Attempt");
        // Adds the plural "s" for every count except exactly 1, so 0 shows "Attempts".
        builder.AddContent(90, paper.MaxAttempts == 1 ? "" : "s");
        builder.CloseElement();
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(paper.InstructionsHtml))
        {
            builder.OpenElement(91, "div");
            builder.AddAttribute(92, "class", "paper-instructions");
            builder.AddMarkupContent(93, "<strong>Instructions</strong>");
            builder.OpenElement(94, "div");
            // Casting to MarkupString inserts the instructions as raw HTML instead of encoded
            // text. The question stems and options below are inserted the same way.
            builder.AddContent(95, (MarkupString)paper.InstructionsHtml);
            builder.CloseElement();
            builder.CloseElement();
        }
        // The pager is drawn only when the server total spans more than one page of 25.
        if (PreviewPageCount > 1)
        {
            builder.OpenElement(96, "nav");
            builder.AddAttribute(97, "class", "question-pages preview-pages");
            builder.AddAttribute(98, "aria-label", "Preview pages");
            builder.OpenElement(99, "button");
            builder.AddAttribute(100, "class", "btn btn-light");
            // The buttons are disabled at the ends. The handlers also check the bounds themselves.
            builder.AddAttribute(101, "disabled", previewPage == 1);
            builder.AddAttribute(102, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPreviewPage));
            builder.AddMarkupContent(103, "<i class=\"bi bi-chevron-left\"></i> Previous");
            builder.CloseElement();
            builder.OpenElement(104, "strong");
            builder.AddContent(105, "Questions ");
            builder.AddContent(106, FirstPreviewQuestion);
            builder.AddMarkupContent(107, "–");
            builder.AddContent(108, LastPreviewQuestion);
            builder.AddContent(109, " of ");
            builder.AddContent(110, paper.TotalQuestions);
            builder.CloseElement();
            builder.OpenElement(111, "span");
            builder.AddContent(112, "Page ");
            builder.AddContent(113, previewPage);
            builder.AddContent(114, " of ");
            builder.AddContent(115, PreviewPageCount);
            builder.CloseElement();
            builder.OpenElement(116, "button");
            builder.AddAttribute(117, "class", "btn btn-light");
            builder.AddAttribute(118, "disabled", previewPage == PreviewPageCount);
            builder.AddAttribute(119, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPreviewPage));
            builder.AddMarkupContent(120, "Next <i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(121, "ol");
        builder.AddAttribute(122, "class", "preview-questions");
        // The `start` attribute keeps the list numbering continuous across server pages. Page 3
        // starts its list at 51.
        builder.AddAttribute(123, "start", FirstPreviewQuestion);
        foreach (OnlineAssessmentQuestionInput question in VisiblePreviewQuestions)
        {
            builder.OpenElement(124, "li");
            // A question with no correct option gets the `unanswered` class, which gives it the
            // orange marker defined in RenderStyles.
            builder.AddAttribute(125, "class", !HasAnswer(question) ? "unanswered" : null);
            builder.OpenElement(126, "div");
            builder.AddAttribute(127, "class", "preview-stem");
            builder.AddContent(128, (MarkupString)question.StemHtml);
            builder.CloseElement();
            builder.OpenElement(129, "div");
            builder.AddAttribute(130, "class", "preview-options");
            // Options are sorted by SortOrder so that the letters follow stored order.
            // OptionLetter turns SortOrder 1 into A, 2 into B, and so on.
            foreach (OnlineAssessmentOptionInput option in question.Options.OrderBy(x => x.SortOrder))
            {
                builder.OpenElement(131, "div");
                builder.AddAttribute(132, "class", option.IsCorrect ? "correct" : null);
                builder.OpenElement(133, "span");
                builder.AddContent(134, OptionLetter(option.SortOrder));
                builder.CloseElement();
                builder.OpenElement(135, "div");
                builder.AddContent(136, (MarkupString)option.ContentHtml);
                builder.CloseElement();
                if (option.IsCorrect)
                {
                    builder.AddMarkupContent(137, "<i class=\"bi bi-check-circle-fill\" title=\"Correct answer\"></i>");
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(138, "small");
            builder.AddContent(139, question.Marks.ToString("0.##"));
            builder.AddMarkupContent(140, " mark(s) · ");
            builder.AddContent(141, question.TimeLimitSeconds);
            builder.AddMarkupContent(142, " seconds · ");
            builder.AddContent(143, question.Difficulty);
            if (!HasAnswer(question))
            {
                builder.AddMarkupContent(144, "<strong>· Not included until answered</strong>");
            }
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // A second pager at the bottom of the list. It calls the same handlers, so both pagers
        // stay in step.
        if (PreviewPageCount > 1)
        {
            builder.OpenElement(145, "nav");
            builder.AddAttribute(146, "class", "question-pages bottom preview-pages");
            builder.AddAttribute(147, "aria-label", "Preview pages");
            builder.OpenElement(148, "button");
            builder.AddAttribute(149, "class", "btn btn-light");
            builder.AddAttribute(150, "disabled", previewPage == 1);
            builder.AddAttribute(151, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousPreviewPage));
            builder.AddMarkupContent(152, "<i class=\"bi bi-chevron-left\"></i> Previous");
            builder.CloseElement();
            builder.OpenElement(153, "span");
            builder.AddContent(154, "Page ");
            builder.AddContent(155, previewPage);
            builder.AddContent(156, " of ");
            builder.AddContent(157, PreviewPageCount);
            builder.CloseElement();
            builder.OpenElement(158, "button");
            builder.AddAttribute(159, "class", "btn btn-light");
            builder.AddAttribute(160, "disabled", previewPage == PreviewPageCount);
            builder.AddAttribute(161, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextPreviewPage));
            builder.AddMarkupContent(162, "Next <i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }
        // The answer key covers only the questions on the current page. Each question is labelled
        // by its own SortOrder, not by its position in the list.
        builder.OpenElement(163, "footer");
        builder.AddMarkupContent(164, "<strong>Answer key for this page</strong>");
        builder.OpenElement(165, "div");
        foreach (OnlineAssessmentQuestionInput question in VisiblePreviewQuestions)
        {
            // Looks for the single option marked correct. When none is marked, `correct` is null
            // and the entry shows "Not provided" with the `missing` class.
            OnlineAssessmentOptionInput? correct = question.Options.SingleOrDefault(x => x.IsCorrect);
            builder.OpenElement(166, "span");
            builder.AddAttribute(167, "class", correct is null ? "missing" : null);
            builder.AddContent(168, question.SortOrder);
            builder.AddContent(169, ": ");
            builder.AddContent(170, correct is not null ? OptionLetter(correct.SortOrder).ToString() : "Not provided");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    /// <summary>
    /// Draws the paper builder: the details panel, the audience choice with an optional student
    /// picker, document import, answer-status filter tabs, paged question cards with option
    /// editors, a sticky action bar, and the save confirmation when requested.
    /// </summary>
    private void RenderEditor(RenderTreeBuilder builder)
    {
        builder.OpenElement(171, "section");
        builder.AddAttribute(172, "class", "oa-editor");
        builder.OpenElement(173, "div");
        builder.AddAttribute(174, "class", "oa-editor-head");
        builder.OpenElement(175, "div");
        builder.AddMarkupContent(176, "<span class=\"oa-kicker\">Paper builder</span>");
        builder.OpenElement(177, "h2");
        // A draft loaded through EditAsync carries its AssessmentId. A draft from NewDraft has a
        // null id, and that sets the heading.
        builder.AddContent(178, draft.AssessmentId.HasValue ? "Edit online assessment" : "New online assessment");
        builder.CloseElement();
        builder.AddMarkupContent(179, "<p>Complete the setup, then add questions and mark one correct option for each.</p>");
        builder.CloseElement();
        builder.OpenElement(180, "button");
        builder.AddAttribute(181, "class", "icon-btn");
        builder.AddAttribute(182, "title", "Close editor");
        builder.AddAttribute(183, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        builder.AddMarkupContent(184, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(185, "\n            ");
        builder.OpenElement(186, "div");
        builder.AddAttribute(187, "class", "oa-panel");
        builder.AddMarkupContent(188, "<h3><span>1</span> Assessment details</h3>");
        builder.OpenElement(189, "div");
        builder.AddAttribute(190, "class", "oa-fields oa-details");
        builder.OpenElement(191, "label");
        builder.AddAttribute(192, "class", "oa-wide");
        builder.AddContent(193, "Assessment title");
        builder.OpenElement(194, "input");
        builder.AddAttribute(195, "placeholder", "e.g. Algebra readiness quiz");
        // Each field uses the standard two-way binding pair: the value is formatted for display,
        // and a binder writes it back to the draft on `onchange`, so edits apply when the field
        // loses focus.
        builder.AddAttribute(196, "value", BindConverter.FormatValue(draft.Title));
        builder.AddAttribute(197, "onchange", EventCallback.Factory.CreateBinder(this, value => draft.Title = value ?? "", draft.Title));
        // Tells the renderer that this event updates the `value` attribute, so the input keeps
        // what the user typed between renders.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(198, "label");
        builder.AddContent(199, "Exam term");
        builder.OpenElement(200, "select");
        // The placeholder option carries 0, which ValidateDraft rejects as "not selected". The
        // campus, grade and subject dropdowns use the same rule.
        builder.AddAttribute(201, "value", BindConverter.FormatValue(draft.ExamTermId));
        builder.AddAttribute(202, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => draft.ExamTermId = value, draft.ExamTermId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(203, "option");
        builder.AddAttribute(204, "value", "0");
        builder.AddContent(205, "Select term");
        builder.CloseElement();
        foreach (ExamTermResponse term in terms)
        {
            builder.OpenElement(206, "option");
            builder.AddAttribute(207, "value", term.ExamTermId);
            builder.AddContent(208, term.TermName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(209, "label");
        builder.AddContent(210, "Campus");
        builder.OpenElement(211, "select");
        // Changing the campus also narrows FilteredSections and FilteredStudents, because both
        // read draft.CampusId on the next render.
        builder.AddAttribute(212, "value", BindConverter.FormatValue(draft.CampusId));
        builder.AddAttribute(213, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => draft.CampusId = value, draft.CampusId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(214, "option");
        builder.AddAttribute(215, "value", "0");
        builder.AddContent(216, "Select campus");
        builder.CloseElement();
        foreach (CampusResponse campus in campuses)
        {
            builder.OpenElement(217, "option");
            builder.AddAttribute(218, "value", campus.CampusId);
            builder.AddContent(219, campus.CampusName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(220, "label");
        builder.AddContent(221, "Grade");
        builder.OpenElement(222, "select");
        builder.AddAttribute(223, "value", BindConverter.FormatValue(draft.GradeLevelId));
        builder.AddAttribute(224, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => draft.GradeLevelId = value, draft.GradeLevelId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(225, "option");
        builder.AddAttribute(226, "value", "0");
        builder.AddContent(227, "Select grade");
        builder.CloseElement();
        foreach (GradeLevelResponse grade in grades)
        {
            builder.OpenElement(228, "option");
            builder.AddAttribute(229, "value", grade.GradeLevelId);
            builder.AddContent(230, grade.GradeName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(231, "label");
        builder.AddContent(232, "Section");
        builder.OpenElement(233, "select");
        // SectionId is nullable, so "All sections" maps to no section. SaveAsync also sends null
        // for any section id that is not positive.
        builder.AddAttribute(234, "value", BindConverter.FormatValue(draft.SectionId));
        builder.AddAttribute(235, "onchange", EventCallback.Factory.CreateBinder(this, (long? value) => draft.SectionId = value, draft.SectionId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(236, "option");
        // The value attribute is added without a value, giving the "All sections" option no
        // section id.
        builder.AddAttribute(237, "value");
        builder.AddContent(238, "All sections");
        builder.CloseElement();
        // Only sections matching the chosen campus and grade are offered. A SectionId chosen
        // earlier is not cleared when those filters change.
        foreach (SectionResponse section in FilteredSections)
        {
            builder.OpenElement(239, "option");
            builder.AddAttribute(240, "value", section.SectionId);
            builder.AddContent(241, section.SectionName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(242, "label");
        builder.AddContent(243, "Subject");
        builder.OpenElement(244, "select");
        builder.AddAttribute(245, "value", BindConverter.FormatValue(draft.SubjectId));
        builder.AddAttribute(246, "onchange", EventCallback.Factory.CreateBinder(this, (long value) => draft.SubjectId = value, draft.SubjectId));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(247, "option");
        builder.AddAttribute(248, "value", "0");
        builder.AddContent(249, "Select subject");
        builder.CloseElement();
        foreach (SubjectResponse subject in subjects)
        {
            builder.OpenElement(250, "option");
            builder.AddAttribute(251, "value", subject.SubjectId);
            builder.AddContent(252, subject.SubjectName);
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(253, "label");
        builder.AddContent(254, "Available from");
        builder.OpenElement(255, "input");
        builder.AddAttribute(256, "type", "datetime-local");
        // The format matches the value string of an HTML datetime-local input. The invariant
        // culture keeps parsing independent of the browser locale.
        builder.AddAttribute(257, "value", BindConverter.FormatValue(draft.AvailableFrom, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.AddAttribute(258, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => draft.AvailableFrom = value, draft.AvailableFrom, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(259, "label");
        builder.AddContent(260, "Available until");
        builder.OpenElement(261, "input");
        builder.AddAttribute(262, "type", "datetime-local");
        builder.AddAttribute(263, "value", BindConverter.FormatValue(draft.AvailableUntil, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.AddAttribute(264, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => draft.AvailableUntil = value, draft.AvailableUntil, "yyyy-MM-ddTHH:mm:ss", CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(265, "label");
        builder.AddContent(266, "Pass percentage");
        builder.OpenElement(267, "input");
        builder.AddAttribute(268, "type", "number");
        builder.AddAttribute(269, "min", "0");
        builder.AddAttribute(270, "max", "100");
        // The 0 to 100 range applies only in the browser input. ValidateDraft does not check
        // PassPercentage or MaxAttempts.
        builder.AddAttribute(271, "value", BindConverter.FormatValue(draft.PassPercentage, CultureInfo.InvariantCulture));
        builder.AddAttribute(272, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => draft.PassPercentage = value, draft.PassPercentage, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(273, "label");
        builder.AddContent(274, "Allowed attempts");
        builder.OpenElement(275, "input");
        builder.AddAttribute(276, "type", "number");
        builder.AddAttribute(277, "min", "1");
        builder.AddAttribute(278, "max", "10");
        // The attempts input allows 1 to 10 in the browser. The stored value is sent as entered.
        builder.AddAttribute(279, "value", BindConverter.FormatValue(draft.MaxAttempts, CultureInfo.InvariantCulture));
        builder.AddAttribute(280, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => draft.MaxAttempts = value, draft.MaxAttempts, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(281, "\n            ");
        builder.OpenElement(282, "label");
        builder.AddContent(283, "Instructions");
        builder.OpenElement(284, "textarea");
        builder.AddAttribute(285, "rows", "3");
        builder.AddAttribute(286, "placeholder", "Instructions shown before students begin the assessment");
        // Stored as entered. The preview later inserts this text as raw markup, so any HTML typed
        // here is rendered there.
        builder.AddAttribute(287, "value", BindConverter.FormatValue(draft.InstructionsHtml));
        builder.AddAttribute(288, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => draft.InstructionsHtml = value, draft.InstructionsHtml));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(289, "\n            ");
        builder.OpenElement(290, "div");
        builder.AddAttribute(291, "class", "oa-toggles");
        builder.OpenElement(292, "label");
        builder.OpenElement(293, "input");
        builder.AddAttribute(294, "type", "checkbox");
        builder.AddAttribute(295, "checked", BindConverter.FormatValue(draft.ShuffleQuestions));
        // Checkboxes bind through the `checked` attribute instead of `value`. That is why
        // SetUpdatesAttributeName names "checked".
        builder.AddAttribute(296, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => draft.ShuffleQuestions = value, draft.ShuffleQuestions));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(297, " Shuffle questions");
        builder.CloseElement();
        builder.OpenElement(298, "label");
        builder.OpenElement(299, "input");
        builder.AddAttribute(300, "type", "checkbox");
        builder.AddAttribute(301, "checked", BindConverter.FormatValue(draft.ShuffleOptions));
        builder.AddAttribute(302, "onchange", EventCallback.Factory.CreateBinder(this, (bool value) => draft.ShuffleOptions = value, draft.ShuffleOptions));
        builder.SetUpdatesAttributeName("checked");
        builder.CloseElement();
        builder.AddContent(303, " Shuffle options");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(304, "\n            ");
        builder.OpenElement(305, "div");
        builder.AddAttribute(306, "class", "oa-panel");
        builder.AddMarkupContent(307, "<h3><span>2</span> Student audience</h3>");
        builder.OpenElement(308, "div");
        builder.AddAttribute(309, "class", "audience-modes");
        builder.OpenElement(310, "label");
        // Audience is held as the string "Class" or "Selected". The CSS class and the checked
        // state are both derived from it on every render.
        builder.AddAttribute(311, "class", draft.Audience == "Class" ? "selected" : null);
        builder.OpenElement(312, "input");
        builder.AddAttribute(313, "type", "radio");
        builder.AddAttribute(314, "name", "audience");
        builder.AddAttribute(315, "checked", draft.Audience == "Class");
        // The radios share the name "audience", so the browser keeps one checked. Each handler
        // only records its mode.
        builder.AddAttribute(316, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectClassAudience));
        builder.CloseElement();
        builder.AddMarkupContent(317, "<i class=\"bi bi-people\"></i>");
        builder.AddMarkupContent(318, "<span><strong>Whole class</strong><small>Assign to all students in the selected grade and section.</small></span>");
        builder.CloseElement();
        builder.OpenElement(319, "label");
        builder.AddAttribute(320, "class", draft.Audience == "Selected" ? "selected" : null);
        builder.OpenElement(321, "input");
        builder.AddAttribute(322, "type", "radio");
        builder.AddAttribute(323, "name", "audience");
        builder.AddAttribute(324, "checked", draft.Audience == "Selected");
        builder.AddAttribute(325, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, SelectStudentAudience));
        builder.CloseElement();
        builder.AddMarkupContent(326, "<i class=\"bi bi-person-check\"></i>");
        builder.AddMarkupContent(327, "<span><strong>Selected students</strong><small>Choose individual learners from the selected class.</small></span>");
        builder.CloseElement();
        builder.CloseElement();
        // The picker appears only in "Selected" mode. Student ids picked earlier remain in the set
        // after switching back to "Class", but SaveAsync sends them only for "Selected".
        if (draft.Audience == "Selected")
        {
            builder.OpenElement(328, "div");
            builder.AddAttribute(329, "class", "student-picker");
            builder.OpenElement(330, "div");
            builder.AddAttribute(331, "class", "student-picker-head");
            builder.OpenElement(332, "label");
            builder.AddContent(333, "Find students");
            builder.OpenElement(334, "input");
            builder.AddAttribute(335, "placeholder", "Search name, code, or roll number");
            builder.AddAttribute(336, "value", BindConverter.FormatValue(studentSearch));
            // The search binds on `oninput`, not `onchange`, so the student list filters as the
            // user types.
            builder.AddAttribute(337, "oninput", EventCallback.Factory.CreateBinder(this, value => studentSearch = value ?? "", studentSearch));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(338, "span");
            // Counts every selected id, including students now hidden by the filters or the
            // 100-row limit.
            builder.AddContent(339, draft.SelectedStudentIds.Count);
            builder.AddContent(340, " selected");
            builder.CloseElement();
            builder.CloseElement();
            // With no campus or grade chosen, every active student matches the filters. This
            // message therefore appears only when the search or filters exclude all students.
            if (!FilteredStudents.Any())
            {
                builder.AddMarkupContent(341, "<p class=\"student-empty\">Choose a campus and grade, or change the search to find students.</p>");
            }
            else
            {
                builder.OpenElement(342, "div");
                builder.AddAttribute(343, "class", "student-grid");
                foreach (StudentOnboardingRowResponse student in FilteredStudents)
                {
                    builder.OpenElement(344, "label");
                    builder.OpenElement(345, "input");
                    builder.AddAttribute(346, "type", "checkbox");
                    // The checked state is read from the HashSet, so it survives filtering and
                    // re-rendering.
                    builder.AddAttribute(347, "checked", draft.SelectedStudentIds.Contains(student.StudentId));
                    // Captures this student's id. ToggleStudent adds it or removes it.
                    builder.AddAttribute(348, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => ToggleStudent(student.StudentId)));
                    builder.CloseElement();
                    builder.OpenElement(349, "span");
                    builder.OpenElement(350, "strong");
                    builder.AddContent(351, student.StudentName);
                    builder.CloseElement();
                    builder.OpenElement(352, "small");
                    builder.AddContent(353, student.StudentCode);
                    builder.AddMarkupContent(354, " · ");
                    builder.AddContent(355, student.RollNumber ?? "No roll number");
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(356, "\n            ");
        builder.OpenElement(357, "section");
        builder.AddAttribute(358, "class", "question-import");
        builder.AddAttribute(359, "aria-labelledby", "question-import-title");
        builder.AddMarkupContent(360, "<div class=\"question-import-icon\"><i class=\"bi bi-file-earmark-arrow-up\"></i></div>");
        builder.AddMarkupContent(361, "<div class=\"question-import-copy\"><span class=\"oa-kicker\">Import existing paper</span><h3 id=\"question-import-title\">Load questions from Word or PDF</h3><p>Choose a numbered MCQ paper. Questions and options will be added below for verification and editing.</p><small>PDF or Word .docx, up to 10 MB</small></div>");
        builder.OpenElement(362, "label");
        builder.AddAttribute(363, "class", "question-file-picker");
        builder.AddMarkupContent(364, "<i class=\"bi bi-paperclip\"></i>");
        builder.OpenElement(365, "span");
        // Shows the accepted file's name. After a rejected or imported file it falls back to the
        // prompt.
        builder.AddContent(366, questionPaperFile?.Name ?? "Choose file");
        builder.CloseElement();
        // The InputFile component is placed inside the label. The CSS stretches it invisibly over
        // the label, so a click anywhere opens the file dialog.
        builder.OpenComponent<InputFile>(367);
        builder.AddComponentParameter(368, "OnChange", EventCallback.Factory.Create<InputFileChangeEventArgs>(this, SelectQuestionPaper));
        builder.AddComponentParameter(369, "accept", ".pdf,.docx");
        builder.CloseComponent();
        builder.CloseElement();
        builder.OpenElement(370, "button");
        builder.AddAttribute(371, "class", "btn btn-light");
        // The Load button is disabled without a valid file and while a load is running, which
        // prevents overlapping imports.
        builder.AddAttribute(372, "disabled", questionPaperFile is null || importing);
        builder.AddAttribute(373, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadQuestionsAsync));
        builder.AddMarkupContent(374, "<i class=\"bi bi-magic\"></i> ");
        builder.AddContent(375, importing ? "Loading..." : "Load questions");
        builder.CloseElement();
        builder.CloseElement();
        // Shows validation, server and summary messages from the last file selection or import.
        if (importWarnings.Count > 0)
        {
            builder.OpenElement(376, "div");
            builder.AddAttribute(377, "class", "import-feedback");
            builder.AddAttribute(378, "role", "status");
            foreach (string warning in importWarnings)
            {
                builder.OpenElement(379, "span");
                builder.AddMarkupContent(380, "<i class=\"bi bi-exclamation-circle\"></i> ");
                builder.AddContent(381, warning);
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.OpenElement(382, "div");
        builder.AddAttribute(383, "class", "oa-question-heading");
        builder.OpenElement(384, "div");
        builder.AddMarkupContent(385, "<span class=\"oa-kicker\">Question paper</span>");
        builder.OpenElement(386, "h2");
        builder.AddContent(387, "Questions ");
        builder.OpenElement(388, "span");
        // The heading count covers all draft questions, whatever the answer filter.
        builder.AddContent(389, draft.Questions.Count);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(390, "button");
        builder.AddAttribute(391, "class", "btn btn-light");
        builder.AddAttribute(392, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddQuestion));
        builder.AddMarkupContent(393, "<i class=\"bi bi-plus-lg\"></i> Add question");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(394, "\n            ");
        // The three tabs show counts over the whole draft, not the filtered list. Choosing a tab
        // resets paging to page 1.
        builder.OpenElement(395, "div");
        builder.AddAttribute(396, "class", "answer-filters");
        builder.AddAttribute(397, "role", "group");
        builder.AddAttribute(398, "aria-label", "Filter questions by answer status");
        builder.OpenElement(399, "button");
        builder.AddAttribute(400, "class", answerFilter == "All" ? "active" : null);
        builder.AddAttribute(401, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAnswerFilter("All")));
        builder.AddContent(402, "All ");
        builder.OpenElement(403, "span");
        builder.AddContent(404, draft.Questions.Count);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(405, "button");
        builder.AddAttribute(406, "class", answerFilter == "Answered" ? "active" : null);
        builder.AddAttribute(407, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAnswerFilter("Answered")));
        builder.AddMarkupContent(408, "<i class=\"bi bi-check-circle\"></i> Answered ");
        builder.OpenElement(409, "span");
        builder.AddContent(410, AnsweredCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(411, "button");
        builder.AddAttribute(412, "class", answerFilter == "Unanswered" ? "active" : null);
        builder.AddAttribute(413, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SetAnswerFilter("Unanswered")));
        builder.AddMarkupContent(414, "<i class=\"bi bi-exclamation-circle\"></i> Without answers ");
        builder.OpenElement(415, "span");
        builder.AddContent(416, MissingAnswerCount);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // Appears when the filter hides every question. The heading prints the filter value in
        // lowercase, for example "No answered questions".
        if (!FilteredQuestions.Any())
        {
            builder.OpenElement(417, "div");
            builder.AddAttribute(418, "class", "oa-empty compact");
            builder.AddMarkupContent(419, "<i class=\"bi bi-funnel\"></i>");
            builder.OpenElement(420, "h3");
            builder.AddContent(421, "No ");
            builder.AddContent(422, answerFilter.ToLowerInvariant());
            builder.AddContent(423, " questions");
            builder.CloseElement();
            builder.AddMarkupContent(424, "<p>Choose another answer filter.</p>");
            builder.CloseElement();
        }
        // The top pager shows the range within the filtered set. For example, with 60 filtered
        // questions page 2 reads "Questions 26–50 of 60".
        if (QuestionPageCount > 1)
        {
            builder.OpenElement(425, "nav");
            builder.AddAttribute(426, "class", "question-pages");
            builder.AddAttribute(427, "aria-label", "Question pages");
            builder.OpenElement(428, "button");
            builder.AddAttribute(429, "class", "icon-btn");
            builder.AddAttribute(430, "title", "Previous questions");
            builder.AddAttribute(431, "disabled", questionPage == 1);
            builder.AddAttribute(432, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousQuestionPage));
            builder.AddMarkupContent(433, "<i class=\"bi bi-chevron-left\"></i>");
            builder.CloseElement();
            builder.OpenElement(434, "span");
            builder.AddContent(435, "Questions ");
            builder.AddContent(436, FirstVisibleQuestion);
            builder.AddMarkupContent(437, "–");
            builder.AddContent(438, LastVisibleQuestion);
            builder.AddContent(439, " of ");
            builder.AddContent(440, FilteredQuestionCount);
            builder.CloseElement();
            builder.OpenElement(441, "strong");
            builder.AddContent(442, "Page ");
            builder.AddContent(443, questionPage);
            builder.AddContent(444, " of ");
            builder.AddContent(445, QuestionPageCount);
            builder.CloseElement();
            builder.OpenElement(446, "button");
            builder.AddAttribute(447, "class", "icon-btn");
            builder.AddAttribute(448, "title", "Next questions");
            builder.AddAttribute(449, "disabled", questionPage == QuestionPageCount);
            builder.AddAttribute(450, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextQuestionPage));
            builder.AddMarkupContent(451, "<i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }
        // Only the current page of filtered questions is drawn, so large drafts render at most 25
        // cards.
        foreach (QuestionModel question in VisibleQuestions)
        {
            // Computed once per card and used for the card class, the caption, and the Clear
            // answer button.
            bool answered = question.Options.Any(x => x.IsCorrect);
            builder.OpenElement(452, "article");
            // Unanswered cards get `answer-required`, which draws the orange left border defined
            // in RenderStyles.
            builder.AddAttribute(453, "class", "question-card " + (!answered ? "answer-required" : null));
            builder.OpenElement(454, "header");
            builder.OpenElement(455, "strong");
            builder.OpenElement(456, "span");
            builder.AddContent(457, question.SortOrder);
            builder.CloseElement();
            builder.AddContent(458, " Question");
            builder.CloseElement();
            builder.OpenElement(459, "button");
            builder.AddAttribute(460, "class", "icon-btn danger");
            builder.AddAttribute(461, "title", "Delete question");
            // Captures the question object itself, so the removal targets this card even if the
            // list has been renumbered.
            builder.AddAttribute(462, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveQuestion(question)));
            builder.AddMarkupContent(463, "<i class=\"bi bi-trash\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(464, "\n                    ");
            builder.OpenElement(465, "label");
            builder.AddContent(466, "Question content");
            builder.OpenElement(467, "textarea");
            builder.AddAttribute(468, "rows", "4");
            builder.AddAttribute(469, "placeholder", "Type the question. HTML and LaTeX notation are supported.");
            builder.AddAttribute(470, "value", BindConverter.FormatValue(question.StemHtml));
            // The binder writes into the QuestionModel instance. Because the list holds
            // references, the edit lands in `draft.Questions` directly.
            builder.AddAttribute(471, "onchange", EventCallback.Factory.CreateBinder(this, value => question.StemHtml = value ?? "", question.StemHtml));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            // The rendered preview appears only when the stem contains the math-matrix class
            // marker checked by IsRichMath. Plain text stems show no preview.
            if (IsRichMath(question.StemHtml))
            {
                builder.OpenElement(472, "div");
                builder.AddAttribute(473, "class", "math-edit-preview");
                builder.AddMarkupContent(474, "<span>Rendered question</span>");
                builder.OpenElement(475, "div");
                builder.AddContent(476, (MarkupString)question.StemHtml);
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.OpenElement(477, "div");
            builder.AddAttribute(478, "class", "oa-fields");
            builder.OpenElement(479, "label");
            builder.AddContent(480, "Topic");
            builder.OpenElement(481, "input");
            builder.AddAttribute(482, "value", BindConverter.FormatValue(question.Topic));
            builder.AddAttribute(483, "onchange", EventCallback.Factory.CreateBinder(this, (string? value) => question.Topic = value, question.Topic));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(484, "label");
            builder.AddContent(485, "Difficulty");
            builder.OpenElement(486, "select");
            builder.AddAttribute(487, "value", BindConverter.FormatValue(question.Difficulty));
            // The options are added without a value attribute, so the option text ("Easy",
            // "Medium", "Hard") is the bound value.
            builder.AddAttribute(488, "onchange", EventCallback.Factory.CreateBinder(this, value => question.Difficulty = value ?? "", question.Difficulty));
            builder.SetUpdatesAttributeName("value");
            builder.OpenElement(489, "option");
            builder.AddContent(490, "Easy");
            builder.CloseElement();
            builder.OpenElement(491, "option");
            builder.AddContent(492, "Medium");
            builder.CloseElement();
            builder.OpenElement(493, "option");
            builder.AddContent(494, "Hard");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(495, "label");
            builder.AddContent(496, "Marks");
            builder.OpenElement(497, "input");
            builder.AddAttribute(498, "type", "number");
            // The 0.25 step lets marks move in quarters in the browser. ValidateDraft then
            // requires marks above 0 and negative marks between 0 and the marks.
            builder.AddAttribute(499, "step", "0.25");
            builder.AddAttribute(500, "value", BindConverter.FormatValue(question.Marks, CultureInfo.InvariantCulture));
            builder.AddAttribute(501, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => question.Marks = value, question.Marks, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(502, "label");
            builder.AddContent(503, "Negative marks");
            builder.OpenElement(504, "input");
            builder.AddAttribute(505, "type", "number");
            builder.AddAttribute(506, "step", "0.25");
            builder.AddAttribute(507, "value", BindConverter.FormatValue(question.NegativeMarks, CultureInfo.InvariantCulture));
            builder.AddAttribute(508, "onchange", EventCallback.Factory.CreateBinder(this, (decimal value) => question.NegativeMarks = value, question.NegativeMarks, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(509, "label");
            builder.AddContent(510, "Timer (seconds)");
            builder.OpenElement(511, "input");
            builder.AddAttribute(512, "type", "number");
            // The 10 to 3600 range matches the check in ValidateDraft, which blocks the save if it
            // is broken.
            builder.AddAttribute(513, "min", "10");
            builder.AddAttribute(514, "max", "3600");
            builder.AddAttribute(515, "value", BindConverter.FormatValue(question.TimeLimitSeconds, CultureInfo.InvariantCulture));
            builder.AddAttribute(516, "onchange", EventCallback.Factory.CreateBinder(this, (int value) => question.TimeLimitSeconds = value, question.TimeLimitSeconds, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(517, "\n                    ");
            builder.OpenElement(518, "div");
            builder.AddAttribute(519, "class", "option-caption");
            builder.AddMarkupContent(520, "<strong>Answer options</strong>");
            builder.OpenElement(521, "small");
            // Unanswered questions can still be saved. The caption tells the user they stay in the
            // draft but are left out of the published assessment.
            builder.AddContent(522, answered ? "Correct answer selected." : "No answer yet. This question will stay in the draft but will not be included in the assessment.");
            builder.CloseElement();
            // Shown only when the question has a correct option. ClearAnswer unmarks all options,
            // so the question becomes unanswered.
            if (answered)
            {
                builder.OpenElement(523, "button");
                builder.AddAttribute(524, "type", "button");
                builder.AddAttribute(525, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ClearAnswer(question)));
                builder.AddMarkupContent(526, "<i class=\"bi bi-x-circle\"></i> Clear answer");
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(527, "div");
            builder.AddAttribute(528, "class", "options");
            // Options are drawn in list order. RemoveOption renumbers SortOrder, so the letters
            // stay consecutive.
            foreach (OptionModel option in question.Options)
            {
                char letter = OptionLetter(option.SortOrder);
                builder.OpenElement(529, "label");
                builder.AddAttribute(530, "class", "option-row " + (option.IsCorrect ? "correct" : null));
                builder.OpenElement(531, "input");
                builder.AddAttribute(532, "type", "radio");
                // Grouping the radios by the question's SortOrder lets the browser keep one
                // checked per question. Two questions with equal SortOrder would share a group.
                builder.AddAttribute(533, "name", "correct-" + question.SortOrder);
                builder.AddAttribute(534, "checked", option.IsCorrect);
                // SelectCorrect sets IsCorrect on the chosen option and clears it on every other
                // option of that question.
                builder.AddAttribute(535, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => SelectCorrect(question, option)));
                builder.CloseElement();
                builder.OpenElement(536, "span");
                builder.AddContent(537, letter);
                builder.CloseElement();
                builder.OpenElement(538, "textarea");
                builder.AddAttribute(539, "rows", "2");
                builder.AddAttribute(540, "placeholder", "Option " + letter);
                builder.AddAttribute(541, "value", BindConverter.FormatValue(option.ContentHtml));
                builder.AddAttribute(542, "onchange", EventCallback.Factory.CreateBinder(this, value => option.ContentHtml = value ?? "", option.ContentHtml));
                builder.SetUpdatesAttributeName("value");
                builder.CloseElement();
                builder.OpenElement(543, "button");
                builder.AddAttribute(544, "type", "button");
                builder.AddAttribute(545, "class", "icon-btn");
                builder.AddAttribute(546, "title", "Remove option");
                // RemoveOption does nothing when the question has 2 or fewer options, so the
                // button has no effect at that floor.
                builder.AddAttribute(547, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveOption(question, option)));
                builder.AddMarkupContent(548, "<i class=\"bi bi-x-lg\"></i>");
                builder.CloseElement();
                if (IsRichMath(option.ContentHtml))
                {
                    builder.OpenElement(549, "div");
                    builder.AddAttribute(550, "class", "math-edit-preview option-math");
                    builder.AddMarkupContent(551, "<span>Rendered option</span>");
                    builder.OpenElement(552, "div");
                    builder.AddContent(553, (MarkupString)option.ContentHtml);
                    builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.AddMarkupContent(554, "\n                    ");
            builder.OpenElement(555, "button");
            builder.AddAttribute(556, "class", "btn btn-light");
            // The new option takes the next SortOrder, and so the next letter.
            builder.AddAttribute(557, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => AddOption(question)));
            builder.AddMarkupContent(558, "<i class=\"bi bi-plus\"></i> Add option");
            builder.CloseElement();
            builder.CloseElement();
        }
        // The bottom pager shows only the page number, and the buttons carry text labels.
        if (QuestionPageCount > 1)
        {
            builder.OpenElement(559, "nav");
            builder.AddAttribute(560, "class", "question-pages bottom");
            builder.AddAttribute(561, "aria-label", "Question pages");
            builder.OpenElement(562, "button");
            builder.AddAttribute(563, "class", "btn btn-light");
            builder.AddAttribute(564, "disabled", questionPage == 1);
            builder.AddAttribute(565, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, PreviousQuestionPage));
            builder.AddMarkupContent(566, "<i class=\"bi bi-chevron-left\"></i> Previous");
            builder.CloseElement();
            builder.OpenElement(567, "span");
            builder.AddContent(568, "Page ");
            builder.AddContent(569, questionPage);
            builder.AddContent(570, " of ");
            builder.AddContent(571, QuestionPageCount);
            builder.CloseElement();
            builder.OpenElement(572, "button");
            builder.AddAttribute(573, "class", "btn btn-light");
            builder.AddAttribute(574, "disabled", questionPage == QuestionPageCount);
            builder.AddAttribute(575, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NextQuestionPage));
            builder.AddMarkupContent(576, "Next <i class=\"bi bi-chevron-right\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(577, "div");
        builder.AddAttribute(578, "class", "oa-actions");
        builder.OpenElement(579, "span");
        builder.AddContent(580, draft.Questions.Count);
        builder.AddContent(581, " question");
        builder.AddContent(582, draft.Questions.Count == 1 ? "" : "s");
        builder.AddContent(583, " in this paper ");
        // The action bar warns with the count of questions without answers. Saving still goes
        // ahead with them.
        if (MissingAnswerCount > 0)
        {
            builder.OpenElement(584, "strong");
            builder.AddMarkupContent(585, "· ");
            builder.AddContent(586, MissingAnswerCount);
            builder.AddContent(587, " without answers");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(588, "button");
        builder.AddAttribute(589, "class", "btn btn-light");
        builder.AddAttribute(590, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelEdit));
        builder.AddContent(591, "Cancel");
        builder.CloseElement();
        builder.OpenElement(592, "button");
        builder.AddAttribute(593, "class", "btn btn-primary");
        // Disabled while `saving` is true, so a second save cannot start during the request.
        builder.AddAttribute(594, "disabled", saving);
        // The button does not save. It runs validation and then opens the confirmation dialog.
        builder.AddAttribute(595, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RequestSave));
        builder.AddContent(596, saving ? "Saving..." : "Save draft");
        builder.CloseElement();
        builder.CloseElement();
        if (!string.IsNullOrWhiteSpace(message))
        {
            builder.OpenElement(597, "p");
            builder.AddAttribute(598, "class", "oa-message");
            builder.AddContent(599, message);
            builder.CloseElement();
        }
        builder.CloseElement();
        // The dialog is drawn after the editor section so that its fixed-position backdrop and
        // panel lie over the editor.
        if (confirmingSave)
        {
            RenderSaveConfirmation(builder);
        }
    }
    /// <summary>
    /// Draws a modal with the total, answered and unanswered question counts. It explains what
    /// happens to unanswered questions, and only its primary button calls SaveAsync.
    /// </summary>
    private void RenderSaveConfirmation(RenderTreeBuilder builder)
    {
        builder.OpenElement(600, "div");
        builder.AddAttribute(601, "class", "save-confirm-backdrop");
        // Clicking the backdrop behaves like "Continue editing". It closes the dialog and leaves
        // the draft unchanged.
        builder.AddAttribute(602, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSaveConfirmation));
        builder.CloseElement();
        builder.OpenElement(603, "section");
        builder.AddAttribute(604, "class", "save-confirm");
        builder.AddAttribute(605, "role", "dialog");
        builder.AddAttribute(606, "aria-modal", "true");
        builder.AddAttribute(607, "aria-labelledby", "save-confirm-title");
        builder.OpenElement(608, "header");
        builder.AddMarkupContent(609, "<div><span>Draft summary</span><h2 id=\"save-confirm-title\">Save question paper?</h2></div>");
        builder.OpenElement(610, "button");
        builder.AddAttribute(611, "class", "icon-btn");
        builder.AddAttribute(612, "title", "Close");
        builder.AddAttribute(613, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSaveConfirmation));
        builder.AddMarkupContent(614, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(615, "div");
        builder.AddAttribute(616, "class", "save-confirm-counts");
        builder.OpenElement(617, "div");
        builder.OpenElement(618, "strong");
        builder.AddContent(619, draft.Questions.Count);
        builder.CloseElement();
        builder.AddMarkupContent(620, "<span>Total questions</span>");
        builder.CloseElement();
        builder.OpenElement(621, "div");
        builder.OpenElement(622, "strong");
        builder.AddContent(623, AnsweredCount);
        builder.CloseElement();
        builder.AddMarkupContent(624, "<span>With answers</span>");
        builder.CloseElement();
        builder.OpenElement(625, "div");
        builder.AddAttribute(626, "class", "warning");
        builder.OpenElement(627, "strong");
        builder.AddContent(628, MissingAnswerCount);
        builder.CloseElement();
        builder.AddMarkupContent(629, "<span>Without answers</span>");
        builder.CloseElement();
        builder.CloseElement();
        // The plural depends on whether exactly one question is unanswered. For example, 3 gives
        // "The 3 unanswered questions will be saved...".
        if (MissingAnswerCount > 0)
        {
            builder.OpenElement(630, "p");
            builder.AddMarkupContent(631, "<i class=\"bi bi-info-circle\"></i> The ");
            builder.AddContent(632, MissingAnswerCount);
            builder.AddContent(633, " unanswered question");
            builder.AddContent(634, MissingAnswerCount == 1 ? "" : "s");
            builder.AddContent(635, " will be saved in this draft for later editing, but will not be included when the assessment is published or attempted by students.");
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(636, "<p><i class=\"bi bi-check-circle\"></i> Every question has a correct answer and can be included when this assessment is published.</p>");
        }
        builder.OpenElement(637, "footer");
        builder.OpenElement(638, "button");
        builder.AddAttribute(639, "class", "btn btn-light");
        builder.AddAttribute(640, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CancelSaveConfirmation));
        builder.AddContent(641, "Continue editing");
        builder.CloseElement();
        builder.OpenElement(642, "button");
        builder.AddAttribute(643, "class", "btn btn-primary");
        // SaveAsync closes the dialog first and then sends the whole draft.
        builder.AddAttribute(644, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveAsync));
        builder.AddMarkupContent(645, "<i class=\"bi bi-save\"></i> Save draft");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }
    /// <summary>
    /// Draws the staff library: three counters over all papers, search and status filters, and
    /// either an empty state, a no-match state, or the filtered list with preview and edit actions.
    /// </summary>
    private void RenderLibrary(RenderTreeBuilder builder)
    {
        builder.OpenElement(646, "section");
        builder.AddAttribute(647, "class", "oa-workspace");
        builder.OpenElement(648, "div");
        builder.AddAttribute(649, "class", "oa-metrics");
        builder.OpenElement(650, "div");
        builder.AddMarkupContent(651, "<i class=\"bi bi-files\"></i>");
        builder.OpenElement(652, "span");
        builder.OpenElement(653, "strong");
        builder.AddContent(654, assessments.Count);
        builder.CloseElement();
        builder.AddMarkupContent(655, "<small>Total papers</small>");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(656, "div");
        builder.AddMarkupContent(657, "<i class=\"bi bi-pencil-square\"></i>");
        builder.OpenElement(658, "span");
        builder.OpenElement(659, "strong");
        // The counters are taken from the full list, so they do not change when the search or
        // status filter changes.
        builder.AddContent(660, assessments.Count(x => x.Status == "Draft"));
        builder.CloseElement();
        builder.AddMarkupContent(661, "<small>Drafts</small>");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(662, "div");
        builder.AddMarkupContent(663, "<i class=\"bi bi-broadcast\"></i>");
        builder.OpenElement(664, "span");
        builder.OpenElement(665, "strong");
        builder.AddContent(666, assessments.Count(x => x.Status == "Published"));
        builder.CloseElement();
        builder.AddMarkupContent(667, "<small>Published</small>");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(668, "div");
        builder.AddAttribute(669, "class", "oa-section-head");
        builder.AddMarkupContent(670, "<div><span class=\"oa-kicker\">Paper library</span><h2>Assessment papers</h2></div>");
        builder.OpenElement(671, "div");
        builder.AddAttribute(672, "class", "paper-filters");
        builder.OpenElement(673, "label");
        builder.AddMarkupContent(674, "<i class=\"bi bi-search\"></i>");
        builder.OpenElement(675, "input");
        builder.AddAttribute(676, "aria-label", "Search papers");
        builder.AddAttribute(677, "placeholder", "Search title, subject or grade");
        builder.AddAttribute(678, "value", BindConverter.FormatValue(paperSearch));
        // The search updates on every keystroke, so the list below filters live.
        builder.AddAttribute(679, "oninput", EventCallback.Factory.CreateBinder(this, value => paperSearch = value ?? "", paperSearch));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(680, "select");
        builder.AddAttribute(681, "aria-label", "Filter by status");
        builder.AddAttribute(682, "value", BindConverter.FormatValue(statusFilter));
        // The option texts are the values, so statusFilter holds "All", "Draft", "Published" or
        // "Closed".
        builder.AddAttribute(683, "onchange", EventCallback.Factory.CreateBinder(this, value => statusFilter = value ?? "", statusFilter));
        builder.SetUpdatesAttributeName("value");
        builder.OpenElement(684, "option");
        builder.AddContent(685, "All");
        builder.CloseElement();
        builder.OpenElement(686, "option");
        builder.AddContent(687, "Draft");
        builder.CloseElement();
        builder.OpenElement(688, "option");
        builder.AddContent(689, "Published");
        builder.CloseElement();
        builder.OpenElement(690, "option");
        builder.AddContent(691, "Closed");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        // An empty library offers the create button. A non-empty library with no match shows only
        // a hint to change the filters.
        if (assessments.Count == 0)
        {
            builder.OpenElement(692, "div");
            builder.AddAttribute(693, "class", "oa-empty");
            builder.AddMarkupContent(694, "<i class=\"bi bi-ui-checks-grid\"></i>");
            builder.AddMarkupContent(695, "<h3>Create your first assessment</h3>");
            builder.AddMarkupContent(696, "<p>Build a timed MCQ paper and publish it directly to selected students.</p>");
            builder.OpenElement(697, "button");
            builder.AddAttribute(698, "class", "btn btn-primary");
            builder.AddAttribute(699, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, NewDraft));
            builder.AddMarkupContent(700, "<i class=\"bi bi-plus-lg\"></i> Create assessment");
            builder.CloseElement();
            builder.CloseElement();
        }
        else if (!FilteredAssessments.Any())
        {
            builder.AddMarkupContent(701, "<div class=\"oa-empty\"><i class=\"bi bi-search\"></i><h3>No matching papers</h3><p>Change the search text or status filter.</p></div>");
        }
        else
        {
            builder.OpenElement(702, "div");
            builder.AddAttribute(703, "class", "oa-list");
            foreach (OnlineAssessmentSummaryResponse item in FilteredAssessments)
            {
                builder.OpenElement(704, "article");
                builder.AddMarkupContent(705, "<div class=\"oa-item-icon\"><i class=\"bi bi-file-earmark-text\"></i></div>");
                builder.OpenElement(706, "div");
                builder.AddAttribute(707, "class", "oa-item-copy");
                builder.OpenElement(708, "strong");
                builder.AddContent(709, item.Title);
                builder.CloseElement();
                builder.OpenElement(710, "small");
                builder.AddContent(711, item.TermName);
                builder.AddMarkupContent(712, " · ");
                builder.AddContent(713, item.GradeName);
                builder.AddContent(714, " ");
                builder.AddContent(715, item.SectionName);
                builder.AddMarkupContent(716, " · ");
                builder.AddContent(717, item.QuestionCount);
                builder.AddContent(718, " questions");
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(719, "span");
                // The status is lowercased into a CSS class, so "Published" gets `status
                // published` with its own colours.
                builder.AddAttribute(720, "class", "status " + item.Status.ToLowerInvariant());
                builder.AddContent(721, item.Status);
                builder.CloseElement();
                builder.OpenElement(722, "div");
                builder.AddAttribute(723, "class", "paper-actions");
                builder.OpenElement(724, "button");
                builder.AddAttribute(725, "class", "icon-btn");
                builder.AddAttribute(726, "title", "View paper and answer key");
                // Previewing opens on page 1 of the chosen paper, whatever its status.
                builder.AddAttribute(727, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => PreviewAsync(item.AssessmentId)));
                builder.AddMarkupContent(728, "<i class=\"bi bi-eye\"></i>");
                builder.CloseElement();
                // Editing from the library needs both Draft status and the summary's CanManage
                // flag.
                if (item.Status == "Draft" && item.CanManage)
                {
                    builder.OpenElement(729, "button");
                    builder.AddAttribute(730, "class", "icon-btn");
                    builder.AddAttribute(731, "title", "Edit draft");
                    builder.AddAttribute(732, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => EditAsync(item.AssessmentId)));
                    builder.AddMarkupContent(733, "<i class=\"bi bi-pencil\"></i>");
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }
    /// <summary>
    /// Static because it reads no component state. It emits the page's style blocks as raw markup
    /// after the view content.
    /// </summary>
    private static void RenderStyles(RenderTreeBuilder builder)
    {
        builder.AddMarkupContent(734, "<style>\n.oa-head{display:flex;justify-content:space-between;gap:1rem;align-items:end;margin-bottom:1rem}.oa-head span,.oa-kicker{font-size:.72rem;text-transform:uppercase;color:#1e5eff;font-weight:700}.oa-head h1{margin:.2rem 0}.oa-head p,.oa-editor-head p{margin:0;color:#475569}.oa-workspace,.oa-editor{max-width:1120px;margin:1.5rem auto}.oa-metrics{display:grid;grid-template-columns:repeat(3,1fr);gap:1rem;margin-bottom:1.5rem}.oa-metrics>div{display:flex;align-items:center;gap:1rem;background:#fff;border:1px solid #dbe4f5;padding:1rem}.oa-metrics i{font-size:1.35rem;color:#1e5eff;background:#e8f0ff;padding:.7rem}.oa-metrics span{display:grid}.oa-metrics strong{font-size:1.35rem}.oa-metrics small{color:#64748b}.oa-section-head,.oa-editor-head,.oa-question-heading{display:flex;justify-content:space-between;align-items:center;gap:1rem}.oa-section-head h2,.oa-editor-head h2,.oa-question-heading h2{margin:.15rem 0}.oa-count{background:#e8f0ff;color:#1e5eff;padding:.35rem .65rem;font-size:.8rem;font-weight:700}.oa-panel,.question-card{background:#fff;border:1px solid #dbe4f5;padding:1.2rem;margin:1rem 0}.oa-panel h3{display:flex;align-items:center;gap:.6rem;margin:0 0 1rem}.oa-panel h3 span,.question-card header strong span{display:inline-grid;place-items:center;width:1.8rem;height:1.8rem;background:#1e5eff;color:#fff;font-size:.8rem}.oa-fields{display:grid;grid-template-columns:repeat(4,minmax(0,1fr));gap:.8rem}.oa-wide{grid-column:span 2}.oa-editor label{display:grid;gap:.35rem;font-size:.82rem;font-weight:700;margin-bottom:.8rem;color:#34454d}.oa-editor input,.oa-editor textarea,.oa-editor select{width:100%;border:1px solid #c5d4f0;padding:.68rem;background:#fff;color:#17242a}.oa-editor input:focus,.oa-editor textarea:focus,.oa-editor select:focus{outline:2px solid #99d5c9;border-color:#1e5eff}.oa-toggles{display:flex;gap:1.5rem}.oa-toggles label{display:flex;grid-template-columns:auto 1fr;align-items:center}.oa-toggles input{width:auto}.audience-modes{display:grid;grid-template-columns:repeat(2,minmax(0,1fr));gap:.8rem}.audience-modes>label{display:flex;grid-template-columns:auto auto 1fr;align-items:center;gap:.7rem;border:1px solid #dbe4f5;padding:1rem}.audience-modes>label.selected{border-color:#1e5eff;background:#f1faf8}.audience-modes input{width:auto}.audience-modes i{font-size:1.25rem;color:#1e5eff}.audience-modes span{display:grid}.audience-modes small{font-weight:400;color:#64748b}.student-picker{border-top:1px solid #e4eaed;padding-top:1rem;margin-top:.5rem}.student-picker-head{display:flex;align-items:end;justify-content:space-between;gap:1rem}.student-picker-head label{flex:1;max-width:420px}.student-picker-head>span{color:#1e5eff;font-weight:700;margin-bottom:1rem}.student-grid{display:grid;grid-template-columns:repeat(2,minmax(0,1fr));gap:.5rem;max-height:260px;overflow:auto}.student-grid>label{display:flex;grid-template-columns:auto 1fr;align-items:center;gap:.6rem;border:1px solid #e1e8eb;padding:.65rem;margin:0}.student-grid input{width:auto}.student-grid span{display:grid}.student-grid small{font-weight:400;color:#64748b}.student-empty{color:#64748b;margin:.5rem 0}.oa-question-heading{margin-top:1.5rem}.oa-question-heading h2 span{color:#64748b;font-size:.9rem}.question-card{border-left:4px solid #1e5eff}.question-card header,.oa-list article,.oa-actions,.option-row{display:flex;align-items:center;gap:.75rem}.question-card header{justify-content:space-between;margin-bottom:.8rem}.question-card header strong{display:flex;align-items:center;gap:.6rem}.option-caption{display:flex;justify-content:space-between;margin:.5rem 0}.option-caption small{color:#64748b}.option-row{border:1px solid #dbe4f5;padding:.55rem;margin-bottom:.55rem}.option-row.correct{border-color:#58a998;background:#f1faf8}.option-row textarea{flex:1;border:0}.option-row>input{width:auto}.option-row>span{font-weight:800;color:#475569}.icon-btn{border:0;background:transparent;padding:.5rem}.icon-btn.danger{color:#e63946}.oa-actions{position:sticky;bottom:0;justify-content:flex-end;background:#f3f6f8;border-top:1px solid #dbe4f5;padding:1rem;z-index:2}.oa-actions>span{margin-right:auto;color:#64748b}.oa-list{margin-top:1rem;background:#fff;border:1px solid #dbe4f5}.oa-list article{padding:1rem;border-bottom:1px solid #e6ecef}.oa-list article:last-child{border-bottom:0}.oa-item-icon{display:grid;place-items:center;width:2.5rem;height:2.5rem;background:#e8f0ff;color:#1e5eff}.oa-item-copy{display:grid;flex:1}.oa-list small{color:#64748b}.status{font-size:.72rem;text-transform:uppercase;font-weight:800;padding:.3rem .55rem;background:#eef2f4;color:#475569}.status.published{background:#e8f0ff;color:#166534}.oa-empty{text-align:center;padding:4rem 1rem;background:#fff;border:1px dashed #c5d4f0;margin-top:1rem}.oa-empty>i{font-size:2rem;color:#1e5eff}.oa-empty h3{margin:.7rem 0 .25rem}.oa-empty p{color:#64748b;margin:0 0 1rem}.oa-state{text-align:center;padding:3rem}@media(max-width:850px){.oa-fields{grid-template-columns:repeat(2,minmax(0,1fr))}}@media(max-width:640px){.oa-head{align-items:stretch;flex-direction:column}.oa-metrics,.audience-modes,.student-grid{grid-template-columns:1fr}.oa-fields{grid-template-columns:1fr}.oa-wide{grid-column:auto}.oa-list article{align-items:flex-start;flex-wrap:wrap}.oa-item-copy{min-width:calc(100% - 3.5rem)}.oa-actions{flex-wrap:wrap}.option-caption{display:grid}.oa-toggles{display:grid;gap:.25rem}}\n</style>\n\n");
        builder.AddMarkupContent(735, "<style>\n.paper-filters{display:flex;align-items:center;gap:.6rem}.paper-filters label{display:flex;align-items:center;gap:.45rem;background:#fff;border:1px solid #c5d4f0;padding:0 .65rem}.paper-filters input,.paper-filters select,.paper-filters select{border:0;background:#fff;padding:.6rem}.paper-filters input{min-width:240px;outline:0}.paper-filters>select{border:1px solid #c5d4f0;padding:.6rem;background:#fff}.paper-actions{display:flex;gap:.25rem}.paper-actions .icon-btn{border:1px solid #dbe4f5;background:#fff;color:#1e5eff}.paper-preview{max-width:1000px;margin:1.5rem auto}.preview-toolbar{display:flex;justify-content:space-between;align-items:center;margin-bottom:1rem}.preview-toolbar>div{display:flex;gap:.6rem}.paper-sheet{background:#fff;border:1px solid #dbe4f5;padding:clamp(1.25rem,3vw,2.5rem)}.paper-sheet>header{text-align:center;border-bottom:2px solid #0f172a;padding-bottom:1rem}.paper-sheet>header span{font-size:.72rem;text-transform:uppercase;color:#1e5eff;font-weight:800}.paper-sheet>header h2{margin:.35rem 0}.paper-sheet>header p{margin:0;color:#64748b}.paper-meta{display:grid;grid-template-columns:repeat(4,1fr);border-bottom:1px solid #dbe4f5}.paper-meta span{display:grid;text-align:center;padding:.85rem;border-right:1px solid #dbe4f5;color:#64748b}.paper-meta span:last-child{border-right:0}.paper-meta strong{color:#17242a}.paper-instructions{background:#f5f8f7;padding:1rem;margin:1rem 0}.paper-instructions>strong{display:block;margin-bottom:.3rem}.preview-questions{padding-left:1.6rem}.preview-questions>li{padding:1rem 0 1.25rem;border-bottom:1px solid #e3eaed}.preview-stem{font-weight:700;line-height:1.55;margin-bottom:.75rem}.preview-options{display:grid;grid-template-columns:repeat(2,minmax(0,1fr));gap:.5rem}.preview-options>div{display:grid;grid-template-columns:28px 1fr auto;align-items:center;border:1px solid #dbe4f5;padding:.55rem}.preview-options>div>span{font-weight:800}.preview-options>div.correct{border-color:#3c9b88;background:#eaf8f4}.preview-options>div.correct i{color:#1e5eff}.preview-questions small{display:block;color:#64748b;margin-top:.65rem}.paper-sheet>footer{display:flex;align-items:center;gap:1rem;background:#163f38;color:#fff;padding:1rem;margin-top:1.25rem}.paper-sheet>footer>div{display:flex;flex-wrap:wrap;gap:.45rem}.paper-sheet>footer span{background:#fff;color:#163f38;padding:.3rem .55rem;font-weight:800}@media(max-width:700px){.oa-section-head,.preview-toolbar{align-items:stretch;flex-direction:column}.paper-filters{display:grid}.paper-filters input{min-width:0;width:100%}.paper-meta{grid-template-columns:repeat(2,1fr)}.preview-options{grid-template-columns:1fr}.paper-sheet>footer{align-items:flex-start;flex-direction:column}}\n</style>\n\n");
        builder.AddMarkupContent(736, "<style>\n.question-import{display:grid;grid-template-columns:auto minmax(0,1fr) minmax(190px,260px) auto;align-items:center;gap:1rem;background:#f4f7ff;border:1px solid #dbe4f5;border-left:4px solid #1e5eff;padding:1rem 1.1rem;margin:1.25rem 0}.question-import-icon{display:grid;place-items:center;width:42px;height:42px;background:#e8f0ff;color:#1e5eff;font-size:1.25rem}.question-import-copy h3{margin:.12rem 0;font-size:1rem}.question-import-copy p,.question-import-copy small{margin:0;color:#64748b}.question-file-picker{position:relative;display:flex!important;grid-template-columns:auto minmax(0,1fr);align-items:center;gap:.55rem;margin:0!important;border:1px solid #c5d4f0;background:#fff;padding:.62rem .7rem;cursor:pointer;overflow:hidden}.question-file-picker span{overflow:hidden;text-overflow:ellipsis;white-space:nowrap}.question-file-picker input{position:absolute;inset:0;opacity:0;cursor:pointer}.question-import .btn{white-space:nowrap}.import-feedback{display:grid;gap:.35rem;border:1px solid #e5c878;background:#fffbea;color:#755414;padding:.75rem 1rem;margin:-.5rem 0 1rem}.import-feedback span{display:flex;align-items:center;gap:.45rem}.question-card.answer-required{border-left:4px solid #ff6a00}.question-card.answer-required .option-caption small,.oa-actions strong{color:#e85d00}.oa-actions strong{font-size:.78rem}@media(max-width:850px){.question-import{grid-template-columns:auto 1fr}.question-file-picker{grid-column:1/-1}.question-import .btn{grid-column:1/-1}}@media(max-width:540px){.question-import{grid-template-columns:1fr}.question-import-icon{display:none}.question-import-copy,.question-file-picker,.question-import .btn{grid-column:1}}\n.question-import{display:grid;grid-template-columns:auto minmax(0,1fr) minmax(190px,260px) auto;align-items:center;gap:1rem;background:#f4f7ff;border:1px solid #dbe4f5;border-left:4px solid #1e5eff;padding:1rem 1.1rem;margin:1.25rem 0}.question-import-icon{display:grid;place-items:center;width:42px;height:42px;background:#e8f0ff;color:#1e5eff;font-size:1.25rem}.question-import-copy h3{margin:.12rem 0;font-size:1rem}.question-import-copy p,.question-import-copy small{margin:0;color:#64748b}.question-file-picker{position:relative;display:flex!important;grid-template-columns:auto minmax(0,1fr);align-items:center;gap:.55rem;margin:0!important;border:1px solid #c5d4f0;background:#fff;padding:.62rem .7rem;cursor:pointer;overflow:hidden}.question-file-picker span{overflow:hidden;text-overflow:ellipsis;white-space:nowrap}.question-file-picker input{position:absolute;inset:0;opacity:0;cursor:pointer}.question-import .btn{white-space:nowrap}.import-feedback{display:grid;gap:.35rem;border:1px solid #e5c878;background:#fffbea;color:#755414;padding:.75rem 1rem;margin:-.5rem 0 1rem}.import-feedback span{display:flex;align-items:center;gap:.45rem}.question-card.answer-required{border-left:4px solid #ff6a00}.question-card.answer-required .option-caption small,.oa-actions strong{color:#e85d00}.oa-actions strong{font-size:.78rem}.question-pages{display:flex;align-items:center;justify-content:flex-end;gap:.65rem;background:#eef5f3;border:1px solid #d2e1de;padding:.55rem .7rem;margin:.8rem 0}.question-pages span{color:#475569}.question-pages strong{margin-right:auto;color:#0f172a}.question-pages.bottom{justify-content:center}.question-pages.bottom span{font-weight:700;color:#0f172a}@media(max-width:850px){.question-import{grid-template-columns:auto 1fr}.question-file-picker{grid-column:1/-1}.question-import .btn{grid-column:1/-1}}@media(max-width:540px){.question-import{grid-template-columns:1fr}.question-import-icon{display:none}.question-import-copy,.question-file-picker,.question-import .btn{grid-column:1}.question-pages{justify-content:space-between;flex-wrap:wrap}.question-pages strong{order:-1;width:100%}}\n</style>\n\n");
        builder.AddMarkupContent(737, "<style>\n.answer-filters{display:flex;align-items:center;gap:0;border-bottom:1px solid #dbe4f5;margin:.75rem 0 1rem}.answer-filters button{display:flex;align-items:center;gap:.4rem;border:0;border-bottom:3px solid transparent;background:transparent;color:#475569;padding:.65rem .85rem;font-weight:700}.answer-filters button:hover{background:#e8f0ff;color:#1e5eff}.answer-filters button.active{border-bottom-color:#1e5eff;color:#1e5eff}.answer-filters span{display:inline-grid;place-items:center;min-width:1.5rem;height:1.5rem;background:#e8f0ff;color:#0f172a;padding:0 .35rem;font-size:.72rem}.oa-empty.compact{padding:1.5rem}.preview-questions>li.unanswered{border-left:3px solid #ff6a00;padding-left:.8rem}.preview-questions>li.unanswered small strong,.paper-sheet>footer span.missing{color:#e85d00}.option-caption button{border:0;background:transparent;color:#e85d00;font-size:.76rem;font-weight:700}.save-confirm-backdrop{position:fixed;z-index:1200;inset:0;background:rgba(18,37,43,.54)}.save-confirm{position:fixed;z-index:1201;top:50%;left:50%;width:min(34rem,calc(100vw - 2rem));transform:translate(-50%,-50%);border:1px solid #9eb2ac;background:#fff;box-shadow:0 1.5rem 4rem rgba(18,37,43,.25);padding:1.1rem}.save-confirm>header{display:flex;align-items:start;justify-content:space-between;gap:1rem}.save-confirm>header span{color:#1e5eff;font-size:.72rem;font-weight:700;text-transform:uppercase}.save-confirm h2{margin:.15rem 0;font-size:1.35rem}.save-confirm-counts{display:grid;grid-template-columns:repeat(3,1fr);border:1px solid #d7e2df;margin:1rem 0}.save-confirm-counts>div{display:grid;padding:.8rem;border-right:1px solid #d7e2df}.save-confirm-counts>div:last-child{border-right:0}.save-confirm-counts strong{font-size:1.35rem}.save-confirm-counts span{color:#60716d;font-size:.76rem}.save-confirm-counts .warning{background:#fff8e5}.save-confirm-counts .warning strong{color:#e85d00}.save-confirm>p{display:flex;align-items:flex-start;gap:.55rem;background:#f3f8f7;color:#415853;padding:.8rem;line-height:1.45}.save-confirm>footer{display:flex;justify-content:flex-end;gap:.55rem;margin-top:1rem}@media(max-width:540px){.answer-filters{overflow-x:auto}.answer-filters button{white-space:nowrap}.save-confirm-counts{grid-template-columns:1fr}.save-confirm-counts>div{border-right:0;border-bottom:1px solid #d7e2df}.save-confirm>footer{flex-direction:column-reverse}.save-confirm>footer button{width:100%}}\n</style>\n\n");
        builder.AddMarkupContent(738, "<style>\n.math-matrix{display:inline-flex;align-items:stretch;gap:.25rem;vertical-align:middle;font-family:Cambria Math,\"Times New Roman\",serif;font-size:1.05rem}.math-matrix::before,.math-matrix::after{display:flex;align-items:center;font-size:2.5em;line-height:.75;font-weight:300}.math-matrix::before{content:\"[\"}.math-matrix::after{content:\"]\"}.math-matrix-grid{display:grid;gap:.2rem .75rem;align-items:center;text-align:center;padding:.15rem 0}.matrix-2 .math-matrix-grid{grid-template-columns:repeat(2,minmax(1rem,auto))}.matrix-3 .math-matrix-grid{grid-template-columns:repeat(3,minmax(1rem,auto))}.matrix-4 .math-matrix-grid{grid-template-columns:repeat(4,minmax(1rem,auto))}.math-edit-preview{margin:.4rem 0 .8rem;padding:.7rem .9rem;border:1px solid #cfe1df;background:#f5fbfa}.math-edit-preview>span{display:block;color:#52706d;font-size:.72rem;font-weight:700;text-transform:uppercase;margin-bottom:.45rem}.option-row .math-edit-preview.option-math{grid-column:3/4;width:100%;box-sizing:border-box;margin:0 0 .45rem}.preview-options .math-matrix{font-size:1rem}\n</style>");
    }
    /// <summary>
    /// Loads all data once, after the first render. It starts the requests at the same time, keeps
    /// active lookups in display order, and then re-renders with `loading` cleared.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool first)
    {
        if (!first)
        {
            return;
        }
        // The session must be ready before IsStudent is read, because that decides which requests
        // are made.
        await ApiClient.InitializeAsync();
        // Started before the role branch so that both students and staff fetch assessments. The
        // students' request is awaited further down.
        Task<IReadOnlyCollection<OnlineAssessmentSummaryResponse>> assessmentTask = ApiClient.GetOnlineAssessmentsAsync();
        // Staff also need the lookups for the editor and the preview. The six requests are started
        // without awaiting, so they run alongside the assessments request.
        if (!IsStudent)
        {
            Task<IReadOnlyCollection<ExamTermResponse>> termTask = ApiClient.GetExamTermsAsync();
            Task<IReadOnlyCollection<CampusResponse>> campusTask = ApiClient.GetCampusesAsync();
            Task<IReadOnlyCollection<GradeLevelResponse>> gradeTask = ApiClient.GetGradeLevelsAsync();
            Task<IReadOnlyCollection<SectionResponse>> sectionTask = ApiClient.GetSectionsAsync();
            Task<IReadOnlyCollection<SubjectResponse>> subjectTask = ApiClient.GetSubjectsAsync();
            Task<IReadOnlyCollection<StudentOnboardingRowResponse>> studentTask = ApiClient.GetStudentsAsync();
            // Waits for all seven requests. The awaits that follow only unwrap results that are
            // already complete.
            await Task.WhenAll(assessmentTask, termTask, campusTask, gradeTask, sectionTask, subjectTask, studentTask);
            // Terms are shown newest first by StartDate. Grades keep their configured SortOrder,
            // and subjects are sorted alphabetically. Inactive campuses, grades, sections,
            // subjects and students are dropped.
            terms = (await termTask).OrderByDescending(x => x.StartDate).ToList();
            campuses = (await campusTask).Where(x => x.IsActive).ToList();
            grades = (await gradeTask).Where(x => x.IsActive).OrderBy(x => x.SortOrder).ToList();
            sections = (await sectionTask).Where(x => x.IsActive).ToList();
            subjects = (await subjectTask).Where(x => x.IsActive).OrderBy(x => x.SubjectName).ToList();
            students = (await studentTask).Where(x => x.IsActive).ToList();
        }
        IReadOnlyCollection<OnlineAssessmentSummaryResponse> all = await assessmentTask;
        assessments = all.ToList();
        loading = false;
        // The create action opens a fresh draft right after the load, so a link with
        // `action=create` lands in the editor.
        if (!IsStudent && string.Equals(Action, "create", StringComparison.OrdinalIgnoreCase))
        {
            NewDraft();
        }
        // Needed because changing fields inside OnAfterRenderAsync does not trigger a render by
        // itself.
        StateHasChanged();
    }
    /// <summary>
    /// Starts an empty draft holding one question with two options. It resets paging, the filter,
    /// import state and the message, then switches to the editor.
    /// </summary>
    private void NewDraft()
    {
        draft = new DraftModel();
        questionPage = 1;
        answerFilter = "All";
        // AddQuestion runs after the draft is replaced and the filter reset, so the starter
        // question goes into the new draft. With one question, its page recalculation gives page
        // 1.
        AddQuestion();
        editing = true;
        ResetImport();
        message = null;
    }
    /// <summary>
    /// Leaves the editor and drops any pending confirmation and import state. The draft object
    /// stays in memory until NewDraft or EditAsync replaces it.
    /// </summary>
    private void CancelEdit()
    {
        editing = false;
        confirmingSave = false;
        ResetImport();
        message = null;
    }
    /// <summary>
    /// Only clears `preview`. PreviewAsync resets previewPage when the next preview opens.
    /// </summary>
    private void ClosePreview() => preview = null;
    /// <summary>
    /// Linear lookups over the loaded lists. When an id is not found, a generic label is returned
    /// instead of null.
    /// </summary>
    private string TermName(long id) => terms.FirstOrDefault(x => x.ExamTermId == id)?.TermName ?? "Term";
    private string GradeName(long id) => grades.FirstOrDefault(x => x.GradeLevelId == id)?.GradeName ?? "Grade";
    private string SubjectName(long id) => subjects.FirstOrDefault(x => x.SubjectId == id)?.SubjectName ?? "Subject";
    /// <summary>
    /// Always opens on page 1. If the server returns null, `preview` stays null and the library
    /// remains visible.
    /// </summary>
    private async Task PreviewAsync(long id)
    {
        previewPage = 1;
        preview = await ApiClient.GetOnlineAssessmentPreviewPageAsync(id, previewPage, QuestionsPerPage);
    }
    /// <summary>
    /// Requests the earlier page first. The page number changes only when a result comes back, so a
    /// failed request leaves the current page as it was.
    /// </summary>
    private async Task PreviousPreviewPage()
    {
        if (preview is null || previewPage <= 1)
        {
            return;
        }
        int page = previewPage - 1;
        OnlineAssessmentPreviewPageResponse? next = await ApiClient.GetOnlineAssessmentPreviewPageAsync(preview.AssessmentId, page, QuestionsPerPage);
        if (next is not null)
        {
            preview = next;
            previewPage = page;
        }
    }
    /// <summary>
    /// Uses the same pattern as PreviousPreviewPage. The upper bound comes from TotalQuestions on
    /// the page currently loaded.
    /// </summary>
    private async Task NextPreviewPage()
    {
        if (preview is null || previewPage >= PreviewPageCount)
        {
            return;
        }
        int page = previewPage + 1;
        OnlineAssessmentPreviewPageResponse? next = await ApiClient.GetOnlineAssessmentPreviewPageAsync(preview.AssessmentId, page, QuestionsPerPage);
        if (next is not null)
        {
            preview = next;
            previewPage = page;
        }
    }
    /// <summary>
    /// Loads the full paper and copies it into a new DraftModel for editing. Anything that is no
    /// longer a Draft is ignored silently, even if the list showed it as a draft.
    /// </summary>
    private async Task EditAsync(long id)
    {
        OnlineAssessmentDetailResponse? item = await ApiClient.GetOnlineAssessmentAsync(id);
        if (item is null || item.Status != "Draft")
        {
            return;
        }
        preview = null;
        // The audience mode is inferred from the data. Any stored student ids mean "Selected", and
        // none mean "Class".
        draft = new DraftModel { AssessmentId = item.AssessmentId, ExamTermId = item.ExamTermId, CampusId = item.CampusId, GradeLevelId = item.GradeLevelId, SectionId = item.SectionId, SubjectId = item.SubjectId, Title = item.Title, InstructionsHtml = item.InstructionsHtml, AvailableFrom = item.AvailableFrom, AvailableUntil = item.AvailableUntil, Audience = item.StudentIds.Count > 0 ? "Selected" : "Class", PassPercentage = item.PassPercentage, ShuffleQuestions = item.ShuffleQuestions, ShuffleOptions = item.ShuffleOptions, MaxAttempts = item.MaxAttempts };
        foreach (long studentId in item.StudentIds)
        {
            draft.SelectedStudentIds.Add(studentId);
        }
        // Questions and their options are copied in SortOrder, keeping their server ids, so the
        // editor's order matches the stored order.
        foreach (OnlineAssessmentQuestionInput question in item.Questions.OrderBy(question => question.SortOrder))
        {
            QuestionModel model = new QuestionModel { QuestionId = question.QuestionId, StemHtml = question.StemHtml, Topic = question.Topic, Difficulty = question.Difficulty, Marks = question.Marks, NegativeMarks = question.NegativeMarks, TimeLimitSeconds = question.TimeLimitSeconds, SortOrder = question.SortOrder };
            foreach (OnlineAssessmentOptionInput option in question.Options.OrderBy(x => x.SortOrder))
            {
                model.Options.Add(new OptionModel { OptionId = option.OptionId, ContentHtml = option.ContentHtml, IsCorrect = option.IsCorrect, SortOrder = option.SortOrder });
            }
            draft.Questions.Add(model);
        }
        // Resets the editor state as NewDraft does, except that no starter question is added.
        editing = true;
        questionPage = 1;
        answerFilter = "All";
        ResetImport();
        message = null;
    }
    /// <summary>
    /// Checks the chosen file's extension and size before it can be imported. On failure it records
    /// a warning and drops the file. It replaces any earlier warnings.
    /// </summary>
    private void SelectQuestionPaper(InputFileChangeEventArgs args)
    {
        questionPaperFile = args.File;
        importWarnings = [];
        // Only the name's extension is checked, case-insensitively. For example, "Paper.DOCX" is
        // accepted and ".doc" is rejected.
        string extension = System.IO.Path.GetExtension(questionPaperFile.Name);
        if (!extension.Equals(".pdf", StringComparison.OrdinalIgnoreCase) && !extension.Equals(".docx", StringComparison.OrdinalIgnoreCase))
        {
            importWarnings.Add("Choose a PDF or Word .docx file.");
            questionPaperFile = null;
            return;
        }
        // 10 * 1024 * 1024 = 10,485,760 bytes. A larger file is rejected here, before anything is
        // read.
        if (questionPaperFile.Size > 10 * 1024 * 1024)
        {
            importWarnings.Add("The selected file is larger than 10 MB.");
            questionPaperFile = null;
        }
    }
    /// <summary>
    /// Reads the chosen file into memory and sends it for parsing. It then appends the returned
    /// questions to the draft and builds summary warnings, turning any exception into a generic
    /// warning.
    /// </summary>
    private async Task LoadQuestionsAsync()
    {
        if (questionPaperFile is null)
        {
            return;
        }
        importing = true;
        message = null;
        importWarnings = [];
        try
        {
            // The same 10 MB ceiling is passed to OpenReadStream, which refuses to read past that
            // many bytes.
            await using System.IO.Stream stream = questionPaperFile.OpenReadStream(10 * 1024 * 1024);
            using var buffer = new System.IO.MemoryStream();
            await stream.CopyToAsync(buffer);
            // The whole file is sent as a byte array together with its name and content type.
            OnlineAssessmentDocumentRequest request = new(questionPaperFile.Name, questionPaperFile.ContentType, buffer.ToArray());
            OnlineAssessmentDocumentImportResponse? imported = await ApiClient.ImportOnlineAssessmentDocumentAsync(request);
            if (imported is null)
            {
                importWarnings.Add("The question paper could not be read. Check its format and try again.");
                return;
            }
            // The server's warnings replace the local list. An import with zero questions ends
            // here with just those warnings shown.
            importWarnings = [.. imported.Warnings];
            if (imported.Questions.Count == 0)
            {
                return;
            }
            // A draft that holds only the untouched starter question from NewDraft is emptied
            // first, so the import does not leave a blank question 1 ahead of it.
            if (draft.Questions.Count == 1 && IsBlankQuestion(draft.Questions[0]))
            {
                draft.Questions.Clear();
            }
            foreach (ImportedOnlineAssessmentQuestion question in imported.Questions.OrderBy(question => question.SortOrder))
            {
                // Imported questions continue the draft numbering. With 3 existing questions, the
                // first imported one gets SortOrder 4. Other fields take the QuestionModel
                // defaults.
                QuestionModel model = new()
                {
                    StemHtml = question.Content,
                    Topic = "Imported",
                    SortOrder = draft.Questions.Count + 1
                };
                foreach (ImportedOnlineAssessmentOption option in question.Options.OrderBy(option => option.SortOrder))
                {
                    model.Options.Add(new OptionModel
                    {
                        ContentHtml = option.Content,
                        IsCorrect = option.IsCorrect,
                        SortOrder = option.SortOrder
                    });
                }
                draft.Questions.Add(model);
            }
            // Returns to page 1, but the answer filter is left unchanged. New unanswered questions
            // may be hidden if "Answered" is active.
            questionPage = 1;
            // Server warnings mentioning "no answer key" are replaced by a single count of
            // unanswered questions across the whole draft.
            importWarnings.RemoveAll(warning => warning.Contains("no answer key", StringComparison.OrdinalIgnoreCase));
            if (MissingAnswerCount > 0)
            {
                importWarnings.Add($"{MissingAnswerCount} question(s) have no answer. They can be saved in the draft and completed later.");
            }
            // Inserted first, so the loaded-count summary heads the list above the other warnings.
            importWarnings.Insert(0, $"{imported.QuestionCount} question(s) loaded from {imported.FileName}. Review the content and answers below.");
            // Clearing the file after success disables the Load button, so the same file cannot be
            // imported twice by accident.
            questionPaperFile = null;
        }
        catch (Exception)
        {
            importWarnings.Add("The question paper could not be loaded. Check that it is a valid PDF or Word .docx file.");
        }
        finally
        {
            importing = false;
        }
    }
    /// <summary>
    /// Steps back one page, but not below 1.
    /// </summary>
    private void PreviousQuestionPage()
    {
        if (questionPage > 1)
        {
            questionPage--;
        }
    }
    /// <summary>
    /// Steps forward one page, up to the current filtered page count.
    /// </summary>
    private void NextQuestionPage()
    {
        if (questionPage < QuestionPageCount)
        {
            questionPage++;
        }
    }
    /// <summary>
    /// Changing the filter changes the page count, so the page resets to 1 to stay in range.
    /// </summary>
    private void SetAnswerFilter(string value)
    {
        answerFilter = value;
        questionPage = 1;
    }
    /// <summary>
    /// A question counts as blank when its stem and every option are empty or whitespace. A
    /// question with no options passes the option test vacuously.
    /// </summary>
    private static bool IsBlankQuestion(QuestionModel question) => string.IsNullOrWhiteSpace(question.StemHtml) && question.Options.All(option => string.IsNullOrWhiteSpace(option.ContentHtml));
    /// <summary>
    /// Clears the file, the warnings and the busy flag. It is called whenever the editor opens or
    /// closes.
    /// </summary>
    private void ResetImport()
    {
        questionPaperFile = null;
        importWarnings = [];
        importing = false;
    }
    /// <summary>
    /// Only the mode is stored. Selected student ids are kept, and SaveAsync ignores them in
    /// "Class" mode.
    /// </summary>
    private void SelectClassAudience(ChangeEventArgs _) => draft.Audience = "Class";
    private void SelectStudentAudience(ChangeEventArgs _) => draft.Audience = "Selected";
    /// <summary>
    /// HashSet.Add returns false when the id is already present, and in that case the id is
    /// removed. So each call flips the id in or out.
    /// </summary>
    private void ToggleStudent(long studentId)
    {
        if (!draft.SelectedStudentIds.Add(studentId))
        {
            draft.SelectedStudentIds.Remove(studentId);
        }
    }
    /// <summary>
    /// Appends a question numbered after the last one, with two options and option A marked
    /// correct. It then shows the last page under the "All" filter so that the new card is visible.
    /// </summary>
    private void AddQuestion()
    {
        QuestionModel q = new() { SortOrder = draft.Questions.Count + 1 };
        draft.Questions.Add(q);
        AddOption(q);
        AddOption(q);
        // The new question starts answered, so it does not add to the unanswered count until the
        // user clears it.
        q.Options[0].IsCorrect = true;
        answerFilter = "All";
        // Jumps to the last page. For example, adding a 26th question gives 2 pages and opens page
        // 2.
        questionPage = QuestionPageCount;
    }
    /// <summary>
    /// The new option takes the next SortOrder. The third option gets 3 and shows as "C".
    /// </summary>
    private static void AddOption(QuestionModel q) => q.Options.Add(new OptionModel { SortOrder = q.Options.Count + 1 });
    /// <summary>
    /// Sets IsCorrect by reference identity, so exactly the chosen option ends up correct.
    /// </summary>
    private static void SelectCorrect(QuestionModel q, OptionModel selected)
    {
        foreach (OptionModel option in q.Options)
        {
            option.IsCorrect = option == selected;
        }
    }
    /// <summary>
    /// Unmarks every option, making the question count as unanswered.
    /// </summary>
    private static void ClearAnswer(QuestionModel question)
    {
        foreach (OptionModel option in question.Options)
        {
            option.IsCorrect = false;
        }
    }
    /// <summary>
    /// Removes the question, renumbers the rest 1..n, and clamps the page. For example, going from
    /// 26 to 25 questions while on page 2 moves to page 1.
    /// </summary>
    private void RemoveQuestion(QuestionModel q)
    {
        draft.Questions.Remove(q);
        for (int i = 0; i < draft.Questions.Count; i++)
        {
            draft.Questions[i].SortOrder = i + 1;
        }
        questionPage = Math.Min(questionPage, QuestionPageCount);
    }
    /// <summary>
    /// Keeps at least 2 options. After a removal it renumbers SortOrder 1..n, and if no correct
    /// option is left, it marks the first option correct, even on a question that had its answer
    /// cleared.
    /// </summary>
    private static void RemoveOption(QuestionModel q, OptionModel o)
    {
        if (q.Options.Count <= 2)
        {
            return;
        }
        q.Options.Remove(o);
        for (int i = 0; i < q.Options.Count; i++)
        {
            q.Options[i].SortOrder = i + 1;
        }
        if (!q.Options.Any(x => x.IsCorrect))
        {
            q.Options[0].IsCorrect = true;
        }
    }
    /// <summary>
    /// Shows the first validation error in the editor message. The confirmation dialog opens only
    /// when validation passes.
    /// </summary>
    private void RequestSave()
    {
        message = ValidateDraft();
        if (message is not null)
        {
            return;
        }
        confirmingSave = true;
    }
    private void CancelSaveConfirmation() => confirmingSave = false;
    /// <summary>
    /// Closes the dialog, sends the draft as a save request, and on success reloads the library and
    /// leaves the editor. On failure it shows the returned error or a generic one.
    /// </summary>
    private async Task SaveAsync()
    {
        confirmingSave = false;
        saving = true;
        message = null;
        // Student ids are sent only in "Selected" mode. In the request, a SectionId that is not
        // positive becomes null, and each question and option is copied with its ids and
        // SortOrder.
        long[] studentIds = draft.Audience == "Selected" ? [.. draft.SelectedStudentIds] : [];
        (OnlineAssessmentSaveResponse? saved, string? error) = await ApiClient.SaveOnlineAssessmentAsync(new SaveOnlineAssessmentRequest(draft.AssessmentId, draft.ExamTermId, draft.CampusId, draft.GradeLevelId, draft.SectionId.HasValue && draft.SectionId.Value > 0 ? draft.SectionId : null, draft.SubjectId, draft.Title, draft.InstructionsHtml, draft.AvailableFrom, draft.AvailableUntil, draft.PassPercentage, draft.ShuffleQuestions, draft.ShuffleOptions, draft.MaxAttempts, studentIds, [.. draft.Questions.Select(q => new OnlineAssessmentQuestionInput(q.QuestionId, q.StemHtml, null, q.Topic, q.Difficulty, q.Marks, q.NegativeMarks, q.TimeLimitSeconds, q.SortOrder, [.. q.Options.Select(o => new OnlineAssessmentOptionInput(o.OptionId, o.ContentHtml, o.IsCorrect, o.SortOrder))]))]));
        // Cleared before the result is checked, so the Save button is enabled again after a
        // failure.
        saving = false;
        if (saved is null)
        {
            message = error ?? "The assessment could not be saved.";
            return;
        }
        // The library is refetched after a successful save, so new or changed drafts show up
        // there.
        IReadOnlyCollection<OnlineAssessmentSummaryResponse> all = await ApiClient.GetOnlineAssessmentsAsync();
        assessments = all.ToList();
        editing = false;
    }
    /// <summary>
    /// Checks the required selections and title, then each question in order. It returns the first
    /// problem as a message, or null when the draft can be saved. Unanswered questions and an empty
    /// question list both pass.
    /// </summary>
    private string? ValidateDraft()
    {
        if (draft.ExamTermId <= 0)
        {
            return "Select an exam term before saving.";
        }
        if (draft.CampusId <= 0)
        {
            return "Select a campus before saving.";
        }
        if (draft.GradeLevelId <= 0)
        {
            return "Select a grade before saving.";
        }
        if (draft.SubjectId <= 0)
        {
            return "Select a subject before saving.";
        }
        if (string.IsNullOrWhiteSpace(draft.Title))
        {
            return "Enter an assessment title before saving.";
        }
        // The checks are in a fixed order, so each question reports only its first problem. The
        // search stops at the first question that fails.
        for (int index = 0; index < draft.Questions.Count; index++)
        {
            QuestionModel question = draft.Questions[index];
            string? error = null;
            if (string.IsNullOrWhiteSpace(question.StemHtml))
            {
                error = "question content is empty";
            }
            else if (question.TimeLimitSeconds is < 10 or > 3600)
            {
                error = "time limit must be between 10 and 3,600 seconds";
            }
            else if (question.Marks <= 0)
            {
                error = "marks must be greater than zero";
            }
            else if (question.NegativeMarks < 0 || question.NegativeMarks > question.Marks)
            {
                error = "negative marks must be between zero and the question marks";
            }
            else if (question.Options.Count is < 2 or > 10)
            {
                error = "it must contain 2 to 10 options";
            }
            else if (question.Options.Any(option => string.IsNullOrWhiteSpace(option.ContentHtml)))
            {
                // Reports the 1-based position of the first empty option. For example, an empty
                // third option reads "option 3 is empty".
                error = $"option {question.Options.FindIndex(option => string.IsNullOrWhiteSpace(option.ContentHtml)) + 1} is empty";
            }
            else if (question.Options.Count(option => option.IsCorrect) > 1)
            {
                error = "more than one option is marked correct";
            }
            // Resets the filter and jumps to the failing question's page. For example, index 30
            // gives 30 / 25 + 1 = page 2.
            if (error is not null)
            {
                answerFilter = "All";
                questionPage = index / QuestionsPerPage + 1;
                return $"Question {index + 1} cannot be saved: {error}.";
            }
        }
        // Null means no problem was found, and RequestSave then opens the confirmation.
        return null;
    }
    /// <summary>
    /// Checks the right again, then asks the server to publish. A non-null result reloads the
    /// library and closes the preview. A null result leaves the preview open and shows no message.
    /// </summary>
    private async Task PublishAsync(long id)
    {
        if (!CanPublish)
        {
            return;
        }
        if ((await ApiClient.PublishOnlineAssessmentAsync(id)) is not null)
        {
            IReadOnlyCollection<OnlineAssessmentSummaryResponse> all = await ApiClient.GetOnlineAssessmentsAsync();
            assessments = all.ToList();
            preview = null;
        }
    }
    /// <summary>
    /// Asks the server for a new attempt. On success it navigates to the attempt page by the
    /// returned attempt id, and otherwise it shows the error or a fallback message.
    /// </summary>
    private async Task StartAsync(long id)
    {
        message = null;
        (OnlineAssessmentAttemptResponse? attempt, string? error) = await ApiClient.StartOnlineAssessmentAsync(id);
        if (attempt is not null)
        {
            Navigation.NavigateTo($"/online-assessments/attempt/{attempt.AttemptId}");
        }
        else
        {
            message = error ?? "The assessment could not be started. Please try again.";
        }
    }
    /// <summary>
    /// Uses the same answered test as the editor, applied to the preview's request types.
    /// </summary>
    private static bool HasAnswer(OnlineAssessmentQuestionInput question) => question.Options.Any(option => option.IsCorrect);
    /// <summary>
    /// An ordinal search for a "math-matrix" class attribute in the HTML, matching the .math-matrix
    /// styles in RenderStyles.
    /// </summary>
    private static bool IsRichMath(string content) => content.Contains("class=\"math-matrix", StringComparison.Ordinal);
    /// <summary>
    /// Maps SortOrder 1 to 'A' by character offset. For example, 4 gives 'D'.
    /// </summary>
    private static char OptionLetter(int sortOrder) => (char)('A' + sortOrder - 1);
    /// <summary>
    /// The mutable editor state for one paper. It starts with the defaults below, EditAsync fills
    /// it from a stored draft, and SaveAsync turns it into a save request.
    /// </summary>
    private sealed class DraftModel
    {
        public long? AssessmentId { get; set; }
        public long ExamTermId { get; set; }
        public long CampusId { get; set; }
        public long GradeLevelId { get; set; }
        /// <summary>
        /// Null means the whole grade without a section filter. FilteredStudents applies no section
        /// restriction in that case.
        /// </summary>
        public long? SectionId { get; set; }
        public long SubjectId { get; set; }
        public string? InstructionsHtml { get; set; }
        public DateTime? AvailableFrom { get; set; }
        public DateTime? AvailableUntil { get; set; }
        public string Title { get; set; } = "";
        /// <summary>
        /// "Class" or "Selected". It decides whether SelectedStudentIds are sent with the save.
        /// </summary>
        public string Audience { get; set; } = "Class";
        /// <summary>
        /// A set, so that toggling and loading never store the same student twice.
        /// </summary>
        public HashSet<long> SelectedStudentIds { get; } = [];
        /// <summary>
        /// New drafts start at a 50% pass mark, shuffled questions and options, and one attempt.
        /// </summary>
        public decimal PassPercentage { get; set; } = 50;
        public bool ShuffleQuestions { get; set; } = true;
        public bool ShuffleOptions { get; set; } = true;
        public int MaxAttempts { get; set; } = 1;
        /// <summary>
        /// Held by reference. Binders and handlers change QuestionModel objects in place, and the
        /// editor's derived counts read this list directly.
        /// </summary>
        public List<QuestionModel> Questions { get; } = [];
    }
    /// <summary>
    /// One editable question. New questions get 1 mark, 0 negative marks, a 60-second timer and
    /// "Medium" difficulty.
    /// </summary>
    private sealed class QuestionModel
    {
        /// <summary>
        /// Null for questions created in this page. EditAsync copies stored ids, and SaveAsync
        /// sends them back with the request.
        /// </summary>
        public long? QuestionId { get; set; }
        public string StemHtml { get; set; } = "";
        public string? Topic { get; set; }
        public string Difficulty { get; set; } = "Medium";
        public decimal Marks { get; set; } = 1;
        public decimal NegativeMarks { get; set; }
        public int TimeLimitSeconds { get; set; } = 60;
        /// <summary>
        /// The 1-based position shown as the card number. It also names the question's radio group,
        /// and RemoveQuestion keeps it consecutive.
        /// </summary>
        public int SortOrder { get; set; }
        public List<OptionModel> Options { get; } = [];
    }
    /// <summary>
    /// One editable answer option. It holds the option text, whether it is the correct answer, and
    /// its position.
    /// </summary>
    private sealed class OptionModel
    {
        public long? OptionId { get; set; }
        public string ContentHtml { get; set; } = "";
        public bool IsCorrect { get; set; }
        /// <summary>
        /// The 1-based position that OptionLetter turns into the letter shown. RemoveOption
        /// renumbers it after a removal.
        /// </summary>
        public int SortOrder { get; set; }
    }
}
