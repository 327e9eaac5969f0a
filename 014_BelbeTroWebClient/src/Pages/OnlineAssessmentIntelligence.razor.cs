/*
 * Builds a routed Blazor page by hand in BuildRenderTree that shows one of six assessment tools:
 * question bank, blueprints, moderation, remediation, monitoring or item quality, picked from the
 * "view" query value. After the first render, LoadAsync fetches every dataset the panels need at
 * once, and each panel draws from those fields. Form inputs write straight into private fields
 * through BindValue and date binders. Every action button goes through RunAsync, which sets the
 * busy flag, sends one request through the API client, and shows a success or error banner. Most
 * actions then reload all data, so each panel redraws from fresh server state.
 */
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// The page is reached at this route. The view query value picks which panel renders; the route
/// itself stays the same for all six.
/// </summary>
[Route("/online-assessments/intelligence")]
public class OnlineAssessmentIntelligence : ComponentBase
{
    /// <summary>
    /// These strings are the option text in the difficulty selects. The options have no value
    /// attribute, so under HTML rules the browser submits the text itself, and that text is what
    /// lands in bankDifficulty or a rule's Difficulty.
    /// </summary>
    private static readonly string[] Difficulties = ["Easy", "Medium", "Hard"];
    /// <summary>
    /// Cognitive levels are offered the same way as difficulties: the option text is the submitted
    /// value.
    /// </summary>
    private static readonly string[] CognitiveLevels = ["Remember", "Understand", "Apply", "Analyze", "Evaluate", "Create"];
    /// <summary>
    /// These are the notification types offered in the reminder drawer. The chosen text is sent
    /// unchanged as the type in ScheduleAsync.
    /// </summary>
    private static readonly string[] NotificationTypes = ["Opening", "DueSoon", "Overdue", "CompletionSummary"];
    /// <summary>
    /// datetime-local inputs exchange values in this invariant ISO-like layout. The date inputs
    /// format and parse with it directly instead of going through BindValue.
    /// </summary>
    private const string DateTimeFormat = "yyyy-MM-ddTHH:mm:ss";
    /// <summary>
    /// Starts true, so every render before LoadAsync finishes shows the loading notice instead of
    /// any panel.
    /// </summary>
    private bool loading = true;
    /// <summary>
    /// Set by RunAsync while a request is running. It disables the refresh and main action buttons
    /// so the same request is not sent twice.
    /// </summary>
    private bool busy;
    /// <summary>
    /// When true, QualityRows keeps only the rows flagged for review.
    /// </summary>
    private bool reviewOnly;
    /// <summary>
    /// Only ever set by OnParametersSet to one of the six known keys. BuildRenderTree, FormTitle
    /// and FormDescription all branch on it.
    /// </summary>
    private string view = "bank";
    /// <summary>
    /// Shown as a banner above the active panel whenever it is not blank. RunAsync clears it at the
    /// start of each action.
    /// </summary>
    private string message = string.Empty;
    /// <summary>
    /// Added to the banner's CSS class. The stylesheet only styles "success" and "error".
    /// </summary>
    private string messageKind = "success";
    /// <summary>
    /// Matched case-insensitively against topic, outcome and plain stem text by FilteredBank. Blank
    /// means no filtering.
    /// </summary>
    private string search = string.Empty;
    /// <summary>
    /// Stays null until LoadAsync succeeds. The render methods fall back to empty arrays through
    /// null-coalescing, so panels simply show no rows before then.
    /// </summary>
    private OnlineAssessmentIntelligenceResponse? intelligence;
    private OnlineAssessmentAnalyticsResponse? analytics;
    /// <summary>
    /// Kept as a mutable list; LoadAsync replaces it with a fresh copy of the fetched summaries
    /// each time.
    /// </summary>
    private List<OnlineAssessmentSummaryResponse> assessments = [];
    private IReadOnlyCollection<SubjectResponse> subjects = [];
    private IReadOnlyCollection<GradeLevelResponse> grades = [];
    private IReadOnlyCollection<CampusResponse> campuses = [];
    private IReadOnlyCollection<ExamTermResponse> terms = [];
    /// <summary>
    /// Null means the bank form creates a new item. A value means the form saves a new version of
    /// that bank question, which also changes the heading, the button text and shows the cancel
    /// button.
    /// </summary>
    private long? bankId;
    /// <summary>
    /// Zero means nothing is selected, matching the "0" placeholder option in the subject select.
    /// </summary>
    private long bankSubjectId;
    /// <summary>
    /// Zero stands for "All grades" and is sent as null by SaveBankAsync.
    /// </summary>
    private long bankGradeId;
    private string bankStem = "";
    private string bankExplanation = "";
    private string bankTopic = "";
    private string bankOutcome = "";
    private string bankDifficulty = "Medium";
    private string bankCognitive = "Understand";
    /// <summary>
    /// These defaults are the same ones ResetBank puts back after a save or cancel.
    /// </summary>
    private decimal bankMarks = 1;
    private int bankSeconds = 60;
    /// <summary>
    /// Index into bankOptions of the answer marked correct. The radio buttons read it and
    /// SaveBankAsync turns it into the IsCorrect flag.
    /// </summary>
    private int correctOption;
    /// <summary>
    /// One string per answer option. The editor draws one row per entry, so VersionBank can leave
    /// it longer or shorter than four.
    /// </summary>
    private List<string> bankOptions = ["", "", "", ""];
    private string blueprintName = "";
    private long blueprintSubjectId;
    private long blueprintGradeId;
    /// <summary>
    /// The blueprint editor always starts with one default rule. RemoveRule refuses to drop the
    /// last one, so the list is never empty.
    /// </summary>
    private List<RuleDraft> rules = [new()];
    /// <summary>
    /// Non-null opens the generation drawer under the blueprint lists. GenerateAsync sends this
    /// blueprint's id.
    /// </summary>
    private AssessmentBlueprintResponse? selectedBlueprint;
    private string generationTitle = "";
    private long generationTermId;
    private long generationCampusId;
    /// <summary>
    /// Nullable, so a blank seed input binds to null and the request then carries no seed.
    /// </summary>
    private int? generationSeed;
    /// <summary>
    /// Computed once, when the component instance is created, not when the drawer opens.
    /// </summary>
    private DateTime? generationFrom = DateTime.Now.AddHours(1);
    private DateTime? generationUntil = DateTime.Now.AddDays(1);
    private decimal generationPass = 50;
    private int generationAttempts = 1;
    /// <summary>
    /// Non-null opens the reminder drawer in the monitoring panel. ScheduleAsync uses its
    /// AssessmentId.
    /// </summary>
    private AssessmentCompletionResponse? scheduleAssessment;
    private string scheduleType = "DueSoon";
    /// <summary>
    /// Set by OpenSchedule each time the drawer opens, and edited through the datetime-local input.
    /// </summary>
    private DateTime scheduleAt = DateTime.Now.AddHours(1);
    /// <summary>
    /// The quality row whose distractor breakdown is expanded. Null means every row is collapsed,
    /// and at most one row is expanded at a time.
    /// </summary>
    private AssessmentQuestionQualityResponse? qualityQuestion;

    /// <summary>
    /// Filled from the "view" query string parameter. It is only read through OnParametersSet,
    /// which checks it against the six known keys.
    /// </summary>
    [SupplyParameterFromQuery(Name = "view")]
    public string? RequestedView { get; set; }

    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Checks access using the "/online-assessments" route key and the session's roles and
    /// permissions. A missing session passes nulls to the matrix.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/online-assessments", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    /// <summary>
    /// Either an admin-type role or the moderate permission is enough to show the Approve and
    /// Changes buttons on pending revisions.
    /// </summary>
    private bool CanModerate => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Academics.OnlineAssessment.Moderate");
    /// <summary>
    /// Unknown keys fall through to the question-bank title. In practice view only ever holds known
    /// keys, because OnParametersSet normalises it.
    /// </summary>
    private string FormTitle => view switch { "blueprints" => "Assessment Blueprints", "moderation" => "Assessment Moderation", "remediation" => "Learner Remediation", "monitoring" => "Assessment Monitoring", "quality" => "Item Quality Analysis", _ => "Question Bank" };
    private string FormDescription => view switch { "blueprints" => "Create reusable rules that balance assessment questions by topic, difficulty, cognitive level, and marks.", "moderation" => "Submit draft assessments for review and approve them or return them for changes before publishing.", "remediation" => "Generate and track targeted support activities from learners' submitted assessment results.", "monitoring" => "Track participation, completion, overdue attempts, and scheduled assessment reminders.", "quality" => "Evaluate question performance, distractor effectiveness, and items that require review.", _ => "Create, organize, search, and version reusable questions for future assessments." };
    /// <summary>
    /// Each access runs the filter again over the loaded bank and returns a new array. An item
    /// matches if any of topic, outcome or tag-stripped stem contains the search text; a null
    /// outcome counts as no match rather than an error.
    /// </summary>
    private IReadOnlyList<AssessmentBankQuestionResponse> FilteredBank => (intelligence?.BankQuestions ?? Array.Empty<AssessmentBankQuestionResponse>())
        .Where(x => string.IsNullOrWhiteSpace(search) || x.Topic.Contains(search, StringComparison.OrdinalIgnoreCase)
            || (x.CurriculumOutcome?.Contains(search, StringComparison.OrdinalIgnoreCase) ?? false) || Plain(x.StemHtml).Contains(search, StringComparison.OrdinalIgnoreCase)).ToArray();
    /// <summary>
    /// Flagged rows sort first, because true ranks above false when ordering descending. Ties are
    /// ordered by assessment title, and with reviewOnly set only the flagged rows remain.
    /// </summary>
    private IEnumerable<AssessmentQuestionQualityResponse> QualityRows => (intelligence?.Quality ?? Array.Empty<AssessmentQuestionQualityResponse>())
        .Where(x => !reviewOnly || x.RequiresReview).OrderByDescending(x => x.RequiresReview).ThenBy(x => x.AssessmentTitle);

    /// <summary>
    /// Sequence numbers here are fixed per source position, and loops reuse the same numbers on
    /// every pass. The renderer diffs frames by these numbers, so a number must never change
    /// between renders for the same spot.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Sets the browser tab title to the current panel's title through the PageTitle component
        // and its ChildContent fragment.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, FormTitle)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");
        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "oai-page");
        builder.OpenElement(6, "header");
        builder.AddAttribute(7, "class", "oai-head");
        builder.OpenElement(8, "div");
        builder.AddMarkupContent(9, "<span>Assessment Intelligence</span>");
        builder.OpenElement(10, "h1"); builder.AddContent(11, FormTitle); builder.CloseElement();
        builder.OpenElement(12, "p"); builder.AddContent(13, FormDescription); builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(14, "\n        ");
        builder.OpenElement(15, "button");
        builder.AddAttribute(16, "title", "Refresh " + FormTitle);
        // Calls LoadAsync directly, so a refresh does not clear the current banner unless the load
        // itself fails.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, LoadAsync));
        builder.AddAttribute(18, "disabled", busy);
        builder.AddMarkupContent(19, "<i class=\"bi bi-arrow-clockwise\"></i>");
        builder.AddMarkupContent(20, "<span>Refresh</span>");
        builder.CloseElement();
        builder.CloseElement();
        // Precedence: loading notice first, then sign-in prompt, then access denial. Panels render
        // only when the user is signed in, has access and loading is over.
        if (loading) builder.AddMarkupContent(21, "<section class=\"oai-state\">Loading assessment intelligence...</section>");
        else if (!ApiClient.IsAuthenticated) builder.AddMarkupContent(22, "<section class=\"oai-state\">Sign in to use Assessment Intelligence.</section>");
        else if (!HasAccess) builder.AddMarkupContent(23, "<section class=\"oai-state\">You do not have access to Assessment Intelligence.</section>");
        else
        {
            // Shown above whichever panel is active, so the result of an action stays visible
            // after the reload redraws the panel.
            if (!string.IsNullOrWhiteSpace(message))
            {
                builder.OpenElement(24, "div");
                builder.AddAttribute(25, "class", "oai-message " + messageKind);
                builder.AddContent(26, message);
                builder.CloseElement();
            }
            // No default case is needed, because view always holds one of these six keys.
            switch (view)
            {
                case "bank": RenderBank(builder); break;
                case "blueprints": RenderBlueprints(builder); break;
                case "moderation": RenderModeration(builder); break;
                case "remediation": RenderRemediation(builder); break;
                case "monitoring": RenderMonitoring(builder); break;
                case "quality": RenderQuality(builder); break;
            }
        }
        builder.CloseElement();
        // These sequence numbers sit above every number used by the panel methods, so they never
        // collide with frames emitted in between.
        builder.AddMarkupContent(656, "\n\n");
        // The stylesheet is emitted as raw markup inside the component on every render.
        builder.AddMarkupContent(657, Styles);
    }

    /// <summary>
    /// Draws the bank editor beside the searchable bank list. The editor binds to the bank fields,
    /// and its save button posts them through SaveBankAsync.
    /// </summary>
    private void RenderBank(RenderTreeBuilder builder)
    {
        builder.OpenElement(27, "section"); builder.AddAttribute(28, "class", "oai-layout");
        builder.OpenElement(29, "article"); builder.AddAttribute(30, "class", "oai-editor");
        builder.OpenElement(31, "header");
        builder.OpenElement(32, "div");
        builder.AddMarkupContent(33, "<span>Reusable source</span>");
        // The heading switches on bankId: null means creating a new item, a value means a new
        // version of an existing one.
        builder.OpenElement(34, "h2"); builder.AddContent(35, bankId is null ? "Add question-bank item" : "Create new version"); builder.CloseElement();
        builder.CloseElement();
        // Shown only while versioning. ResetBank clears bankId and the text fields, which turns
        // the form back into "add" mode.
        if (bankId is not null)
        {
            builder.OpenElement(36, "button");
            builder.AddAttribute(37, "class", "icon");
            builder.AddAttribute(38, "title", "Cancel versioning");
            builder.AddAttribute(39, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ResetBank));
            builder.AddMarkupContent(40, "<i class=\"bi bi-x-lg\"></i>");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(41, "\n                        ");
        builder.OpenElement(42, "div"); builder.AddAttribute(43, "class", "oai-form two");

        builder.OpenElement(44, "label"); builder.AddContent(45, "Subject");
        builder.OpenElement(46, "select");
        // BindValue uses the given number and the next one, and AddOption uses three. So the
        // numbers jump: 47–48 for the binding, 49–51 for the placeholder option, 52–54 for each
        // subject option, then 55 for the following markup.
        BindValue(builder, 47, bankSubjectId, value => bankSubjectId = value);
        // The "0" option lines up with the default field value of 0, so the select shows this
        // placeholder until a subject is picked.
        AddOption(builder, 49, "0", "Select subject");
        foreach (var subject in subjects) AddOption(builder, 52, subject.SubjectId, subject.SubjectName);
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(55, "\n                            ");

        builder.OpenElement(56, "label"); builder.AddContent(57, "Grade");
        builder.OpenElement(58, "select");
        BindValue(builder, 59, bankGradeId, value => bankGradeId = value);
        // Picking this keeps bankGradeId at 0, which SaveBankAsync sends as a null grade.
        AddOption(builder, 61, "0", "All grades");
        foreach (var grade in grades) AddOption(builder, 64, grade.GradeLevelId, grade.GradeName);
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(67, "\n                            ");

        builder.OpenElement(68, "label"); builder.AddContent(69, "Topic");
        builder.OpenElement(70, "input"); builder.AddAttribute(71, "placeholder", "e.g. Linear equations");
        BindValue(builder, 72, bankTopic, value => bankTopic = value);
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(74, "\n                            ");

        builder.OpenElement(75, "label"); builder.AddContent(76, "Curriculum outcome");
        builder.OpenElement(77, "input"); builder.AddAttribute(78, "placeholder", "Outcome or standard code");
        BindValue(builder, 79, bankOutcome, value => bankOutcome = value);
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(81, "\n                            ");

        builder.OpenElement(82, "label"); builder.AddContent(83, "Difficulty");
        builder.OpenElement(84, "select");
        BindValue(builder, 85, bankDifficulty, value => bankDifficulty = value);
        // The options get no value attribute, so the selected value is the difficulty text itself.
        foreach (var difficulty in Difficulties) { builder.OpenElement(87, "option"); builder.AddContent(88, difficulty); builder.CloseElement(); }
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(89, "\n                            ");

        builder.OpenElement(90, "label"); builder.AddContent(91, "Cognitive level");
        builder.OpenElement(92, "select");
        BindValue(builder, 93, bankCognitive, value => bankCognitive = value);
        foreach (var level in CognitiveLevels) { builder.OpenElement(95, "option"); builder.AddContent(96, level); builder.CloseElement(); }
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(97, "\n                            ");

        builder.OpenElement(98, "label"); builder.AddContent(99, "Marks");
        // min and step are only browser hints. The bound decimal is parsed with the invariant
        // culture, so "0.5" parses the same whatever the user's locale.
        builder.OpenElement(100, "input"); builder.AddAttribute(101, "type", "number"); builder.AddAttribute(102, "min", "0.25"); builder.AddAttribute(103, "step", "0.25");
        BindValue(builder, 104, bankMarks, value => bankMarks = value, CultureInfo.InvariantCulture);
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(106, "\n                            ");

        builder.OpenElement(107, "label"); builder.AddContent(108, "Seconds");
        builder.OpenElement(109, "input"); builder.AddAttribute(110, "type", "number"); builder.AddAttribute(111, "min", "10"); builder.AddAttribute(112, "max", "3600");
        // The 10 to 3600 range is enforced only by the browser's number input, not by this code.
        BindValue(builder, 113, bankSeconds, value => bankSeconds = value, CultureInfo.InvariantCulture);
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(115, "\n                            ");

        builder.OpenElement(116, "label"); builder.AddAttribute(117, "class", "wide"); builder.AddContent(118, "Question");
        builder.OpenElement(119, "textarea"); builder.AddAttribute(120, "rows", "4"); builder.AddAttribute(121, "placeholder", "Enter the question stem");
        BindValue(builder, 122, bankStem, value => bankStem = value);
        builder.CloseElement(); builder.CloseElement();
        builder.AddMarkupContent(124, "\n                            ");

        builder.OpenElement(125, "label"); builder.AddAttribute(126, "class", "wide"); builder.AddContent(127, "Worked explanation");
        builder.OpenElement(128, "textarea"); builder.AddAttribute(129, "rows", "2");
        BindValue(builder, 130, bankExplanation, value => bankExplanation = value);
        builder.CloseElement(); builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(132, "\n                        ");
        builder.OpenElement(133, "fieldset");
        builder.AddMarkupContent(134, "<legend>Answer options</legend>");
        // The loop follows the current bankOptions length, so a version loaded with five options
        // draws five rows.
        for (var index = 0; index < bankOptions.Count; index++)
        {
            // The for loop has one index variable shared by all passes. Copying it makes each
            // lambda capture its own position; otherwise every handler would see the final count.
            var optionIndex = index;
            builder.OpenElement(135, "label"); builder.AddAttribute(136, "class", "oai-option");
            builder.OpenElement(137, "input");
            builder.AddAttribute(138, "type", "radio");
            builder.AddAttribute(139, "name", "correct-option");
            // Every radio shares one name, so the browser allows a single checked answer, and its
            // checked state follows correctOption on each render.
            builder.AddAttribute(140, "checked", correctOption == optionIndex);
            builder.AddAttribute(141, "onchange", EventCallback.Factory.Create<ChangeEventArgs>(this, () => correctOption = optionIndex));
            builder.CloseElement();
            builder.OpenElement(142, "input");
            builder.AddAttribute(143, "value", bankOptions[optionIndex]);
            // Uses oninput with a manual value attribute, so the option text is stored on every
            // keystroke rather than on change. A null event value becomes an empty string.
            builder.AddAttribute(144, "oninput", EventCallback.Factory.Create<ChangeEventArgs>(this, (ChangeEventArgs args) => bankOptions[optionIndex] = args.Value?.ToString() ?? string.Empty));
            builder.AddAttribute(145, "placeholder", "Option " + (optionIndex + 1));
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(146, "\n                        ");
        builder.OpenElement(147, "button");
        builder.AddAttribute(148, "class", "primary");
        // SaveBankAsync decides between a new item and a new version from bankId; the button label
        // only mirrors that choice.
        builder.AddAttribute(149, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveBankAsync));
        builder.AddAttribute(150, "disabled", busy);
        builder.AddMarkupContent(151, "<i class=\"bi bi-database-add\"></i> ");
        builder.AddContent(152, bankId.HasValue ? "Save new version" : "Add to bank");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(153, "\n                    ");
        builder.OpenElement(154, "section"); builder.AddAttribute(155, "class", "oai-list");
        builder.OpenElement(156, "header");
        builder.AddMarkupContent(157, "<div><span>Active versions</span><h2>Question bank</h2></div>");
        builder.OpenElement(158, "input"); builder.AddAttribute(159, "placeholder", "Search topic or outcome");
        // BindValue wires onchange, so the list filters when the search box commits (blur or
        // Enter), not on each keystroke.
        BindValue(builder, 160, search, value => search = value);
        builder.CloseElement();
        builder.CloseElement();
        // FilteredBank is evaluated here and again by the loop. Both passes use the same search
        // value within one render, so they agree.
        if (FilteredBank.Count == 0) builder.AddMarkupContent(162, "<p class=\"empty\">No bank items match this view.</p>");
        foreach (var item in FilteredBank)
        {
            builder.OpenElement(163, "article"); builder.AddAttribute(164, "class", "bank-item");
            builder.OpenElement(165, "div"); builder.AddAttribute(166, "class", "tags");
            builder.OpenElement(167, "span"); builder.AddContent(168, item.SubjectName); builder.CloseElement();
            builder.OpenElement(169, "span"); builder.AddContent(170, item.GradeName ?? "All grades"); builder.CloseElement();
            builder.OpenElement(171, "span"); builder.AddContent(172, item.Difficulty); builder.CloseElement();
            builder.OpenElement(173, "span"); builder.AddContent(174, item.CognitiveLevel); builder.CloseElement();
            // Renders the version as "v" followed by the number, for example v3.
            builder.OpenElement(175, "span"); builder.AddContent(176, "v"); builder.AddContent(177, item.VersionNumber); builder.CloseElement();
            builder.CloseElement();
            // The stem is shown as plain text through Plain. No HTML from the bank item is
            // rendered as markup here.
            builder.OpenElement(178, "h3"); builder.AddContent(179, Plain(item.StemHtml)); builder.CloseElement();
            builder.OpenElement(180, "p"); builder.AddContent(181, item.Topic); builder.AddMarkupContent(182, " · "); builder.AddContent(183, item.CurriculumOutcome ?? "Outcome not tagged"); builder.CloseElement();
            builder.OpenElement(184, "footer");
            builder.OpenElement(185, "strong"); builder.AddContent(186, item.Marks); builder.AddContent(187, " marks"); builder.CloseElement();
            builder.OpenElement(188, "span"); builder.AddContent(189, item.Options.Count); builder.AddContent(190, " options"); builder.CloseElement();
            builder.OpenElement(191, "button");
            // Loads this item into the editor. Saving then posts a new version under its
            // BankQuestionId instead of creating a new item.
            builder.AddAttribute(192, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => VersionBank(item)));
            builder.AddMarkupContent(193, "<i class=\"bi bi-copy\"></i> New version");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Draws the blueprint editor and the blueprint library. When selectedBlueprint is set, it also
    /// draws a generation drawer below them.
    /// </summary>
    private void RenderBlueprints(RenderTreeBuilder builder)
    {
        builder.OpenElement(194, "section"); builder.AddAttribute(195, "class", "oai-layout");
        builder.OpenElement(196, "article"); builder.AddAttribute(197, "class", "oai-editor");
        builder.AddMarkupContent(198, "<header><div><span>Balanced composition</span><h2>Create assessment blueprint</h2></div></header>\n                        ");
        builder.OpenElement(199, "div"); builder.AddAttribute(200, "class", "oai-form two");

        builder.OpenElement(201, "label"); builder.AddContent(202, "Name");
        builder.OpenElement(203, "input");
        BindValue(builder, 204, blueprintName, value => blueprintName = value);
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(206, "label"); builder.AddContent(207, "Subject");
        builder.OpenElement(208, "select");
        BindValue(builder, 209, blueprintSubjectId, value => blueprintSubjectId = value);
        AddOption(builder, 211, "0", "Select subject");
        foreach (var subject in subjects) AddOption(builder, 214, subject.SubjectId, subject.SubjectName);
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(217, "label"); builder.AddContent(218, "Grade");
        builder.OpenElement(219, "select");
        BindValue(builder, 220, blueprintGradeId, value => blueprintGradeId = value);
        AddOption(builder, 222, "0", "Select grade");
        foreach (var grade in grades) AddOption(builder, 225, grade.GradeLevelId, grade.GradeName);
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(228, "div"); builder.AddAttribute(229, "class", "target");
        builder.AddMarkupContent(230, "<span>Blueprint target</span>");
        builder.OpenElement(231, "strong");
        // The target is recomputed from the draft rules on every render. Rules of 5 × 1 mark and 3
        // × 2 marks show "8 questions · 11 marks".
        builder.AddContent(232, rules.Sum(x => x.Count));
        builder.AddMarkupContent(233, " questions · ");
        builder.AddContent(234, rules.Sum(x => x.Count * x.Marks));
        builder.AddContent(235, " marks");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(236, "\n                        ");
        builder.OpenElement(237, "div"); builder.AddAttribute(238, "class", "rules");
        builder.OpenElement(239, "header");
        builder.AddMarkupContent(240, "<strong>Composition rules</strong>");
        builder.OpenElement(241, "button");
        builder.AddAttribute(242, "class", "icon");
        builder.AddAttribute(243, "title", "Add blueprint rule");
        builder.AddAttribute(244, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, AddRule));
        builder.AddMarkupContent(245, "<i class=\"bi bi-plus-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        // Each binder lambda captures this loop's rule object and writes into that RuleDraft
        // instance. The list can change between renders without the handlers mixing up rows.
        foreach (var rule in rules)
        {
            builder.OpenElement(246, "div"); builder.AddAttribute(247, "class", "rule");
            builder.OpenElement(248, "input"); builder.AddAttribute(249, "placeholder", "Topic (optional)");
            BindValue(builder, 250, rule.Topic, value => rule.Topic = value);
            builder.CloseElement();
            builder.OpenElement(252, "select");
            BindValue(builder, 253, rule.Difficulty, value => rule.Difficulty = value);
            // The bare value attribute gives this option an empty value. Choosing it leaves the
            // rule's field blank, and Empty turns that into null ("any") when the blueprint is
            // saved.
            builder.OpenElement(255, "option"); builder.AddAttribute(256, "value"); builder.AddContent(257, "Any difficulty"); builder.CloseElement();
            foreach (var difficulty in Difficulties) { builder.OpenElement(258, "option"); builder.AddContent(259, difficulty); builder.CloseElement(); }
            builder.CloseElement();
            builder.OpenElement(260, "select");
            BindValue(builder, 261, rule.Cognitive, value => rule.Cognitive = value);
            builder.OpenElement(263, "option"); builder.AddAttribute(264, "value"); builder.AddContent(265, "Any cognitive level"); builder.CloseElement();
            foreach (var level in CognitiveLevels) { builder.OpenElement(266, "option"); builder.AddContent(267, level); builder.CloseElement(); }
            builder.CloseElement();
            builder.OpenElement(268, "input"); builder.AddAttribute(269, "type", "number"); builder.AddAttribute(270, "min", "1"); builder.AddAttribute(271, "title", "Question count");
            // Count and Marks are parsed with the invariant culture, and the on-screen total above
            // updates once a change commits.
            BindValue(builder, 272, rule.Count, value => rule.Count = value, CultureInfo.InvariantCulture);
            builder.CloseElement();
            builder.OpenElement(274, "input"); builder.AddAttribute(275, "type", "number"); builder.AddAttribute(276, "min", "0.25"); builder.AddAttribute(277, "step", "0.25"); builder.AddAttribute(278, "title", "Marks per question");
            BindValue(builder, 279, rule.Marks, value => rule.Marks = value, CultureInfo.InvariantCulture);
            builder.CloseElement();
            builder.OpenElement(281, "button");
            builder.AddAttribute(282, "class", "icon");
            builder.AddAttribute(283, "title", "Remove rule");
            // RemoveRule ignores the click when only one rule remains.
            builder.AddAttribute(284, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemoveRule(rule)));
            builder.AddMarkupContent(285, "<i class=\"bi bi-trash\"></i>");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(286, "\n                        ");
        builder.OpenElement(287, "button");
        builder.AddAttribute(288, "class", "primary");
        builder.AddAttribute(289, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, SaveBlueprintAsync));
        builder.AddAttribute(290, "disabled", busy);
        builder.AddMarkupContent(291, "<i class=\"bi bi-diagram-3\"></i> Save blueprint");
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(292, "\n                    ");
        builder.OpenElement(293, "section"); builder.AddAttribute(294, "class", "oai-list");
        builder.AddMarkupContent(295, "<header><div><span>Reusable structures</span><h2>Blueprint library</h2></div></header>");
        // The library lists the blueprints returned with the intelligence data. Their totals and
        // available counts come from the server, not from the draft rules.
        foreach (var item in intelligence?.Blueprints ?? Array.Empty<AssessmentBlueprintResponse>())
        {
            builder.OpenElement(296, "article"); builder.AddAttribute(297, "class", "blueprint");
            builder.OpenElement(298, "div");
            builder.OpenElement(299, "h3"); builder.AddContent(300, item.BlueprintName); builder.CloseElement();
            builder.OpenElement(301, "p"); builder.AddContent(302, item.SubjectName); builder.AddMarkupContent(303, " · "); builder.AddContent(304, item.GradeName); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(305, "div"); builder.AddAttribute(306, "class", "blueprint-stats");
            builder.OpenElement(307, "span"); builder.OpenElement(308, "strong"); builder.AddContent(309, item.TargetQuestionCount); builder.CloseElement(); builder.AddContent(310, " questions"); builder.CloseElement();
            builder.OpenElement(311, "span"); builder.OpenElement(312, "strong"); builder.AddContent(313, item.TargetMarks); builder.CloseElement(); builder.AddContent(314, " marks"); builder.CloseElement();
            builder.OpenElement(315, "span"); builder.OpenElement(316, "strong"); builder.AddContent(317, item.AvailableQuestions); builder.CloseElement(); builder.AddContent(318, " available"); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(319, "div"); builder.AddAttribute(320, "class", "rule-summary");
            foreach (var rule in item.Rules)
            {
                builder.OpenElement(321, "span");
                // Null topic or difficulty on a saved rule means unrestricted, shown as "Any
                // topic" or "Any difficulty".
                builder.AddContent(322, rule.Topic ?? "Any topic");
                builder.AddMarkupContent(323, " · ");
                builder.AddContent(324, rule.Difficulty ?? "Any difficulty");
                builder.AddMarkupContent(325, " · ");
                builder.AddContent(326, rule.QuestionCount);
                builder.AddMarkupContent(327, " × ");
                builder.AddContent(328, rule.MarksPerQuestion);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.OpenElement(329, "button");
            // Opens the drawer for this blueprint and fills in a default paper title. It does not
            // call the server yet.
            builder.AddAttribute(330, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => StartGeneration(item)));
            builder.AddMarkupContent(331, "<i class=\"bi bi-shuffle\"></i> Generate paper");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
        // Without a selected blueprint the drawer is omitted entirely.
        if (selectedBlueprint is null) return;

        builder.OpenElement(332, "section"); builder.AddAttribute(333, "class", "oai-drawer");
        builder.OpenElement(334, "header");
        builder.OpenElement(335, "div");
        builder.AddMarkupContent(336, "<span>Reproducible generation</span>");
        builder.OpenElement(337, "h2"); builder.AddContent(338, selectedBlueprint.BlueprintName); builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(339, "button");
        builder.AddAttribute(340, "class", "icon");
        builder.AddAttribute(341, "title", "Close generator");
        builder.AddAttribute(342, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => selectedBlueprint = null));
        builder.AddMarkupContent(343, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(344, "div"); builder.AddAttribute(345, "class", "oai-form four");

        builder.OpenElement(346, "label"); builder.AddContent(347, "Paper title");
        builder.OpenElement(348, "input");
        BindValue(builder, 349, generationTitle, value => generationTitle = value);
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(351, "label"); builder.AddContent(352, "Term");
        builder.OpenElement(353, "select");
        BindValue(builder, 354, generationTermId, value => generationTermId = value);
        AddOption(builder, 356, "0", "Select term");
        foreach (var term in terms) AddOption(builder, 359, term.ExamTermId, term.TermName);
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(362, "label"); builder.AddContent(363, "Campus");
        builder.OpenElement(364, "select");
        BindValue(builder, 365, generationCampusId, value => generationCampusId = value);
        AddOption(builder, 367, "0", "Select campus");
        foreach (var campus in campuses) AddOption(builder, 370, campus.CampusId, campus.CampusName);
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(373, "label"); builder.AddContent(374, "Random seed");
        builder.OpenElement(375, "input"); builder.AddAttribute(376, "type", "number");
        // A cleared field binds to null, which leaves the seed out of the generation request.
        BindValue(builder, 377, generationSeed, value => generationSeed = value, CultureInfo.InvariantCulture);
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(379, "label"); builder.AddContent(380, "Available from");
        builder.OpenElement(381, "input"); builder.AddAttribute(382, "type", "datetime-local");
        // These inputs pass DateTimeFormat explicitly, since datetime-local expects the
        // yyyy-MM-ddTHH:mm:ss layout. A cleared input binds to null through the nullable binder.
        builder.AddAttribute(383, "value", BindConverter.FormatValue(generationFrom, DateTimeFormat, CultureInfo.InvariantCulture));
        builder.AddAttribute(384, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => generationFrom = value, generationFrom, DateTimeFormat, CultureInfo.InvariantCulture));
        // Tells the renderer that onchange updates the value attribute, so the typed value is not
        // overwritten by a stale render.
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(385, "label"); builder.AddContent(386, "Available until");
        builder.OpenElement(387, "input"); builder.AddAttribute(388, "type", "datetime-local");
        builder.AddAttribute(389, "value", BindConverter.FormatValue(generationUntil, DateTimeFormat, CultureInfo.InvariantCulture));
        builder.AddAttribute(390, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime? value) => generationUntil = value, generationUntil, DateTimeFormat, CultureInfo.InvariantCulture));
        builder.SetUpdatesAttributeName("value");
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(391, "label"); builder.AddContent(392, "Pass %");
        builder.OpenElement(393, "input"); builder.AddAttribute(394, "type", "number"); builder.AddAttribute(395, "min", "0"); builder.AddAttribute(396, "max", "100");
        BindValue(builder, 397, generationPass, value => generationPass = value, CultureInfo.InvariantCulture);
        builder.CloseElement(); builder.CloseElement();

        builder.OpenElement(399, "label"); builder.AddContent(400, "Attempts");
        builder.OpenElement(401, "input"); builder.AddAttribute(402, "type", "number"); builder.AddAttribute(403, "min", "1"); builder.AddAttribute(404, "max", "10");
        BindValue(builder, 405, generationAttempts, value => generationAttempts = value, CultureInfo.InvariantCulture);
        builder.CloseElement(); builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(407, "button");
        builder.AddAttribute(408, "class", "primary");
        // GenerateAsync navigates away on success instead of reloading this page.
        builder.AddAttribute(409, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, GenerateAsync));
        builder.AddAttribute(410, "disabled", busy);
        builder.AddMarkupContent(411, "<i class=\"bi bi-magic\"></i> Build balanced draft");
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Two columns: the user's draft papers that can be submitted, and every moderation revision in
    /// the loaded data with decision buttons for moderators.
    /// </summary>
    private void RenderModeration(RenderTreeBuilder builder)
    {
        builder.OpenElement(412, "section"); builder.AddAttribute(413, "class", "oai-columns");
        builder.OpenElement(414, "article"); builder.AddAttribute(415, "class", "oai-panel");
        builder.AddMarkupContent(416, "<header><div><span>Draft control</span><h2>Submit for moderation</h2></div></header>");
        // Only drafts the current user can manage appear in the submit list.
        foreach (var paper in assessments.Where(x => x.CanManage && x.Status == "Draft"))
        {
            // Looks up the highest revision number for this assessment in the loaded moderation
            // records, or null if it was never submitted.
            var latest = LatestRevision(paper.AssessmentId);
            builder.OpenElement(417, "div"); builder.AddAttribute(418, "class", "workflow-row");
            builder.OpenElement(419, "div");
            builder.OpenElement(420, "strong"); builder.AddContent(421, paper.Title); builder.CloseElement();
            builder.OpenElement(422, "small"); builder.AddContent(423, paper.SubjectName); builder.AddMarkupContent(424, " · "); builder.AddContent(425, paper.QuestionCount); builder.AddContent(426, " questions"); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(427, "span");
            // With no revision the class becomes just "status ", since concatenating a null string
            // adds nothing. "ChangesRequested" lowercases to "changesrequested", which matches the
            // stylesheet.
            builder.AddAttribute(428, "class", "status " + latest?.Status.ToLowerInvariant());
            builder.AddContent(429, latest?.Status ?? "Not submitted");
            builder.CloseElement();
            builder.OpenElement(430, "button");
            builder.AddAttribute(431, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => SubmitModerationAsync(paper.AssessmentId)));
            // Submission is blocked while a revision is still pending, so a paper cannot be queued
            // twice.
            builder.AddAttribute(432, "disabled", busy || latest?.Status == "Pending");
            builder.AddMarkupContent(433, "<i class=\"bi bi-send-check\"></i> Submit");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(434, "\n                    ");
        builder.OpenElement(435, "article"); builder.AddAttribute(436, "class", "oai-panel");
        builder.AddMarkupContent(437, "<header><div><span>Approval inbox</span><h2>Moderation decisions</h2></div></header>");
        foreach (var item in intelligence?.Moderation ?? Array.Empty<AssessmentModerationResponse>())
        {
            builder.OpenElement(438, "div"); builder.AddAttribute(439, "class", "decision");
            builder.OpenElement(440, "div");
            builder.OpenElement(441, "strong"); builder.AddContent(442, item.AssessmentTitle); builder.AddMarkupContent(443, " · revision "); builder.AddContent(444, item.RevisionNumber); builder.CloseElement();
            builder.OpenElement(445, "small"); builder.AddContent(446, item.SubmittedBy); builder.AddMarkupContent(447, " · "); builder.AddContent(448, item.SubmittedAt.ToString("dd MMM HH:mm")); builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(449, "\n                                ");
            builder.OpenElement(450, "span"); builder.AddAttribute(451, "class", "status " + item.Status.ToLowerInvariant()); builder.AddContent(452, item.Status); builder.CloseElement();
            // Decision buttons appear only for pending revisions, and only for users who pass
            // CanModerate; everyone else sees the status alone.
            if (item.Status == "Pending" && CanModerate)
            {
                builder.OpenElement(453, "div");
                builder.OpenElement(454, "button");
                builder.AddAttribute(455, "class", "approve");
                builder.AddAttribute(456, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ApproveAsync(item.RevisionId)));
                builder.AddMarkupContent(457, "<i class=\"bi bi-check-lg\"></i> Approve");
                builder.CloseElement();
                builder.OpenElement(458, "button");
                builder.AddAttribute(459, "class", "changes");
                builder.AddAttribute(460, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RequestChangesAsync(item.RevisionId)));
                builder.AddMarkupContent(461, "<i class=\"bi bi-arrow-return-left\"></i> Changes");
                builder.CloseElement();
                builder.CloseElement();
            }
            else if (!string.IsNullOrWhiteSpace(item.Comments))
            {
                builder.OpenElement(462, "p"); builder.AddContent(463, item.Comments); builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Left column lists submitted attempts with a button to create remediation. Right column lists
    /// every remediation plan already loaded.
    /// </summary>
    private void RenderRemediation(RenderTreeBuilder builder)
    {
        builder.OpenElement(464, "section"); builder.AddAttribute(465, "class", "oai-columns");
        builder.OpenElement(466, "article"); builder.AddAttribute(467, "class", "oai-panel");
        builder.AddMarkupContent(468, "<header><div><span>Automatic intervention</span><h2>Submitted attempts</h2></div></header>");
        // Only attempts whose status is "Submitted" are offered. Before analytics loads, the empty
        // fallback array is used.
        foreach (var attempt in analytics?.Attempts.Where(x => x.Status == "Submitted") ?? Array.Empty<OnlineAssessmentAnalyticsAttemptResponse>())
        {
            // Counts the existing plans for this attempt by matching AttemptId. It re-scans the
            // remediation list for each attempt row.
            var plans = intelligence?.Remediation.Count(x => x.AttemptId == attempt.AttemptId) ?? 0;
            builder.OpenElement(469, "div"); builder.AddAttribute(470, "class", "workflow-row");
            builder.OpenElement(471, "div");
            builder.OpenElement(472, "strong"); builder.AddContent(473, attempt.StudentName); builder.CloseElement();
            // Percentage is nullable. A null value renders nothing before the "%", while 66.67
            // renders as "66.7".
            builder.OpenElement(474, "small"); builder.AddContent(475, attempt.AssessmentTitle); builder.AddMarkupContent(476, " · "); builder.AddContent(477, attempt.Percentage?.ToString("0.#")); builder.AddContent(478, "%"); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(479, "span"); builder.AddContent(480, plans); builder.AddContent(481, " plan(s)"); builder.CloseElement();
            builder.OpenElement(482, "button");
            builder.AddAttribute(483, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => RemediateAsync(attempt.AttemptId)));
            builder.AddMarkupContent(484, "<i class=\"bi bi-lightning-charge\"></i> Generate");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(485, "\n                    ");
        builder.OpenElement(486, "article"); builder.AddAttribute(487, "class", "oai-panel");
        builder.AddMarkupContent(488, "<header><div><span>Assigned support</span><h2>Remediation queue</h2></div></header>");
        foreach (var plan in intelligence?.Remediation ?? Array.Empty<AssessmentRemediationResponse>())
        {
            builder.OpenElement(489, "div"); builder.AddAttribute(490, "class", "remediation");
            builder.OpenElement(491, "span"); builder.AddContent(492, plan.Status); builder.CloseElement();
            builder.OpenElement(493, "h3"); builder.AddContent(494, plan.Title); builder.CloseElement();
            builder.OpenElement(495, "p"); builder.AddContent(496, plan.StudentName); builder.AddMarkupContent(497, " · "); builder.AddContent(498, plan.SubjectName); builder.CloseElement();
            builder.OpenElement(499, "small"); builder.AddContent(500, plan.Instructions); builder.CloseElement();
            // Plans without a due date show "without deadline".
            builder.OpenElement(501, "footer"); builder.AddContent(502, "Due "); builder.AddContent(503, plan.DueAt?.ToString("dd MMM yyyy") ?? "without deadline"); builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// One card per assessment's completion figures. A reminder drawer can open below them,
    /// followed by the ledger of scheduled notifications.
    /// </summary>
    private void RenderMonitoring(RenderTreeBuilder builder)
    {
        builder.OpenElement(504, "section"); builder.AddAttribute(505, "class", "oai-monitor");
        foreach (var item in intelligence?.Completion ?? Array.Empty<AssessmentCompletionResponse>())
        {
            builder.OpenElement(506, "article");
            builder.OpenElement(507, "header");
            builder.OpenElement(508, "div");
            builder.OpenElement(509, "span"); builder.AddContent(510, item.SubjectName); builder.CloseElement();
            builder.OpenElement(511, "h2"); builder.AddContent(512, item.AssessmentTitle); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(513, "strong"); builder.AddContent(514, item.CompletionRate.ToString("0.#")); builder.AddContent(515, "%"); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(516, "div"); builder.AddAttribute(517, "class", "progress");
            // Only the bar width is clamped to 0–100, so a rate of 120 fills the bar while the
            // headline still reads "120%".
            builder.OpenElement(518, "i"); builder.AddAttribute(519, "style", $"width:{Math.Clamp(item.CompletionRate, 0m, 100m):0.#}%"); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(520, "div"); builder.AddAttribute(521, "class", "monitor-stats");
            builder.OpenElement(522, "span"); builder.OpenElement(523, "strong"); builder.AddContent(524, item.EligibleStudents); builder.CloseElement(); builder.AddContent(525, " eligible"); builder.CloseElement();
            builder.OpenElement(526, "span"); builder.OpenElement(527, "strong"); builder.AddContent(528, item.Submitted); builder.CloseElement(); builder.AddContent(529, " submitted"); builder.CloseElement();
            builder.OpenElement(530, "span"); builder.OpenElement(531, "strong"); builder.AddContent(532, item.InProgress); builder.CloseElement(); builder.AddContent(533, " in progress"); builder.CloseElement();
            builder.OpenElement(534, "span"); builder.OpenElement(535, "strong"); builder.AddContent(536, item.NotStarted); builder.CloseElement(); builder.AddContent(537, " not started"); builder.CloseElement();
            builder.OpenElement(538, "span"); builder.AddAttribute(539, "class", "overdue"); builder.OpenElement(540, "strong"); builder.AddContent(541, item.Overdue); builder.CloseElement(); builder.AddContent(542, " overdue"); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(543, "footer");
            // AvailableUntil is nullable; assessments without an end show "without deadline".
            builder.OpenElement(544, "span"); builder.AddContent(545, "Due "); builder.AddContent(546, item.AvailableUntil?.ToString("dd MMM yyyy HH:mm") ?? "without deadline"); builder.CloseElement();
            builder.OpenElement(547, "button");
            // Opens the reminder drawer for this assessment and pre-fills a send time.
            builder.AddAttribute(548, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => OpenSchedule(item)));
            builder.AddMarkupContent(549, "<i class=\"bi bi-bell\"></i> Schedule reminder");
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        // The drawer is drawn only while an assessment is chosen. Closing it sets
        // scheduleAssessment back to null.
        if (scheduleAssessment is not null)
        {
            builder.OpenElement(550, "section"); builder.AddAttribute(551, "class", "oai-drawer");
            builder.OpenElement(552, "header");
            builder.OpenElement(553, "div");
            builder.AddMarkupContent(554, "<span>Scheduled communication</span>");
            builder.OpenElement(555, "h2"); builder.AddContent(556, scheduleAssessment.AssessmentTitle); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(557, "button");
            builder.AddAttribute(558, "class", "icon");
            builder.AddAttribute(559, "title", "Close reminder");
            builder.AddAttribute(560, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => scheduleAssessment = null));
            builder.AddMarkupContent(561, "<i class=\"bi bi-x-lg\"></i>");
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(562, "div"); builder.AddAttribute(563, "class", "oai-form two");
            builder.OpenElement(564, "label"); builder.AddContent(565, "Notification type");
            builder.OpenElement(566, "select");
            BindValue(builder, 567, scheduleType, value => scheduleType = value);
            foreach (var type in NotificationTypes) { builder.OpenElement(569, "option"); builder.AddContent(570, type); builder.CloseElement(); }
            builder.CloseElement(); builder.CloseElement();
            builder.OpenElement(571, "label"); builder.AddContent(572, "Send at");
            builder.OpenElement(573, "input"); builder.AddAttribute(574, "type", "datetime-local");
            // Unlike the generation dates, scheduleAt is non-nullable, so this binder parses into
            // a plain DateTime.
            builder.AddAttribute(575, "value", BindConverter.FormatValue(scheduleAt, DateTimeFormat, CultureInfo.InvariantCulture));
            builder.AddAttribute(576, "onchange", EventCallback.Factory.CreateBinder(this, (DateTime value) => scheduleAt = value, scheduleAt, DateTimeFormat, CultureInfo.InvariantCulture));
            builder.SetUpdatesAttributeName("value");
            builder.CloseElement(); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(577, "button");
            builder.AddAttribute(578, "class", "primary");
            builder.AddAttribute(579, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, ScheduleAsync));
            builder.AddMarkupContent(580, "<i class=\"bi bi-calendar-check\"></i> Schedule notification");
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.OpenElement(581, "section"); builder.AddAttribute(582, "class", "oai-panel");
        builder.AddMarkupContent(583, "<header><div><span>Delivery ledger</span><h2>Notification schedule</h2></div></header>");
        // Lists every notification returned with the intelligence data, with its status in the
        // same status-class pattern as moderation.
        foreach (var notification in intelligence?.Notifications ?? Array.Empty<AssessmentNotificationResponse>())
        {
            builder.OpenElement(584, "div"); builder.AddAttribute(585, "class", "workflow-row");
            builder.OpenElement(586, "div");
            builder.OpenElement(587, "strong"); builder.AddContent(588, notification.AssessmentTitle); builder.CloseElement();
            builder.OpenElement(589, "small"); builder.AddContent(590, notification.NotificationType); builder.AddMarkupContent(591, " · "); builder.AddContent(592, notification.ScheduledAt.ToString("dd MMM HH:mm")); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(593, "span"); builder.AddAttribute(594, "class", "status " + notification.Status.ToLowerInvariant()); builder.AddContent(595, notification.Status); builder.CloseElement();
            // A null recipient count shows "-".
            builder.OpenElement(596, "span"); builder.AddContent(597, notification.RecipientCount?.ToString() ?? "-"); builder.AddContent(598, " recipients"); builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Renders the item-analysis table. Clicking a row expands an extra row with that question's
    /// distractor selection rates.
    /// </summary>
    private void RenderQuality(RenderTreeBuilder builder)
    {
        builder.OpenElement(599, "section"); builder.AddAttribute(600, "class", "oai-panel");
        builder.OpenElement(601, "header");
        builder.AddMarkupContent(602, "<div><span>Item analysis</span><h2>Question-quality indicators</h2></div>");
        builder.OpenElement(603, "label"); builder.AddAttribute(604, "class", "toggle");
        builder.OpenElement(605, "input"); builder.AddAttribute(606, "type", "checkbox");
        // Binds a bool to the checked attribute instead of value. The onchange binder converts the
        // checkbox state and SetUpdatesAttributeName tracks "checked".
        BindValue(builder, 607, reviewOnly, value => reviewOnly = value, attribute: "checked");
        builder.CloseElement();
        builder.AddContent(609, " Review required only");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(610, "\n                    ");
        builder.OpenElement(611, "div"); builder.AddAttribute(612, "class", "quality-table");
        builder.OpenElement(613, "table");
        builder.AddMarkupContent(614, "<thead><tr><th>Question</th><th>Tags</th><th>Responses</th><th>Correct</th><th>Discrimination</th><th>Avg. time</th><th>Review</th></tr></thead>");
        builder.OpenElement(615, "tbody");
        foreach (var item in QualityRows)
        {
            builder.OpenElement(616, "tr");
            // A null attribute value is left off the element, so unflagged rows carry no class at
            // all.
            builder.AddAttribute(617, "class", item.RequiresReview ? "flagged" : null);
            // Clicking toggles the detail row through ToggleQuality; it collapses if this row is
            // already open, otherwise it replaces the open one.
            builder.AddAttribute(618, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => ToggleQuality(item)));
            builder.OpenElement(619, "td");
            builder.OpenElement(620, "strong"); builder.AddContent(621, Plain(item.AssessmentTitle)); builder.CloseElement();
            builder.OpenElement(622, "small"); builder.AddContent(623, Plain(item.Topic)); builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(624, "td"); builder.AddContent(625, item.Difficulty); builder.AddMarkupContent(626, " · "); builder.AddContent(627, item.CognitiveLevel); builder.CloseElement();
            builder.OpenElement(628, "td"); builder.AddContent(629, item.ResponseCount); builder.CloseElement();
            builder.OpenElement(630, "td"); builder.AddContent(631, item.CorrectRate.ToString("0.#")); builder.AddContent(632, "%"); builder.CloseElement();
            builder.OpenElement(633, "td"); builder.AddContent(634, item.DiscriminationIndex.ToString("0.#")); builder.CloseElement();
            builder.OpenElement(635, "td"); builder.AddContent(636, item.AverageSeconds.ToString("0.#")); builder.AddContent(637, "s"); builder.CloseElement();
            builder.OpenElement(638, "td");
            builder.OpenElement(639, "span"); builder.AddAttribute(640, "class", "status " + (item.RequiresReview ? "changesrequested" : "approved")); builder.AddContent(641, item.ReviewReason); builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
            // The detail row is matched by QuestionId, not by reference, so it stays open after a
            // reload brings new row objects for the same question.
            if (qualityQuestion?.QuestionId == item.QuestionId)
            {
                builder.OpenElement(642, "tr"); builder.AddAttribute(643, "class", "distractor-row");
                // The span of 7 matches the seven header columns, so the detail cell covers the
                // full table width.
                builder.OpenElement(644, "td"); builder.AddAttribute(645, "colspan", "7");
                builder.OpenElement(646, "div");
                builder.AddMarkupContent(647, "<strong>Distractor effectiveness</strong>");
                foreach (var distractor in item.Distractors)
                {
                    // Options marked as not effective get the "weak" class. The icon marks which
                    // option is the correct answer.
                    builder.OpenElement(648, "span"); builder.AddAttribute(649, "class", distractor.IsEffective ? null : "weak");
                    builder.OpenElement(650, "i"); builder.AddAttribute(651, "class", "bi " + (distractor.IsCorrect ? "bi-check-circle" : "bi-circle")); builder.CloseElement();
                    builder.AddContent(652, Plain(distractor.ContentHtml));
                    builder.OpenElement(653, "b"); builder.AddContent(654, distractor.SelectionRate.ToString("0.#")); builder.AddContent(655, "%"); builder.CloseElement();
                    builder.CloseElement();
                }
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
        }
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes the formatted value into the given attribute at sequence and the change binder at
    /// sequence + 1. Callers must therefore leave the next number free, and the binder parses the
    /// browser string back into T with the same culture.
    /// </summary>
    private void BindValue<T>(RenderTreeBuilder builder, int sequence, T value, Action<T> setter, CultureInfo? culture = null, string attribute = "value")
    {
        builder.AddAttribute(sequence, attribute, BindConverter.FormatValue(value, culture));
        builder.AddAttribute(sequence + 1, "onchange", EventCallback.Factory.CreateBinder(this, setter, value, culture));
        // Marks the attribute as the one onchange updates, so the renderer keeps the user's edit
        // instead of reapplying an older value.
        builder.SetUpdatesAttributeName(attribute);
    }

    /// <summary>
    /// Uses sequence, sequence + 1 and sequence + 2 for the element, its value and its text.
    /// Callers step their numbers by three between calls.
    /// </summary>
    private static void AddOption(RenderTreeBuilder builder, int sequence, object value, string text)
    {
        builder.OpenElement(sequence, "option");
        builder.AddAttribute(sequence + 1, "value", value);
        builder.AddContent(sequence + 2, text);
        builder.CloseElement();
    }

    /// <summary>
    /// Runs whenever parameters are set, including query changes on this same page, so links with a
    /// different ?view= switch panels. Any unknown or missing value falls back to "bank".
    /// </summary>
    protected override void OnParametersSet() => view = RequestedView is "bank" or "blueprints" or "moderation" or "remediation" or "monitoring" or "quality" ? RequestedView! : "bank";

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Data loads only after the first render. The loading notice is already on screen by then,
        // and later renders do not start another load.
        if (!firstRender) return;
        await LoadAsync();
    }

    /// <summary>
    /// Fetches every dataset the panels use. Both the refresh button and RunAsync call it, so a
    /// reload always refreshes all panels together.
    /// </summary>
    private async Task LoadAsync()
    {
        // Calling StateHasChanged here puts the loading notice on screen at once, including when
        // RunAsync reloads after an action.
        loading = true; StateHasChanged();
        try
        {
            // The session must be initialised before IsAuthenticated and HasAccess are read, since
            // both depend on it.
            await ApiClient.InitializeAsync();
            // Without sign-in or access, nothing is fetched and the fields keep their earlier
            // contents. The render branches show a notice instead.
            if (ApiClient.IsAuthenticated && HasAccess)
            {
                var intelligenceTask = ApiClient.GetOnlineAssessmentIntelligenceAsync();
                var analyticsTask = ApiClient.GetOnlineAssessmentAnalyticsAsync();
                var assessmentsTask = ApiClient.GetOnlineAssessmentsAsync();
                var subjectTask = ApiClient.GetSubjectsAsync();
                var gradeTask = ApiClient.GetGradeLevelsAsync();
                var campusTask = ApiClient.GetCampusesAsync();
                var termTask = ApiClient.GetExamTermsAsync();
                // The seven requests start together and are awaited as a group. If any fails, the
                // await throws before the assignments below, so all earlier data stays in place.
                await Task.WhenAll(intelligenceTask, analyticsTask, assessmentsTask, subjectTask, gradeTask, campusTask, termTask);
                // Each .Result is read only after WhenAll has finished, so none of them blocks.
                intelligence = intelligenceTask.Result; analytics = analyticsTask.Result; assessments = [.. assessmentsTask.Result]; subjects = subjectTask.Result; grades = gradeTask.Result; campuses = campusTask.Result; terms = termTask.Result;
            }
        }
        catch (Exception exception)
        {
            // A blank exception message is replaced with a generic sentence, so the banner always
            // has text.
            message = string.IsNullOrWhiteSpace(exception.Message) ? "The operation could not be completed." : exception.Message; messageKind = "error";
        }
        finally { loading = false; StateHasChanged(); }
    }

    /// <summary>
    /// Posts the bank form and, on success, resets it. Through RunAsync the whole page then reloads
    /// and shows the new version in the list.
    /// </summary>
    private async Task SaveBankAsync() => await RunAsync(async () =>
    {
        // The correct flag comes from comparing each position with correctOption. Sort order is
        // position + 1, so four options get sort orders 1 to 4.
        var options = bankOptions.Select((text, index) => new AssessmentBankOptionInput(text, index == correctOption, index + 1)).ToArray();
        // A grade of 0 is sent as null, meaning all grades; bankId decides between a new item and
        // a new version of an existing one.
        var result = await ApiClient.SaveAssessmentBankQuestionAsync(new(bankId, bankSubjectId, bankGradeId == 0 ? null : bankGradeId, bankStem, bankExplanation, bankTopic, bankOutcome, bankDifficulty, bankCognitive, bankMarks, 0, bankSeconds, options));
        // The client returns a pair, and a null first element means failure with the second as the
        // text. Throwing hands that text to RunAsync as the error banner.
        if (result.Item1 is null) throw new InvalidOperationException(result.Item2);
        // Only the question text, marks, seconds and options are cleared. Subject, grade,
        // difficulty and cognitive level stay for the next entry.
        ResetBank();
    }, "Question bank version saved.");

    /// <summary>
    /// Copies a bank question into the editor for a new version. Stored HTML is flattened with
    /// Plain, so the editor holds plain text.
    /// </summary>
    private void VersionBank(AssessmentBankQuestionResponse item)
    {
        bankId = item.BankQuestionId; bankSubjectId = item.SubjectId; bankGradeId = item.GradeLevelId ?? 0; bankStem = Plain(item.StemHtml); bankExplanation = Plain(item.ExplanationHtml ?? ""); bankTopic = item.Topic;
        bankOutcome = item.CurriculumOutcome ?? ""; bankDifficulty = item.Difficulty; bankCognitive = item.CognitiveLevel; bankMarks = item.Marks; bankSeconds = item.TimeLimitSeconds;
        // Options are sorted by SortOrder both times, so the correct index lines up with the text
        // list. If no option is marked correct, FindIndex returns -1 and Math.Max turns it into 0.
        bankOptions = [.. item.Options.OrderBy(x => x.SortOrder).Select(x => Plain(x.ContentHtml))]; correctOption = Math.Max(0, item.Options.OrderBy(x => x.SortOrder).ToList().FindIndex(x => x.IsCorrect));
    }

    /// <summary>
    /// Clearing bankId switches the editor back to adding a new item.
    /// </summary>
    private void ResetBank() { bankId = null; bankStem = bankExplanation = bankTopic = bankOutcome = ""; bankMarks = 1; bankSeconds = 60; bankOptions = ["", "", "", ""]; correctOption = 0; }
    private void AddRule() => rules.Add(new());
    /// <summary>
    /// With a single rule left, the call does nothing, so at least one rule always remains.
    /// </summary>
    private void RemoveRule(RuleDraft rule) { if (rules.Count > 1) rules.Remove(rule); }

    /// <summary>
    /// Turns the draft rules into request rows and posts them with totals computed from the same
    /// rows.
    /// </summary>
    private async Task SaveBlueprintAsync() => await RunAsync(async () =>
    {
        // Blank topic, difficulty or cognitive values become null through Empty, meaning
        // unrestricted. Each row gets sort order position + 1.
        var rows = rules.Select((x, index) => new AssessmentBlueprintRuleInput(Empty(x.Topic), null, Empty(x.Difficulty), Empty(x.Cognitive), x.Count, x.Marks, index + 1)).ToArray();
        // The totals are recomputed from the rows, the same sums the target box shows: 5 × 1 and 3
        // × 2 give 8 questions and 11 marks.
        var result = await ApiClient.SaveAssessmentBlueprintAsync(new(blueprintName, blueprintSubjectId, blueprintGradeId, rows.Sum(x => x.QuestionCount), rows.Sum(x => x.QuestionCount * x.MarksPerQuestion), rows));
        if (result.Item1 is null) throw new InvalidOperationException(result.Item2);
        // Only the name and rules are reset, so the subject and grade stay selected for the next
        // blueprint.
        blueprintName = ""; rules = [new()];
    }, "Blueprint saved with balanced rules.");

    /// <summary>
    /// The default title appends today's day and short month name to the blueprint name.
    /// </summary>
    private void StartGeneration(AssessmentBlueprintResponse item) { selectedBlueprint = item; generationTitle = $"{item.BlueprintName} - {DateTime.Today:dd MMM}"; }

    private async Task GenerateAsync()
    {
        // Guards a click that arrives after the drawer was closed.
        if (selectedBlueprint is null) return;
        await RunAsync(async () =>
        {
            // Sends the selected blueprint with the drawer's term, campus, dates, pass mark,
            // attempts and optional seed, together with a fixed description text.
            var result = await ApiClient.GenerateBlueprintAssessmentAsync(new(selectedBlueprint.BlueprintId, generationTermId, generationCampusId, null, generationTitle, "Generated from an approved assessment blueprint.", generationFrom, generationUntil, generationPass, generationAttempts, [], generationSeed));
            if (result.Item1 is null) throw new InvalidOperationException(result.Item2);
            selectedBlueprint = null;
            // Opens the main assessments page in create mode for the new draft. Because of this,
            // RunAsync is told not to reload here.
            Navigation.NavigateTo($"/online-assessments?action=create&assessmentId={result.Item1.AssessmentId}", false, false);
        }, "Balanced draft generated.", false);
    }

    /// <summary>
    /// Picks the highest revision number among loaded moderation records for the assessment. With
    /// no intelligence data or no match it returns null.
    /// </summary>
    private AssessmentModerationResponse? LatestRevision(long assessmentId) => intelligence?.Moderation.Where(x => x.AssessmentId == assessmentId).OrderByDescending(x => x.RevisionNumber).FirstOrDefault();
    /// <summary>
    /// Submits a draft with a fixed note. The reload afterwards brings back the new pending
    /// revision, which disables its Submit button.
    /// </summary>
    private async Task SubmitModerationAsync(long assessmentId) => await RunAsync(async () =>
    {
        var result = await ApiClient.SubmitAssessmentModerationAsync(assessmentId, new("Ready for independent review."));
        if (result.Item1 is null) throw new InvalidOperationException(result.Item2);
    }, "Assessment submitted for moderation.");
    private Task ApproveAsync(long revisionId) => DecideAsync(revisionId, "Approved");
    private Task RequestChangesAsync(long revisionId) => DecideAsync(revisionId, "ChangesRequested");
    /// <summary>
    /// Both decision buttons go through here. The decision text picks which fixed comment is sent,
    /// and the success banner names the decision.
    /// </summary>
    private async Task DecideAsync(long revisionId, string decision) => await RunAsync(async () =>
    {
        var result = await ApiClient.DecideAssessmentModerationAsync(revisionId, new(decision, decision == "Approved" ? "Content, balance, answers, and timing reviewed." : "Please revise flagged content before resubmission."));
        if (result.Item1 is null) throw new InvalidOperationException(result.Item2);
    }, $"Moderation decision recorded: {decision}.");

    /// <summary>
    /// Asks the server to create remediation for one attempt. After the reload, the plan count on
    /// that attempt row shows what was created.
    /// </summary>
    private async Task RemediateAsync(long attemptId) => await RunAsync(async () =>
    {
        var result = await ApiClient.GenerateAssessmentRemediationAsync(attemptId, new(50, 7));
        if (result.Item1 is null) throw new InvalidOperationException(result.Item2);
    }, "Weak-topic remediation assignments generated.");

    /// <summary>
    /// Defaults the send time to 24 hours before the assessment closes. Without a closing time it
    /// defaults to one hour from now.
    /// </summary>
    private void OpenSchedule(AssessmentCompletionResponse item) { scheduleAssessment = item; scheduleAt = item.AvailableUntil?.AddHours(-24) ?? DateTime.Now.AddHours(1); }
    private async Task ScheduleAsync()
    {
        // Returns early if the drawer was closed before the click arrived.
        if (scheduleAssessment is null) return;
        await RunAsync(async () =>
        {
            var result = await ApiClient.ScheduleAssessmentNotificationAsync(scheduleAssessment.AssessmentId, new(scheduleType, scheduleAt));
            if (result.Item1 is null) throw new InvalidOperationException(result.Item2);
            // Closing the drawer inside the action means it closes only after a successful
            // schedule. On failure it stays open with the error banner.
            scheduleAssessment = null;
        }, "Assessment notification scheduled.");
    }

    /// <summary>
    /// Shared wrapper for all actions: sets busy, runs the request, shows a success or error
    /// banner, and by default reloads everything. Actions report failure by throwing, which lands
    /// in the catch.
    /// </summary>
    private async Task RunAsync(Func<Task> action, string success, bool reload = true)
    {
        // Clearing the message first keeps the banner from showing the previous action's result
        // while this one runs.
        busy = true; message = "";
        try
        {
            await action();
            message = success; messageKind = "success";
            // The reload runs after the success message is set, and LoadAsync leaves it alone
            // unless the load itself fails, which replaces it with an error.
            if (reload) await LoadAsync();
        }
        catch (Exception exception)
        {
            // Like LoadAsync, a blank exception message is replaced with a generic sentence so the
            // banner is never empty.
            message = string.IsNullOrWhiteSpace(exception.Message) ? "The operation could not be completed." : exception.Message; messageKind = "error";
        }
        finally { busy = false; StateHasChanged(); }
    }

    /// <summary>
    /// Replaces each tag with a space, decodes entities, then trims. "&lt;p&gt;2 &amp;lt;
    /// 3&lt;/p&gt;" gives "2 &lt; 3", while adjacent tags can leave doubled inner spaces.
    /// </summary>
    private static string Plain(string html) => WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]+>", " ")).Trim();
    /// <summary>
    /// Clicking the open row collapses it, and clicking another row opens that one instead,
    /// comparing by QuestionId.
    /// </summary>
    private void ToggleQuality(AssessmentQuestionQualityResponse item) => qualityQuestion = qualityQuestion?.QuestionId == item.QuestionId ? null : item;
    /// <summary>
    /// Whitespace-only input maps to null and anything else is trimmed. Null is how blueprint rules
    /// mark a field as unrestricted.
    /// </summary>
    private static string? Empty(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
    /// <summary>
    /// A mutable draft of one blueprint rule for the editor. New rules start at five questions of
    /// one mark each, Medium difficulty and Understand level.
    /// </summary>
    private sealed class RuleDraft { public string Topic { get; set; } = ""; public string Difficulty { get; set; } = "Medium"; public string Cognitive { get; set; } = "Understand"; public int Count { get; set; } = 5; public decimal Marks { get; set; } = 1; }

    /// <summary>
    /// Emitted at the end of each render. The status, message and panel class names used above
    /// depend on the selectors defined here.
    /// </summary>
    private const string Styles = "<style>\n.oai-page{max-width:1320px;margin:auto}.oai-head{display:flex;justify-content:space-between;align-items:end;gap:1rem}.oai-head>div>span,.oai-editor header span,.oai-list header span,.oai-panel header span,.oai-drawer header span,.oai-monitor header span{color:#1e5eff;font-size:.7rem;font-weight:800;text-transform:uppercase}.oai-head h1{margin:.2rem 0}.oai-head p{margin:0;color:#475569}.oai-head button,.primary,.oai-list article>button,.workflow-row button,.oai-monitor footer button{border:0;background:#1e5eff;color:#fff;padding:.65rem .85rem;font-weight:700}.oai-head button{display:flex;gap:.4rem}.oai-views{display:grid;grid-template-columns:repeat(6,1fr);border:1px solid #dbe4f5;background:#fff;margin-bottom:1rem}.oai-views button{display:grid;grid-template-columns:auto 1fr auto;align-items:center;gap:.45rem;border:0;border-right:1px solid #dbe4f5;background:#fff;color:#475569;padding:.75rem;font-weight:700;text-align:left}.oai-views button.active{background:#e8f0ff;color:#1e5eff;box-shadow:inset 0 -3px #1e5eff}.oai-views strong{background:#edf1f2;border-radius:1rem;padding:.1rem .4rem;font-size:.68rem}.oai-message{padding:.75rem 1rem;margin-bottom:1rem;border-left:4px solid}.oai-message.success{background:#eaf7f0;border-color:#16845e;color:#176447}.oai-message.error{background:#fff0ed;border-color:#c24130;color:#8b2e23}.oai-layout,.oai-columns{display:grid;grid-template-columns:minmax(320px,.85fr) minmax(0,1.4fr);gap:1rem;align-items:start}.oai-editor,.oai-list,.oai-panel,.oai-drawer,.oai-monitor article{background:#fff;border:1px solid #dbe4f5;padding:1rem}.oai-editor>header,.oai-list>header,.oai-panel>header,.oai-drawer>header,.rules>header,.oai-monitor article>header{display:flex;justify-content:space-between;align-items:center;gap:1rem;margin-bottom:.8rem}.oai-editor h2,.oai-list h2,.oai-panel h2,.oai-drawer h2,.oai-monitor h2{margin:.15rem 0;font-size:1.05rem}.oai-form{display:grid;gap:.7rem}.oai-form.two{grid-template-columns:repeat(2,minmax(0,1fr))}.oai-form.four{grid-template-columns:repeat(4,minmax(0,1fr))}.oai-form label{display:grid;gap:.3rem;font-size:.72rem;font-weight:700}.oai-form input,.oai-form select,.oai-form textarea,.oai-list>header input,.rule input,.rule select{min-width:0;border:1px solid #bdcbd0;background:#fff;padding:.58rem;font:inherit}.oai-form .wide{grid-column:1/-1}.oai-editor fieldset{border:1px solid #d7e1e3;margin:.8rem 0;padding:.7rem}.oai-editor legend{font-size:.75rem;font-weight:800}.oai-option{display:grid;grid-template-columns:auto 1fr;gap:.55rem;align-items:center;margin:.45rem 0}.oai-option input[type=text],.oai-option input:not([type]){border:1px solid #c8d4d8;padding:.52rem}.icon{border:0!important;background:transparent!important;color:#52656c!important;padding:.4rem!important}.oai-list{display:grid;gap:.7rem}.oai-list>header{position:sticky;top:0;background:#fff;z-index:1}.bank-item,.blueprint{border:1px solid #dce4e6;padding:.85rem}.tags{display:flex;flex-wrap:wrap;gap:.3rem}.tags span{background:#edf5f3;color:#27655c;padding:.2rem .4rem;font-size:.68rem}.bank-item h3,.blueprint h3,.remediation h3{font-size:.92rem;margin:.6rem 0 .25rem}.bank-item p,.blueprint p,.remediation p{color:#475569;margin:.25rem 0}.bank-item footer,.blueprint-stats,.oai-monitor footer{display:flex;align-items:center;gap:.8rem;margin-top:.7rem}.bank-item footer button{margin-left:auto;border:0;background:transparent;color:#1e5eff;font-weight:700}.blueprint-stats{background:#f3f7f7;padding:.55rem}.blueprint-stats span{display:grid;font-size:.7rem}.rule-summary{display:flex;flex-wrap:wrap;gap:.35rem;margin:.6rem 0}.rule-summary span{font-size:.7rem;border-left:3px solid #87aaa3;padding:.2rem .4rem;background:#f5f8f7}.rules{margin:.8rem 0}.rule{display:grid;grid-template-columns:1.4fr 1fr 1fr .45fr .55fr auto;gap:.35rem;margin:.4rem 0}.target{display:grid;align-content:end;background:#edf5f3;padding:.5rem}.target span{font-size:.68rem;color:#5f716f}.oai-drawer{margin-top:1rem;border-left:4px solid #1e5eff}.workflow-row{display:grid;grid-template-columns:minmax(0,1fr) auto auto;align-items:center;gap:.7rem;border-top:1px solid #e1e8ea;padding:.75rem 0}.workflow-row>div{display:grid}.workflow-row small,.decision small,.remediation small{color:#718087}.status{display:inline-block;padding:.2rem .45rem;background:#edf1f2;color:#5d6a70;font-size:.68rem;font-weight:800}.status.approved,.status.processed{background:#e5f6ed;color:#176447}.status.pending,.status.scheduled{background:#fff5d7;color:#8a5b05}.status.changesrequested{background:#ffebe7;color:#9b392d}.decision{border:1px solid #dce4e6;padding:.75rem;margin:.55rem 0}.decision>div:first-child{display:grid}.decision>div:last-child{display:flex;gap:.4rem;margin-top:.6rem}.decision button{border:0;padding:.5rem .7rem;font-weight:700}.decision .approve{background:#176f54;color:#fff}.decision .changes{background:#fff0ed;color:#9b392d}.remediation{border-left:3px solid #1e5eff;padding:.7rem;margin:.55rem 0;background:#f4f7ff}.remediation>span{float:right;font-size:.7rem}.remediation footer{font-size:.7rem;font-weight:700;margin-top:.5rem}.oai-monitor{display:grid;grid-template-columns:repeat(2,minmax(0,1fr));gap:1rem}.oai-monitor header>strong{font-size:1.5rem;color:#1e5eff}.progress{height:.45rem;background:#e3ebea}.progress i{display:block;height:100%;background:#168474}.monitor-stats{display:grid;grid-template-columns:repeat(5,1fr);gap:.4rem;margin:.7rem 0}.monitor-stats span{display:grid;background:#f3f6f6;padding:.45rem;font-size:.68rem}.monitor-stats .overdue{color:#a33b2d}.oai-monitor footer{justify-content:space-between}.toggle{display:flex;gap:.4rem;font-size:.75rem}.quality-table{overflow:auto}.quality-table table{width:100%;border-collapse:collapse;font-size:.75rem}.quality-table th,.quality-table td{text-align:left;border-bottom:1px solid #e1e8ea;padding:.65rem}.quality-table td:first-child{display:grid}.quality-table tr:not(.distractor-row){cursor:pointer}.quality-table tr.flagged{background:#fffaf2}.distractor-row>td{background:#f6f9f8}.distractor-row td>div{display:grid;gap:.35rem}.distractor-row span{display:grid;grid-template-columns:auto 1fr auto;gap:.5rem;padding:.4rem;background:#fff}.distractor-row span.weak{border-left:3px solid #c24130}.empty,.oai-state{padding:1.5rem;text-align:center;color:#475569;background:#fff;border:1px solid #dbe4f5}\n@media(max-width:1000px){.oai-views{grid-template-columns:repeat(3,1fr)}.oai-layout,.oai-columns{grid-template-columns:1fr}.oai-form.four{grid-template-columns:repeat(2,1fr)}}\n@media(max-width:620px){.oai-head{align-items:start;flex-direction:column}.oai-views{display:flex;overflow:auto}.oai-views button{min-width:max-content}.oai-form.two,.oai-form.four,.oai-monitor{grid-template-columns:1fr}.rule{grid-template-columns:1fr 1fr}.workflow-row{grid-template-columns:1fr auto}.workflow-row button{grid-column:1/-1}.monitor-stats{grid-template-columns:repeat(2,1fr)}.oai-editor,.oai-list,.oai-panel,.oai-drawer{min-width:0}}\n</style>";
}
