/*
 * Renders the teacher dashboard for online assessments as a Blazor component that builds its
 * markup by hand. The first render shows a loading message. OnAfterRenderAsync then initializes
 * the API client, loads analytics only for an authenticated user with access, clears the loading
 * flag and asks for a second render. BuildRenderTree picks one of four states: loading, signed
 * out, no access, or data. In the data state, every figure comes from computed properties over the
 * single analytics field, and these properties recompute on each access. Each render helper uses
 * its own fixed range of sequence numbers, which the renderer relies on to diff the tree between
 * renders.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/online-assessments/dashboard")]
public class OnlineAssessmentDashboard : ComponentBase
{
    /// <summary>
    /// Written as raw markup after the main element on every render. The media queries change the
    /// grid at 900px (two metric columns, one main column) and at 600px (single column, header
    /// stacked).
    /// </summary>
    private const string PageStyles = "<style>\n.oad-page{max-width:1280px;margin:auto}.oad-head{display:flex;justify-content:space-between;align-items:end;gap:1rem}.oad-head>div>span,.oad-panel header span,.insight>span{color:#1e5eff;font-size:.72rem;font-weight:800;text-transform:uppercase}.oad-head h1{margin:.2rem 0}.oad-head p{margin:0;color:#475569}.oad-create{display:flex;align-items:center;gap:.45rem;background:#1e5eff;color:#fff!important;text-decoration:none;padding:.7rem 1rem;font-weight:700}.oad-metrics{display:grid;grid-template-columns:repeat(4,1fr);gap:.8rem;margin:1rem 0}.oad-metrics article{display:flex;gap:.8rem;align-items:center;background:#fff;border:1px solid #dbe4f5;padding:1rem}.oad-metrics i{display:grid;place-items:center;width:2.5rem;height:2.5rem;background:#e8f0ff;color:#1e5eff;font-size:1.2rem}.oad-metrics span{display:grid}.oad-metrics strong{font-size:1.35rem}.oad-metrics small{color:#475569}.oad-grid{display:grid;grid-template-columns:minmax(0,2fr) minmax(280px,1fr);gap:1rem}.oad-main{display:grid;gap:1rem}.oad-panel{background:#fff;border:1px solid #dbe4f5;padding:1rem}.oad-panel>header{display:flex;justify-content:space-between;align-items:center;gap:1rem;margin-bottom:.8rem}.oad-panel h2{font-size:1.05rem;margin:.15rem 0}.oad-panel header a{font-size:.8rem}.oad-subjects{display:grid;grid-template-columns:repeat(2,minmax(0,1fr));gap:.7rem}.oad-subjects article{border:1px solid #dce5e7;padding:.8rem;display:grid;grid-template-columns:1fr auto;gap:.45rem}.oad-subjects article>div{display:grid}.oad-subjects small,.oad-subjects footer,.oad-table small{color:#718087;font-size:.72rem}.oad-subjects article>span{font-weight:800;color:#1e5eff}.oad-progress{grid-column:1/-1;height:.35rem;background:#e6eeed}.oad-progress i{display:block;height:100%;background:#168474}.oad-subjects footer{grid-column:1/-1;display:flex;justify-content:space-between}.oad-table{overflow:auto}.oad-table table{width:100%;border-collapse:collapse;font-size:.78rem}.oad-table th,.oad-table td{text-align:left;border-bottom:1px solid #e3eaec;padding:.65rem}.oad-table td:first-child{display:grid}.oad-table .pass,.oad-table .needs-work{font-weight:800}.oad-table .pass{color:#167052}.oad-table .needs-work{color:#b45309}.oad-side{display:grid;align-content:start;gap:1rem}.attention>a{display:grid;grid-template-columns:2rem 1fr auto;align-items:center;gap:.5rem;color:#263b42;text-decoration:none;border-top:1px solid #e1e8ea;padding:.75rem 0}.attention>a>i:first-child{color:#b45309}.attention a span{display:grid}.attention a small{color:#718087}.insight{border-left:4px solid #1e5eff;background:#f3faf8}.insight p,.oad-empty{color:#475569;margin:.35rem 0}.oad-state{padding:2rem;text-align:center;background:#fff;border:1px solid #dbe4f5}@media(max-width:900px){.oad-metrics{grid-template-columns:repeat(2,1fr)}.oad-grid{grid-template-columns:1fr}}@media(max-width:600px){.oad-head{align-items:start;flex-direction:column}.oad-subjects,.oad-metrics{grid-template-columns:1fr}.oad-create{width:100%;justify-content:center}}\n</style>\n\n";

    /// <summary>
    /// With min-width:0, the grid and panel children can shrink below their content width, so the
    /// wide results table scrolls inside its overflow:auto wrapper instead of stretching the whole
    /// grid.
    /// </summary>
    private const string LayoutStyles = "<style>\n.oad-main,.oad-side,.oad-panel{min-width:0}\n</style>";

    /// <summary>
    /// Stays null until the load finishes, and stays null when the user is signed out or lacks
    /// access. All derived collections below fall back to empty in that case.
    /// </summary>
    private OnlineAssessmentAnalyticsResponse? analytics;
    /// <summary>
    /// Starts true so the first render shows only the loading message. Only OnAfterRenderAsync sets
    /// it to false.
    /// </summary>
    private bool loading = true;

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Checks the base "/online-assessments" route rather than the dashboard path. It passes the
    /// session's roles and permissions, or null for both when there is no session.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/online-assessments", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    private IReadOnlyCollection<OnlineAssessmentAnalyticsPaperResponse> Papers => analytics?.Papers ?? [];
    private IReadOnlyCollection<OnlineAssessmentAnalyticsAttemptResponse> Attempts => analytics?.Attempts ?? [];
    /// <summary>
    /// The status match is an exact, case-sensitive string comparison. The result is rebuilt on
    /// every access because this is a computed property, so the metrics, averages and subject
    /// summaries each filter the attempts again.
    /// </summary>
    private IReadOnlyCollection<OnlineAssessmentAnalyticsAttemptResponse> SubmittedAttempts => Attempts.Where(x => x.Status == "Submitted").ToArray();
    /// <summary>
    /// Takes at most eight attempts, newest first. For a nullable SubmittedAt, the default ordering
    /// puts nulls last when descending, so undated attempts appear only if fewer than eight have
    /// dates.
    /// </summary>
    private IReadOnlyList<OnlineAssessmentAnalyticsAttemptResponse> RecentResults => SubmittedAttempts.OrderByDescending(x => x.SubmittedAt).Take(8).ToArray();
    /// <summary>
    /// A missing Percentage counts as 0. For example, 80, null and 70 average to 50. With no
    /// submitted attempts the result is 0 rather than an exception from Average on an empty
    /// sequence.
    /// </summary>
    private decimal OverallAverage => SubmittedAttempts.Count == 0 ? 0 : SubmittedAttempts.Average(x => x.Percentage ?? 0);

    /// <summary>
    /// Groups papers by both id and name, so papers that share a SubjectId but differ in
    /// SubjectName form separate rows. Rows are sorted by name.
    /// </summary>
    private IReadOnlyList<SubjectSummary> SubjectSummaries => Papers.GroupBy(x => new { x.SubjectId, x.SubjectName })
        .Select(group =>
        {
            // Attempts carry no link to a subject here, so they are matched to the group through
            // the assessment ids of the group's papers.
            var ids = group.Select(x => x.AssessmentId).ToHashSet();
            var groupAttempts = SubmittedAttempts.Where(x => ids.Contains(x.AssessmentId)).ToArray();
            // Paper counts come from the group, while attempt figures come only from submitted
            // attempts. PassRate counts only Passed == true, so null counts as not passed. For
            // example, 3 attempts with 2 passed give 2 * 100 / 3 = 66.66…, which is shown as 66.7.
            return new SubjectSummary(group.Key.SubjectName, group.Count(), group.Count(x => x.Status == "Published"), groupAttempts.Length,
                groupAttempts.Length == 0 ? 0 : groupAttempts.Average(x => x.Percentage ?? 0),
                groupAttempts.Length == 0 ? 0 : groupAttempts.Count(x => x.Passed == true) * 100m / groupAttempts.Length);
        }).OrderBy(x => x.SubjectName).ToArray();

    private IReadOnlyList<ActionItem> AttentionItems
    {
        get
        {
            // Items are added in a fixed order (drafts, incomplete attempts, difficult questions),
            // and only those with a non-zero count appear.
            var items = new List<ActionItem>();
            var draftCount = Papers.Count(x => x.Status == "Draft");
            var inProgress = Attempts.Count(x => x.Status == "InProgress");
            // A question counts as weak when it has at least 3 attempts and a success rate under
            // 50%. For example, 5 attempts with 2 correct gives 40%, which counts. Two attempts
            // with 0 correct is skipped for having too few attempts. Math.Max only guards the
            // division. The result is 0 when analytics is null.
            var weakQuestions = analytics?.Questions.Count(x => x.AttemptCount >= 3 && x.CorrectCount * 100m / Math.Max(1, x.AttemptCount) < 50) ?? 0;
            if (draftCount > 0) items.Add(new ActionItem("Finish draft papers", $"{draftCount} draft(s) are not available to students.", "bi-pencil-square", "/online-assessments"));
            if (inProgress > 0) items.Add(new ActionItem("Review incomplete attempts", $"{inProgress} attempt(s) remain in progress.", "bi-hourglass-split", "/online-assessments/reports"));
            if (weakQuestions > 0) items.Add(new ActionItem("Review difficult questions", $"{weakQuestions} question(s) have below 50% success.", "bi-exclamation-triangle", "/online-assessments/reports"));
            return items;
        }
    }

    /// <summary>
    /// The lowest average wins. Subjects with no submissions average 0, so they come first. Because
    /// OrderBy is stable and the summaries are already sorted by name, ties resolve alphabetically.
    /// With no subjects, the title falls back to the getting-started text.
    /// </summary>
    private string InsightTitle => SubjectSummaries.OrderBy(x => x.Average).FirstOrDefault()?.SubjectName is { } subject ? $"Focus on {subject}" : "Build your first evidence set";
    /// <summary>
    /// Uses the same ordering as InsightTitle, so both describe the same subject. The average is
    /// formatted with "0.#", so 72.46 shows as 72.5 and 80 as 80.
    /// </summary>
    private string InsightText => SubjectSummaries.OrderBy(x => x.Average).FirstOrDefault() is { } weakest
        ? $"This subject currently averages {weakest.Average:0.#}% across {weakest.Submissions} submitted attempt(s). Use question performance to identify reteaching topics."
        : "Publish a short diagnostic assessment, then use the report catalog to identify subject and question-level gaps.";

    /// <summary>
    /// Holds one subject row. Average and PassRate are percentages on a 0–100 scale, and both are 0
    /// when Submissions is 0.
    /// </summary>
    private sealed record SubjectSummary(string SubjectName, int Papers, int Published, int Submissions, decimal Average, decimal PassRate);
    private sealed record ActionItem(string Title, string Detail, string Icon, string Route);

    /// <summary>
    /// The page title and header are written in every state. The status checks run in order, so
    /// while loading is true neither sign-in nor access is evaluated. The sequence numbers are
    /// literals tied to each call site. The helpers take separate ranges (6–13, 17–47, 52–88,
    /// 90–120, 122–146), so renumbering one helper must not collide with another.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The PageTitle component sets the browser document title from its child content.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Online Assessment Dashboard")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "oad-page");
        RenderPageHeader(builder);
        if (loading)
        {
            builder.AddMarkupContent(14, "<section class=\"oad-state\">Loading your assessment position...</section>");
        }
        else if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(15, "<section class=\"oad-state\">Sign in to use the teacher assessment dashboard.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(16, "<section class=\"oad-state\">You do not have access to Online Assessment.</section>");
        }
        else
        {
            // Metrics and panels render only in this branch, after the load has finished for a
            // permitted user.
            RenderMetrics(builder);

            // The grid holds two columns: a main column with the subject and results panels, and a
            // sidebar. The first CloseElement below ends the main div, and the second ends this
            // section.
            builder.OpenElement(48, "section");
            builder.AddAttribute(49, "class", "oad-grid");
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "oad-main");
            RenderSubjectPanel(builder);
            builder.AddMarkupContent(89, "\n\n                ");
            RenderResultsPanel(builder);
            builder.CloseElement();
            builder.AddMarkupContent(121, "\n\n            ");
            RenderSidebar(builder);
            builder.CloseElement();
        }
        // Closes the main element that was opened before the state checks, so every branch shares
        // one wrapper.
        builder.CloseElement();

        builder.AddMarkupContent(147, "\n\n");
        builder.AddMarkupContent(148, PageStyles);
        builder.AddMarkupContent(149, LayoutStyles);
    }

    /// <summary>
    /// Static because it reads no component state. It is the same in every state, including
    /// loading.
    /// </summary>
    private static void RenderPageHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(6, "header");
        builder.AddAttribute(7, "class", "oad-head");
        builder.AddMarkupContent(8, "<div><span>Online Assessment</span><h1>Teacher Assessment Dashboard</h1></div>\n        ");
        builder.OpenComponent<NavLink>(9);
        builder.AddComponentParameter(10, "class", "oad-create");
        // The create link carries action=create as a query string on the papers route.
        builder.AddComponentParameter(11, "href", "/online-assessments?action=create");
        builder.AddAttribute(12, "ChildContent", (RenderFragment)(link => link.AddMarkupContent(13, "<i class=\"bi bi-plus-lg\"></i> Create assessment")));
        builder.CloseComponent();
        builder.CloseElement();
    }

    /// <summary>
    /// Writes four summary cards. Each card is an icon, a bold figure and a caption, and every
    /// figure is derived from the analytics data.
    /// </summary>
    private void RenderMetrics(RenderTreeBuilder builder)
    {
        builder.OpenElement(17, "section");
        builder.AddAttribute(18, "class", "oad-metrics");
        builder.AddAttribute(19, "aria-label", "Assessment summary");

        builder.OpenElement(20, "article");
        builder.AddMarkupContent(21, "<i class=\"bi bi-files\"></i>");
        builder.OpenElement(22, "span");
        builder.OpenElement(23, "strong");
        builder.AddContent(24, Papers.Count);
        builder.CloseElement();
        builder.AddMarkupContent(25, "<small>My papers</small>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(26, "\n            ");

        builder.OpenElement(27, "article");
        builder.AddMarkupContent(28, "<i class=\"bi bi-pencil-square\"></i>");
        builder.OpenElement(29, "span");
        builder.OpenElement(30, "strong");
        // This repeats the draft count that AttentionItems uses, so the card and the action-queue
        // message agree.
        builder.AddContent(31, Papers.Count(x => x.Status == "Draft"));
        builder.CloseElement();
        builder.AddMarkupContent(32, "<small>Drafts to finish</small>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(33, "\n            ");

        builder.OpenElement(34, "article");
        builder.AddMarkupContent(35, "<i class=\"bi bi-send-check\"></i>");
        builder.OpenElement(36, "span");
        builder.OpenElement(37, "strong");
        builder.AddContent(38, SubmittedAttempts.Count);
        builder.CloseElement();
        builder.AddMarkupContent(39, "<small>Submitted attempts</small>");
        builder.CloseElement();
        builder.CloseElement();
        builder.AddMarkupContent(40, "\n            ");

        builder.OpenElement(41, "article");
        builder.AddMarkupContent(42, "<i class=\"bi bi-graph-up-arrow\"></i>");
        builder.OpenElement(43, "span");
        builder.OpenElement(44, "strong");
        // Formatted with "0.#", so at most one decimal place is shown and whole numbers show none.
        builder.AddContent(45, OverallAverage.ToString("0.#"));
        builder.AddContent(46, "%");
        builder.CloseElement();
        builder.AddMarkupContent(47, "<small>Average result</small>");
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderSubjectPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(52, "section");
        builder.AddAttribute(53, "class", "oad-panel");
        builder.OpenElement(54, "header");
        builder.AddMarkupContent(55, "<div><span>My teaching scope</span><h2>Subjects and assessment coverage</h2></div>");
        builder.OpenComponent<NavLink>(56);
        builder.AddComponentParameter(57, "href", "/online-assessments");
        builder.AddAttribute(58, "ChildContent", (RenderFragment)(link => link.AddContent(59, "Open papers")));
        builder.CloseComponent();
        builder.CloseElement();

        // Read once into a local, because each access to SubjectSummaries regroups the papers and
        // refilters the attempts.
        var summaries = SubjectSummaries;
        if (summaries.Count == 0)
        {
            builder.AddMarkupContent(60, "<p class=\"oad-empty\">Create an assessment to establish subject coverage.</p>");
        }
        else
        {
            builder.OpenElement(61, "div");
            builder.AddAttribute(62, "class", "oad-subjects");
            foreach (var subject in summaries)
            {
                builder.OpenElement(63, "article");
                builder.OpenElement(64, "div");
                builder.OpenElement(65, "strong");
                builder.AddContent(66, subject.SubjectName);
                builder.CloseElement();
                builder.OpenElement(67, "small");
                builder.AddContent(68, subject.Papers);
                builder.AddMarkupContent(69, " paper(s) · ");
                builder.AddContent(70, subject.Published);
                builder.AddContent(71, " published");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(72, "\n                                    ");

                builder.OpenElement(73, "span");
                builder.AddContent(74, subject.Average.ToString("0.#"));
                builder.AddContent(75, "%");
                builder.CloseElement();
                builder.AddMarkupContent(76, "\n                                    ");

                builder.OpenElement(77, "div");
                builder.AddAttribute(78, "class", "oad-progress");
                builder.OpenElement(79, "i");
                // The clamp keeps the bar width between 0% and 100% even if an average falls
                // outside that range.
                builder.AddAttribute(80, "style", $"width:{Math.Clamp(subject.Average, 0m, 100m):0.#}%");
                builder.CloseElement();
                builder.CloseElement();
                builder.AddMarkupContent(81, "\n                                    ");

                builder.OpenElement(82, "footer");
                builder.OpenElement(83, "span");
                builder.AddContent(84, subject.Submissions);
                builder.AddContent(85, " submissions");
                builder.CloseElement();
                builder.OpenElement(86, "span");
                builder.AddContent(87, subject.PassRate.ToString("0.#"));
                builder.AddContent(88, "% pass rate");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Shows up to eight recent submissions in a table, or a placeholder when there are none.
    /// </summary>
    private void RenderResultsPanel(RenderTreeBuilder builder)
    {
        builder.OpenElement(90, "section");
        builder.AddAttribute(91, "class", "oad-panel");
        builder.OpenElement(92, "header");
        builder.AddMarkupContent(93, "<div><span>Learner evidence</span><h2>Recent submitted results</h2></div>");
        builder.OpenComponent<NavLink>(94);
        builder.AddComponentParameter(95, "href", "/online-assessments/reports");
        builder.AddAttribute(96, "ChildContent", (RenderFragment)(link => link.AddContent(97, "Run reports")));
        builder.CloseComponent();
        builder.CloseElement();

        // Read once into a local, because RecentResults re-sorts on every access.
        var results = RecentResults;
        if (results.Count == 0)
        {
            builder.AddMarkupContent(98, "<p class=\"oad-empty\">Submitted student attempts will appear here.</p>");
        }
        else
        {
            builder.OpenElement(99, "div");
            builder.AddAttribute(100, "class", "oad-table");
            builder.OpenElement(101, "table");
            builder.AddMarkupContent(102, "<thead><tr><th>Student</th><th>Assessment</th><th>Subject</th><th>Submitted</th><th>Result</th></tr></thead>");
            builder.OpenElement(103, "tbody");
            foreach (var attempt in results)
            {
                builder.OpenElement(104, "tr");
                builder.OpenElement(105, "td");
                builder.OpenElement(106, "strong");
                builder.AddContent(107, attempt.StudentName);
                builder.CloseElement();
                builder.OpenElement(108, "small");
                builder.AddContent(109, attempt.StudentCode);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(110, "td");
                builder.AddContent(111, attempt.AssessmentTitle);
                builder.CloseElement();
                builder.OpenElement(112, "td");
                builder.AddContent(113, attempt.SubjectName);
                builder.CloseElement();
                builder.OpenElement(114, "td");
                // Uses day, abbreviated month and 24-hour time. A null SubmittedAt leaves the cell
                // empty.
                builder.AddContent(115, attempt.SubmittedAt?.ToString("dd MMM, HH:mm"));
                builder.CloseElement();
                builder.OpenElement(116, "td");
                builder.OpenElement(117, "span");
                // Only an explicit true gets the "pass" style. Both false and null get
                // "needs-work".
                builder.AddAttribute(118, "class", attempt.Passed == true ? "pass" : "needs-work");
                // A null Percentage writes no number, so the cell shows only "%".
                builder.AddContent(119, attempt.Percentage?.ToString("0.#"));
                builder.AddContent(120, "%");
                builder.CloseElement();
                builder.CloseElement();
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
    }

    /// <summary>
    /// Builds the sidebar: an action queue of links built from AttentionItems, followed by the
    /// insight panel about the weakest subject.
    /// </summary>
    private void RenderSidebar(RenderTreeBuilder builder)
    {
        builder.OpenElement(122, "aside");
        builder.AddAttribute(123, "class", "oad-side");

        builder.OpenElement(124, "section");
        builder.AddAttribute(125, "class", "oad-panel attention");
        builder.AddMarkupContent(126, "<header><div><span>Action queue</span><h2>Needs attention</h2></div></header>");
        var items = AttentionItems;
        // The empty message is added alongside the loop, and the loop simply writes nothing when
        // the list is empty.
        if (items.Count == 0)
        {
            builder.AddMarkupContent(127, "<p class=\"oad-empty\">No immediate assessment actions.</p>");
        }
        foreach (var item in items)
        {
            builder.OpenComponent<NavLink>(128);
            builder.AddComponentParameter(129, "href", item.Route);
            // The fragment captures this iteration's item. A foreach variable is fresh on each
            // pass, so each link renders its own title, detail and icon.
            builder.AddAttribute(130, "ChildContent", (RenderFragment)(link =>
            {
                link.OpenElement(131, "i");
                // Icon holds only the specific class, so the base "bi" class is prefixed here.
                link.AddAttribute(132, "class", "bi " + item.Icon);
                link.CloseElement();
                link.OpenElement(133, "span");
                link.OpenElement(134, "strong");
                link.AddContent(135, item.Title);
                link.CloseElement();
                link.OpenElement(136, "small");
                link.AddContent(137, item.Detail);
                link.CloseElement();
                link.CloseElement();
                link.AddMarkupContent(138, "<i class=\"bi bi-chevron-right\"></i>");
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
        builder.AddMarkupContent(139, "\n                ");

        // The insight panel always renders, falling back to the getting-started title and text
        // when no subject summaries exist.
        builder.OpenElement(140, "section");
        builder.AddAttribute(141, "class", "oad-panel insight");
        builder.AddMarkupContent(142, "<span>Teaching insight</span>");
        builder.OpenElement(143, "h2");
        builder.AddContent(144, InsightTitle);
        builder.CloseElement();
        builder.OpenElement(145, "p");
        builder.AddContent(146, InsightText);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Loading happens after the first render, so the page can show its loading message first.
    /// Later renders return immediately, so the data is fetched only once for each component
    /// instance.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender) return;
        // The client must be initialized before IsAuthenticated and the session-based access check
        // are read.
        await ApiClient.InitializeAsync();
        // Signed-out or unauthorized users never trigger the analytics request, and analytics
        // stays null for them.
        if (ApiClient.IsAuthenticated && HasAccess) analytics = await ApiClient.GetOnlineAssessmentAnalyticsAsync();
        loading = false;
        // Blazor does not re-render after OnAfterRenderAsync on its own. Without this call the
        // page would keep showing the loading message.
        StateHasChanged();
    }
}
