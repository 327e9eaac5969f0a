/*
 * Renders the lesson planner landing page: a header with a link back to the hub, then either a
 * status message or the planner workspace, depending on whether the user is signed in and may open
 * the planner route. The workspace has five status counters, links to the entry and records pages,
 * a review link for users who may open the review route, and a list of recent plans. Data is
 * loaded only once, after the first render. OnAfterRenderAsync initializes the API client, repeats
 * the access check, fetches the dashboard into the shared field and calls StateHasChanged, so the
 * next render shows the counters and recent plans. Until then, or after any load error, the
 * dashboard stays null: the counters are empty and the recent list shows its empty-state message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Routing;
using System.Linq;
using System.Threading.Tasks;

namespace BelbeTro.Web.Client.Pages;

[Route("/lesson-planner")]
public class LessonPlannerDashboard : ComponentBase
{
    /// <summary>
    /// This marker is added with no value to every element built here, and it must match the marker
    /// written into the literal markup strings below, so both kinds of element carry the same
    /// attribute.
    /// </summary>
    private const string ScopeAttribute = "b-vk57dithwr";

    /// <summary>
    /// Null before loading finishes, when access is denied, or after a failed load. The render
    /// reads it with null-conditional access, so a null value only hides data.
    /// </summary>
    private LessonPlanDashboardResponse? dashboard;
    /// <summary>
    /// Records that the one-time load has started, so OnAfterRenderAsync fetches at most once for
    /// each component instance.
    /// </summary>
    private bool initialized;

    /// <summary>
    /// Supplies the session state read during rendering (IsAuthenticated, Session roles and
    /// permissions) and the dashboard fetch. The render therefore depends on whatever state the
    /// client holds at each render.
    /// </summary>
    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Recomputed from the current session each time it is read, so it reflects the session at the
    /// moment of the render rather than a stored result. A null session passes null roles and
    /// permissions to the access matrix.
    /// </summary>
    private bool CanReview => RoleAccessMatrix.CanAccessRoute("/lesson-planner/review", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// Each builder call carries a fixed sequence number that Blazor uses to match output between
    /// renders. The numbers must stay constant for each position in the code, and new calls need
    /// numbers that no other position uses.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder __builder)
    {
        __builder.OpenComponent(0, typeof(PageTitle));
        __builder.AddAttribute(1, nameof(PageTitle.ChildContent), (RenderFragment)((__builder2) => {
            __builder2.AddContent(2, "Lesson Planner Dashboard");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n\n");
        __builder.OpenElement(4, "div");
        __builder.AddAttribute(5, "class", "planner-dashboard");
        __builder.AddAttribute(6, ScopeAttribute);
        __builder.OpenElement(7, "header");
        __builder.AddAttribute(8, "class", "dashboard-head");
        __builder.AddAttribute(9, ScopeAttribute);
        __builder.AddMarkupContent(10, "<div b-vk57dithwr><div class=\"eyebrow\" b-vk57dithwr>Teaching</div>\n            <h1 b-vk57dithwr>Lesson Planner</h1></div>\n        ");
        __builder.OpenComponent(11, typeof(NavLink));
        __builder.AddAttribute(12, "class", "hub-link page-action");
        __builder.AddAttribute(13, "href", "/app");
        __builder.AddAttribute(14, nameof(NavLink.ChildContent), (RenderFragment)((__builder2) => {
            __builder2.AddMarkupContent(15, "<i class=\"bi bi-house-door\" aria-hidden=\"true\" b-vk57dithwr></i> Back to hub");
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
        // Authentication is checked before route access, so a signed-out user sees the sign-in
        // message and never the access-denied one. The route check repeats the one in
        // OnAfterRenderAsync, so the workspace appears only when both checks pass.
        if (!ApiClient.IsAuthenticated)
        {
            __builder.AddMarkupContent(16, "<section class=\"status-panel\" b-vk57dithwr>Sign in from the dashboard to use Lesson Planner.</section>");
        }
        else if (!RoleAccessMatrix.CanAccessRoute("/lesson-planner", ApiClient.Session?.Roles, ApiClient.Session?.Permissions))
        {
            __builder.AddMarkupContent(17, "<section class=\"status-panel\" b-vk57dithwr>You do not have access to Lesson Planner.</section>");
        }
        else
        {
            // The start section links to the entry page with no plan id, which opens a new
            // roadmap. The numbered list beside it is fixed text for the five planner steps.
            __builder.OpenElement(18, "section");
            __builder.AddAttribute(19, "class", "planner-start");
            __builder.AddAttribute(20, ScopeAttribute);
            __builder.OpenElement(21, "div");
            __builder.AddAttribute(22, ScopeAttribute);
            __builder.AddMarkupContent(23, "<span class=\"eyebrow\" b-vk57dithwr>Your teaching roadmap</span>\n                ");
            __builder.AddMarkupContent(24, "<h2 b-vk57dithwr>Turn a learning goal into a clear classroom plan</h2>\n                ");
            __builder.AddMarkupContent(25, "<p b-vk57dithwr>Move through five short steps. Define the class, set measurable goals, map the lesson sequence, plan assessment and support, then review everything before submission.</p>\n                ");
            __builder.OpenComponent(26, typeof(NavLink));
            __builder.AddAttribute(27, "class", "start-button");
            __builder.AddAttribute(28, "href", "/lesson-planner/entry");
            __builder.AddAttribute(29, nameof(NavLink.ChildContent), (RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(30, "<i class=\"bi bi-journal-plus\" b-vk57dithwr></i> Create a lesson roadmap");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(31, "\n            ");
            __builder.AddMarkupContent(32, "<ol b-vk57dithwr><li b-vk57dithwr><span b-vk57dithwr>1</span><small b-vk57dithwr>Class</small></li>\n                <li b-vk57dithwr><span b-vk57dithwr>2</span><small b-vk57dithwr>Goals</small></li>\n                <li b-vk57dithwr><span b-vk57dithwr>3</span><small b-vk57dithwr>Sequence</small></li>\n                <li b-vk57dithwr><span b-vk57dithwr>4</span><small b-vk57dithwr>Evidence</small></li>\n                <li b-vk57dithwr><span b-vk57dithwr>5</span><small b-vk57dithwr>Review</small></li></ol>");
            __builder.CloseElement();
            __builder.AddMarkupContent(33, "\n        ");
            __builder.OpenElement(34, "section");
            __builder.AddAttribute(35, "class", "metric-strip");
            __builder.AddAttribute(36, "aria-label", "Lesson plan status");
            __builder.AddAttribute(37, ScopeAttribute);
            __builder.OpenElement(38, "div");
            __builder.AddAttribute(39, ScopeAttribute);
            __builder.OpenElement(40, "strong");
            __builder.AddAttribute(41, ScopeAttribute);
            // While dashboard is null, each counter gets null content, so the strong element
            // renders empty instead of showing zero. The same applies to the four counters below.
            __builder.AddContent(42, dashboard?.DraftCount);
            __builder.CloseElement();
            __builder.AddMarkupContent(43, "<span b-vk57dithwr>Drafts</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(44, "\n            ");
            __builder.OpenElement(45, "div");
            __builder.AddAttribute(46, ScopeAttribute);
            __builder.OpenElement(47, "strong");
            __builder.AddAttribute(48, ScopeAttribute);
            __builder.AddContent(49, dashboard?.SubmittedCount);
            __builder.CloseElement();
            __builder.AddMarkupContent(50, "<span b-vk57dithwr>In review</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(51, "\n            ");
            __builder.OpenElement(52, "div");
            __builder.AddAttribute(53, ScopeAttribute);
            __builder.OpenElement(54, "strong");
            __builder.AddAttribute(55, ScopeAttribute);
            __builder.AddContent(56, dashboard?.ApprovedCount);
            __builder.CloseElement();
            __builder.AddMarkupContent(57, "<span b-vk57dithwr>Approved</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(58, "\n            ");
            __builder.OpenElement(59, "div");
            __builder.AddAttribute(60, ScopeAttribute);
            __builder.OpenElement(61, "strong");
            __builder.AddAttribute(62, ScopeAttribute);
            __builder.AddContent(63, dashboard?.ReturnedCount);
            __builder.CloseElement();
            __builder.AddMarkupContent(64, "<span b-vk57dithwr>Returned</span>");
            __builder.CloseElement();
            __builder.AddMarkupContent(65, "\n            ");
            __builder.OpenElement(66, "div");
            __builder.AddAttribute(67, ScopeAttribute);
            __builder.OpenElement(68, "strong");
            __builder.AddAttribute(69, ScopeAttribute);
            __builder.AddContent(70, dashboard?.UpcomingThisWeek);
            __builder.CloseElement();
            __builder.AddMarkupContent(71, "<span b-vk57dithwr>This week</span>");
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.AddMarkupContent(72, "\n        ");
            __builder.OpenElement(73, "section");
            __builder.AddAttribute(74, "class", "workspace-grid");
            __builder.AddAttribute(75, "aria-label", "Lesson Planner pages");
            __builder.AddAttribute(76, ScopeAttribute);
            __builder.OpenComponent(77, typeof(NavLink));
            __builder.AddAttribute(78, "class", "workspace-link");
            __builder.AddAttribute(79, "href", "/lesson-planner/entry");
            __builder.AddAttribute(80, nameof(NavLink.ChildContent), (RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(81, "<i class=\"bi bi-journal-plus\" b-vk57dithwr></i>");
                __builder2.AddMarkupContent(82, "<span b-vk57dithwr><strong b-vk57dithwr>Create a lesson roadmap</strong><small b-vk57dithwr>Use the guided five-step planner from class context to review.</small></span><i class=\"bi bi-arrow-right\" b-vk57dithwr></i>");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(83, "\n            ");
            __builder.OpenComponent(84, typeof(NavLink));
            __builder.AddAttribute(85, "class", "workspace-link");
            __builder.AddAttribute(86, "href", "/lesson-planner/records");
            __builder.AddAttribute(87, nameof(NavLink.ChildContent), (RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(88, "<i class=\"bi bi-collection\" b-vk57dithwr></i>");
                __builder2.AddMarkupContent(89, "<span b-vk57dithwr><strong b-vk57dithwr>View plans</strong><small b-vk57dithwr>Filter, duplicate, print, or continue a draft.</small></span><i class=\"bi bi-arrow-right\" b-vk57dithwr></i>");
            }
            ));
            __builder.CloseComponent();
            // The review link is the only workspace link that depends on a second route check.
            // Without review access, the grid holds just the entry and records links.
            if (this.CanReview)
            {
                __builder.OpenComponent(90, typeof(NavLink));
                __builder.AddAttribute(91, "class", "workspace-link");
                __builder.AddAttribute(92, "href", "/lesson-planner/review");
                __builder.AddAttribute(93, nameof(NavLink.ChildContent), (RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(94, "<i class=\"bi bi-clipboard-check\" b-vk57dithwr></i>");
                    __builder2.AddMarkupContent(95, "<span b-vk57dithwr><strong b-vk57dithwr>Review queue</strong><small b-vk57dithwr>Approve or return submitted plans.</small></span><i class=\"bi bi-arrow-right\" b-vk57dithwr></i>");
                }
                ));
                __builder.CloseComponent();
            }
            __builder.CloseElement();
            __builder.AddMarkupContent(96, "\n        ");
            __builder.OpenElement(97, "section");
            __builder.AddAttribute(98, "class", "recent-panel");
            __builder.AddAttribute(99, ScopeAttribute);
            __builder.AddMarkupContent(100, "<h2 b-vk57dithwr>Recent plans</h2>");
            // The property pattern fails when dashboard is null, when Recent is null, or when
            // Recent is empty. All three cases fall through to the empty-state message.
            if (dashboard?.Recent is { Count: > 0 })
            {
                __builder.OpenElement(101, "ul");
                __builder.AddAttribute(102, ScopeAttribute);
                // Every item reuses sequence numbers 103 to 120. That is valid because each pass
                // through the loop emits the same structure, and Blazor matches the items in
                // order.
                foreach (var plan in dashboard.Recent)
                {
                    __builder.OpenElement(103, "li");
                    __builder.AddAttribute(104, ScopeAttribute);
                    __builder.OpenComponent(105, typeof(NavLink));
                    // The plan id goes into the query string, so a plan with LessonPlanId 42 links
                    // to /lesson-planner/entry?planId=42 and the entry page opens that plan
                    // instead of a new one.
                    __builder.AddAttribute(106, "href", $"/lesson-planner/entry?planId={plan.LessonPlanId}");
                    __builder.AddAttribute(107, nameof(NavLink.ChildContent), (RenderFragment)((__builder2) => {
                        __builder2.OpenElement(108, "strong");
                        __builder2.AddAttribute(109, ScopeAttribute);
                        __builder2.AddContent(110, plan.Topic);
                        __builder2.CloseElement();
                        __builder2.AddMarkupContent(111, "\n                                ");
                        __builder2.OpenElement(112, "small");
                        __builder2.AddAttribute(113, ScopeAttribute);
                        __builder2.AddContent(114, plan.SubjectName);
                        __builder2.AddMarkupContent(115, " · ");
                        __builder2.AddContent(116, plan.GradeName);
                        __builder2.AddMarkupContent(117, " · ");
                        // Formats the date as a two-digit day, the abbreviated month name from the
                        // current culture, and a four-digit year, separated by spaces.
                        __builder2.AddContent(118, plan.LessonDate.ToString("dd MMM yyyy"));
                        __builder2.AddMarkupContent(119, " · ");
                        __builder2.AddContent(120, plan.Status);
                        __builder2.CloseElement();
                    }
                    ));
                    __builder.CloseComponent();
                    __builder.CloseElement();
                }
                __builder.CloseElement();
            }
            else
            {
                // Also shown while the dashboard is still loading or after a load failure, because
                // those cases leave dashboard null.
                __builder.AddMarkupContent(121, "<p b-vk57dithwr>No plans yet. Write the first lesson plan for a class this week.</p>");
            }
            __builder.CloseElement();
        }
        __builder.CloseElement();
    }

    /// <summary>
    /// Loading runs here instead of during initialization, so the page renders its shell first and
    /// fills in data afterwards.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // firstRender is true only on the first render of this instance. Together with the flag,
        // this lets the fetch below run once and skips every later render.
        if (!firstRender || initialized)
        {
            return;
        }

        // Set before the first await, so any call that arrives while loading is still in progress
        // already sees the flag.
        initialized = true;
        try
        {
            await ApiClient.InitializeAsync();
            // Access is checked again after InitializeAsync, because the session may only be
            // populated by that call. The dashboard is requested only for users the render branch
            // will actually show it to.
            if (ApiClient.IsAuthenticated
                && RoleAccessMatrix.CanAccessRoute("/lesson-planner", ApiClient.Session?.Roles, ApiClient.Session?.Permissions))
            {
                dashboard = await ApiClient.GetLessonPlannerDashboardAsync();
            }
        }
        catch
        {
            // Any exception, whether from initialization or the fetch, is absorbed here. The page
            // keeps rendering with empty counters and the empty-state message, and no error is
            // shown.
            dashboard = null;
        }

        // Blazor does not re-render after OnAfterRenderAsync on its own. Without this call, the
        // loaded dashboard and the updated session checks would not appear until something else
        // triggered a render.
        StateHasChanged();
    }
}
