/*
 * Renders the exam records page and loads its data once, after the first render.
 * OnAfterRenderAsync initializes the API client, then fills four prerequisite counts, then the
 * term list and overview metrics, and finally calls StateHasChanged so BuildRenderTree draws again
 * with that state. BuildRenderTree only reads these fields. It picks one of three views: a sign-in
 * notice, an access notice, or the metrics, prerequisite links and terms panels. The first render
 * happens before any data arrives, so it shows zero counts and an empty term list until the loaded
 * state is drawn.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// This path is also passed as a literal to RoleAccessMatrix.CanAccessRoute in HasAccess, so
/// changing the route means changing both strings.
/// </summary>
[Route("/exams/records")]
public class Exams : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute to every element the builder opens. The same token is written
    /// by hand inside every raw markup string, so renaming it means editing all those literals as
    /// well.
    /// </summary>
    private const string ScopeAttribute = "b-5dsxenok4m";

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Stays null until the overview call succeeds. The render falls back to 0 for each metric
    /// while it is null.
    /// </summary>
    private ExamOverviewResponse? overview;
    /// <summary>
    /// Filled by a single AddRange in OnAfterRenderAsync. The initialized guard keeps it from being
    /// appended to twice.
    /// </summary>
    private readonly List<ExamTermResponse> terms = [];
    /// <summary>
    /// Set before the first await in OnAfterRenderAsync, so loading starts at most once for each
    /// component instance.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// These four counts come from LoadPrerequisitesAsync and stay 0 when it fails. They drive the
    /// Ready/Missing captions and the ok/missing link classes.
    /// </summary>
    private int academicYearCount;
    private int gradeCount;
    private int sectionCount;
    private int subjectCount;

    /// <summary>
    /// Read on every render, so the view can change once ApiClient.InitializeAsync has run and
    /// StateHasChanged is called.
    /// </summary>
    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// Roles is null when there is no session, and that null is passed straight to the access
    /// check.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/exams/records", ApiClient.Session?.Roles, null);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // Each builder call uses a fixed literal sequence number tied to its place in the code.
        // The numbers must stay the same from one render to the next so the diff can match frames,
        // and new calls need numbers that don't clash with existing ones.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Exams View/Filter")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "module-shell");
        builder.AddAttribute(6, ScopeAttribute);

        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "module-head");
        builder.AddAttribute(9, ScopeAttribute);
        builder.AddMarkupContent(10, "<div b-5dsxenok4m><div class=\"eyebrow\" b-5dsxenok4m>Hybrid</div>\n            <h1 b-5dsxenok4m>Exams View/Filter</h1>\n            <p b-5dsxenok4m>Review exam terms, overview metrics, and published status using filter-ready views.</p></div>\n        ");
        builder.OpenElement(11, "div");
        builder.AddAttribute(12, "style", "display:flex; gap:0.45rem; flex-wrap:wrap;");
        builder.AddAttribute(13, ScopeAttribute);
        builder.OpenComponent<NavLink>(14);
        builder.AddComponentParameter(15, "class", "back-link");
        builder.AddComponentParameter(16, "href", "/exams/entry");
        builder.AddAttribute(17, "ChildContent", (RenderFragment)(link => link.AddContent(18, "Open Entry/Edit")));
        builder.CloseComponent();
        builder.AddMarkupContent(19, "\n            ");
        builder.OpenComponent<NavLink>(20);
        builder.AddComponentParameter(21, "class", "back-link");
        builder.AddComponentParameter(22, "href", "/app");
        builder.AddAttribute(23, "ChildContent", (RenderFragment)(link => link.AddContent(24, "Back to hub")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseElement();

        // The sign-in check comes first, so an unauthenticated user sees the sign-in notice and
        // never the access notice.
        if (!IsReady)
        {
            builder.AddMarkupContent(25, "<section class=\"panel\" b-5dsxenok4m><p b-5dsxenok4m>Sign in from Home to use this module.</p></section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(26, "<section class=\"panel\" b-5dsxenok4m><p b-5dsxenok4m>You do not have access to Exams.</p></section>");
        }
        else
        {
            builder.OpenElement(27, "section");
            builder.AddAttribute(28, "class", "panel metrics");
            builder.AddAttribute(29, ScopeAttribute);

            builder.OpenElement(30, "article");
            builder.AddAttribute(31, ScopeAttribute);
            builder.AddMarkupContent(32, "<span b-5dsxenok4m>Total exams</span>");
            builder.OpenElement(33, "strong");
            builder.AddAttribute(34, ScopeAttribute);
            // This shows 0 both before loading and when the overview call failed, so a real zero
            // can't be told apart from missing data.
            builder.AddContent(35, overview?.TotalExams ?? 0);
            builder.CloseElement();
            builder.AddMarkupContent(36, "<small b-5dsxenok4m>Scheduled items</small>");
            builder.CloseElement();
            builder.AddMarkupContent(37, "\n            ");

            builder.OpenElement(38, "article");
            builder.AddAttribute(39, ScopeAttribute);
            builder.AddMarkupContent(40, "<span b-5dsxenok4m>Published</span>");
            builder.OpenElement(41, "strong");
            builder.AddAttribute(42, ScopeAttribute);
            builder.AddContent(43, overview?.PublishedExams ?? 0);
            builder.CloseElement();
            builder.AddMarkupContent(44, "<small b-5dsxenok4m>Visible to students</small>");
            builder.CloseElement();
            builder.AddMarkupContent(45, "\n            ");

            builder.OpenElement(46, "article");
            builder.AddAttribute(47, ScopeAttribute);
            builder.AddMarkupContent(48, "<span b-5dsxenok4m>Marked</span>");
            builder.OpenElement(49, "strong");
            builder.AddAttribute(50, ScopeAttribute);
            builder.AddContent(51, overview?.MarkedExams ?? 0);
            builder.CloseElement();
            builder.AddMarkupContent(52, "<small b-5dsxenok4m>Evaluation done</small>");
            builder.CloseElement();
            builder.AddMarkupContent(53, "\n            ");

            builder.OpenElement(54, "article");
            builder.AddAttribute(55, ScopeAttribute);
            builder.AddMarkupContent(56, "<span b-5dsxenok4m>Terms</span>");
            builder.OpenElement(57, "strong");
            builder.AddAttribute(58, ScopeAttribute);
            // This counts the loaded term list, not a field of the overview, so it can be non-zero
            // even when the overview is null.
            builder.AddContent(59, terms.Count);
            builder.CloseElement();
            builder.AddMarkupContent(60, "<small b-5dsxenok4m>Active terms</small>");
            builder.CloseElement();
            builder.AddMarkupContent(61, "\n            ");

            builder.OpenElement(62, "article");
            builder.AddAttribute(63, ScopeAttribute);
            builder.AddMarkupContent(64, "<span b-5dsxenok4m>Subjects</span>");
            builder.OpenElement(65, "strong");
            builder.AddAttribute(66, ScopeAttribute);
            builder.AddContent(67, subjectCount);
            builder.CloseElement();
            builder.OpenElement(68, "small");
            builder.AddAttribute(69, ScopeAttribute);
            // With subjectCount 0 this reads "Missing", and with 4 it reads "Ready".
            builder.AddContent(70, GetStateText(subjectCount));
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(71, "\n            ");

            builder.OpenElement(72, "article");
            builder.AddAttribute(73, ScopeAttribute);
            builder.AddMarkupContent(74, "<span b-5dsxenok4m>Grades</span>");
            builder.OpenElement(75, "strong");
            builder.AddAttribute(76, ScopeAttribute);
            builder.AddContent(77, gradeCount);
            builder.CloseElement();
            builder.OpenElement(78, "small");
            builder.AddAttribute(79, ScopeAttribute);
            builder.AddContent(80, GetStateText(gradeCount));
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(81, "section");
            builder.AddAttribute(82, "class", "panel dependency-panel");
            builder.AddAttribute(83, ScopeAttribute);
            builder.AddMarkupContent(84, "<div b-5dsxenok4m><h3 b-5dsxenok4m>Academic setup prerequisites</h3>\n                <p b-5dsxenok4m>Exams and marks become reliable when curriculum hierarchy is prepared first.</p></div>\n            ");
            builder.OpenElement(85, "div");
            builder.AddAttribute(86, "class", "dependency-links");
            builder.AddAttribute(87, ScopeAttribute);

            builder.OpenComponent<NavLink>(88);
            // The class is built by string concatenation. For example, academicYearCount 3 gives
            // "dependency-link ok" and 0 gives "dependency-link missing".
            builder.AddComponentParameter(89, "class", "dependency-link " + (academicYearCount > 0 ? "ok" : "missing"));
            builder.AddComponentParameter(90, "href", "/master-data/academic-year");
            builder.AddAttribute(91, "ChildContent", (RenderFragment)(link => link.AddContent(92, "1. Academic year")));
            builder.CloseComponent();
            builder.AddMarkupContent(93, "\n                ");

            builder.OpenComponent<NavLink>(94);
            builder.AddComponentParameter(95, "class", "dependency-link " + (gradeCount > 0 ? "ok" : "missing"));
            builder.AddComponentParameter(96, "href", "/master-data/grade-level");
            builder.AddAttribute(97, "ChildContent", (RenderFragment)(link => link.AddContent(98, "2. Grade level")));
            builder.CloseComponent();
            builder.AddMarkupContent(99, "\n                ");

            builder.OpenComponent<NavLink>(100);
            builder.AddComponentParameter(101, "class", "dependency-link " + (sectionCount > 0 ? "ok" : "missing"));
            builder.AddComponentParameter(102, "href", "/master-data/section");
            builder.AddAttribute(103, "ChildContent", (RenderFragment)(link => link.AddContent(104, "3. Section")));
            builder.CloseComponent();
            builder.AddMarkupContent(105, "\n                ");

            builder.OpenComponent<NavLink>(106);
            builder.AddComponentParameter(107, "class", "dependency-link " + (subjectCount > 0 ? "ok" : "missing"));
            builder.AddComponentParameter(108, "href", "/master-data/subject");
            builder.AddAttribute(109, "ChildContent", (RenderFragment)(link => link.AddContent(110, "4. Subject")));
            builder.CloseComponent();
            builder.AddMarkupContent(111, "\n                ");

            builder.OpenComponent<NavLink>(112);
            // The final step has no count behind it, so it never gets an ok or missing class.
            builder.AddComponentParameter(113, "class", "dependency-link");
            builder.AddComponentParameter(114, "href", "/exams/entry");
            builder.AddAttribute(115, "ChildContent", (RenderFragment)(link => link.AddContent(116, "5. Create exam entries")));
            builder.CloseComponent();
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(117, "section");
            builder.AddAttribute(118, "class", "panel terms-panel");
            builder.AddAttribute(119, ScopeAttribute);
            builder.AddMarkupContent(120, "<h3 b-5dsxenok4m>Terms</h3>");
            // An empty list shows the hint text. This also happens when the terms call failed,
            // because the list is then never filled.
            if (!terms.Any())
            {
                builder.AddMarkupContent(121, "<p class=\"empty-text\" b-5dsxenok4m>No exam terms yet. Start from Data Input Center exam term section.</p>");
            }
            else
            {
                // Every iteration reuses sequence numbers 122 to 140, which is valid because they
                // mark code positions. No key is set, so rows are matched by their order in the
                // list.
                foreach (var term in terms)
                {
                    builder.OpenElement(122, "div");
                    builder.AddAttribute(123, "class", "row-item");
                    builder.AddAttribute(124, ScopeAttribute);
                    builder.OpenElement(125, "div");
                    builder.AddAttribute(126, ScopeAttribute);
                    builder.OpenElement(127, "strong");
                    builder.AddAttribute(128, ScopeAttribute);
                    builder.AddContent(129, term.TermName);
                    builder.CloseElement();
                    builder.AddMarkupContent(130, "\n                            ");
                    builder.OpenElement(131, "p");
                    builder.AddAttribute(132, ScopeAttribute);
                    // A null date adds null content, which renders nothing. A term with no start
                    // date therefore shows " to " followed by its end date.
                    builder.AddContent(133, term.StartDate?.ToString("yyyy-MM-dd"));
                    builder.AddContent(134, " to ");
                    builder.AddContent(135, term.EndDate?.ToString("yyyy-MM-dd"));
                    builder.CloseElement();
                    builder.CloseElement();
                    builder.AddMarkupContent(136, "\n                        ");
                    builder.OpenElement(137, "span");
                    builder.AddAttribute(138, ScopeAttribute);
                    builder.AddContent(139, term.ExamCount);
                    builder.AddContent(140, " exams");
                    builder.CloseElement();
                    builder.CloseElement();
                }
            }
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Loading runs here rather than during initialization, and any change to the fields only shows
    /// up through the StateHasChanged call at the end.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Returns at once on every render after the first one.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        // Runs before IsReady is checked, so the client's authentication state is read after
        // initialization.
        await ApiClient.InitializeAsync();

        if (IsReady)
        {
            // Prerequisites finish first, then terms and overview load in parallel. Failures from
            // the terms and overview calls are caught here and leave the empty defaults.
            await LoadPrerequisitesAsync();
            // Both calls start here, before the try. Their exceptions only surface when they are
            // awaited inside it.
            var termsTask = ApiClient.GetExamTermsAsync(null);
            var overviewTask = ApiClient.GetExamOverviewAsync(null, null, null);

            try
            {
                // Task.WhenAll throws if either call fails, so neither result is applied. A terms
                // list that loaded successfully is dropped when only the overview fails.
                await Task.WhenAll(termsTask, overviewTask);
                terms.AddRange(await termsTask);
                overview = await overviewTask;
            }
            catch
            {
            }
        }

        // Called whether or not the user is authenticated, so the page always redraws with the
        // post-initialization state.
        StateHasChanged();
    }

    /// <summary>
    /// Starts the four lookups together and records only how many items each returned. The counts
    /// feed the metric cards and the prerequisite links.
    /// </summary>
    private async Task LoadPrerequisitesAsync()
    {
        try
        {
            var academicYearTask = ApiClient.GetAcademicYearOptionsAsync();
            var gradeTask = ApiClient.GetGradeOptionsAsync();
            var sectionTask = ApiClient.GetSectionOptionsAsync();
            var subjectTask = ApiClient.GetSubjectsAsync();

            // The counts are assigned only after every task has completed, so no count is set when
            // any lookup fails.
            await Task.WhenAll(academicYearTask, gradeTask, sectionTask, subjectTask);

            academicYearCount = (await academicYearTask).Count;
            gradeCount = (await gradeTask).Count;
            sectionCount = (await sectionTask).Count;
            subjectCount = (await subjectTask).Count;
        }
        catch
        {
            // Any failed lookup sets all four counts to 0, including the ones whose calls
            // succeeded. Every prerequisite then renders as missing.
            academicYearCount = 0;
            gradeCount = 0;
            sectionCount = 0;
            subjectCount = 0;
        }
    }

    /// <summary>
    /// Any count of 0 or below reads "Missing", and anything above 0 reads "Ready".
    /// </summary>
    private static string GetStateText(int count) => count > 0 ? "Ready" : "Missing";
}
