/*
 * Renders the timetable landing page as a fixed render tree: a page title, a header with a link
 * back to the hub, the module tab strip, and then one of three bodies chosen from the injected API
 * client's state. Signed-out users get a sign-in notice, and signed-in users without the route
 * permission get an access notice. Everyone else sees a workflow summary and a grid of navigation
 * links into the timetable workspaces. Access state is read from the client on every render
 * through two computed properties, with no fields of its own.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages
{
    /// <summary>
    /// The same path string is passed to the access check in HasAccess, so a change to this route
    /// has to be made in both places or the check will test a different route.
    /// </summary>
    [Route("/timetable")]
    public class TimetableDashboard : ComponentBase
    {
        /// <summary>
        /// This value is also written literally inside every markup string below; changing only the
        /// constant would leave the static markup elements without the matching attribute.
        /// </summary>
        private const string ScopeAttribute = "b-grqejsip23";

        /// <summary>
        /// Supplied by dependency injection before the first render, so the properties below can
        /// read it without a null check on the client itself.
        /// </summary>
        [Inject]
        private BelbeTroApiClient ApiClient { get; set; }

        /// <summary>
        /// Only authentication is tested here; roles and permissions are left to HasAccess.
        /// </summary>
        private bool IsReady => ApiClient.IsAuthenticated;

        /// <summary>
        /// A missing session passes null roles and permissions to the matrix. BuildRenderTree reads
        /// this only after IsReady is true, so it is not evaluated for signed-out users.
        /// </summary>
        private bool HasAccess =>
            RoleAccessMatrix.CanAccessRoute("/timetable", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

        /// <summary>
        /// The integer arguments are RenderTreeBuilder sequence numbers; they must stay fixed,
        /// unique literals that follow source order so Blazor's diffing can match frames between
        /// renders, and they must not be generated from a counter.
        /// </summary>
        protected override void BuildRenderTree(RenderTreeBuilder builder)
        {
            // PageTitle sets the document title through its ChildContent fragment, which is passed
            // as a RenderFragment attribute rather than as plain text.
            builder.OpenComponent<PageTitle>(0);
            builder.AddAttribute(1, "ChildContent", (RenderFragment)(title =>
            {
                title.AddContent(2, "Timetable Dashboard");
            }));
            builder.CloseComponent();
            builder.AddMarkupContent(3, "\n\n");

            // The outer div opened here is closed at the very end, after the three-way branch, so
            // it encloses every branch.
            builder.OpenElement(4, "div");
            builder.AddAttribute(5, "class", "timetable-dashboard");
            builder.AddAttribute(6, ScopeAttribute);

            builder.OpenElement(7, "header");
            builder.AddAttribute(8, "class", "dashboard-head");
            builder.AddAttribute(9, ScopeAttribute);
            // Static text and its scope attributes are emitted as one prebuilt markup frame, which
            // Blazor inserts as-is and does not diff element by element.
            builder.AddMarkupContent(10,
                "<div b-grqejsip23><div class=\"eyebrow\" b-grqejsip23>Academics</div>\n            <h1 b-grqejsip23>Timetable Dashboard</h1>\n            <p b-grqejsip23>Create class schedules, assign subjects and teachers, and review printable timetables.</p></div>\n        ");
            // NavLink receives the class and href as component parameters and passes them on to
            // the anchor it renders, adding its own active class when the current URL matches.
            builder.OpenComponent<NavLink>(11);
            builder.AddComponentParameter(12, "class", "hub-link page-action");
            builder.AddComponentParameter(13, "href", "/app");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(link =>
            {
                link.AddMarkupContent(15, "<i class=\"bi bi-house-door\" aria-hidden=\"true\" b-grqejsip23></i> Back to hub");
            }));
            builder.CloseComponent();
            // Closes the header element; the tab strip and status content that follow are siblings
            // of it inside the outer div.
            builder.CloseElement();

            builder.AddMarkupContent(16, "\n\n    ");
            // The tab strip is rendered with no parameters and before the authentication check, so
            // it appears even for signed-out or unauthorised users.
            builder.OpenComponent<TimetableModuleTabs>(17);
            builder.CloseComponent();

            // The branches are ordered so the sign-in prompt wins over the access notice; a
            // signed-out user never reaches the role check.
            if (!IsReady)
            {
                builder.AddMarkupContent(18,
                    "<section class=\"status-panel\" b-grqejsip23><p b-grqejsip23>Sign in from Home to use Timetable.</p></section>");
            }
            else if (!HasAccess)
            {
                builder.AddMarkupContent(19,
                    "<section class=\"status-panel\" b-grqejsip23><p b-grqejsip23>You do not have access to Timetable.</p></section>");
            }
            else
            {
                // Descriptive summary only; it holds no links, and the actionable entries follow
                // in the workspace grid.
                builder.AddMarkupContent(20,
                    "<section class=\"overview-band\" aria-label=\"Timetable workflow overview\" b-grqejsip23><article b-grqejsip23><i class=\"bi bi-calendar2-plus\" aria-hidden=\"true\" b-grqejsip23></i><span b-grqejsip23><strong b-grqejsip23>Create structure</strong><small b-grqejsip23>Set working days, periods, start time, and duration.</small></span></article>\n            <article b-grqejsip23><i class=\"bi bi-person-video3\" aria-hidden=\"true\" b-grqejsip23></i><span b-grqejsip23><strong b-grqejsip23>Assign classes</strong><small b-grqejsip23>Map a subject and teacher to each timetable period.</small></span></article>\n            <article b-grqejsip23><i class=\"bi bi-printer\" aria-hidden=\"true\" b-grqejsip23></i><span b-grqejsip23><strong b-grqejsip23>Review and print</strong><small b-grqejsip23>Load a section timetable and produce its classroom copy.</small></span></article></section>");

                // Opened only in the authorised branch and closed together with the grid just
                // before the branch ends.
                builder.OpenElement(21, "section");
                builder.AddAttribute(22, "class", "workspace-section");
                builder.AddAttribute(23, ScopeAttribute);
                builder.AddMarkupContent(24,
                    "<header class=\"section-head\" b-grqejsip23><div b-grqejsip23><span b-grqejsip23>Workspaces</span><h2 b-grqejsip23>Manage timetables</h2></div>\n                <p b-grqejsip23>Choose whether to build the timetable structure or work with its period assignments.</p></header>\n            ");

                // Each link below follows the same shape: an icon, a title and description span,
                // and a trailing arrow icon, with its own group of sequence numbers.
                builder.OpenElement(25, "div");
                builder.AddAttribute(26, "class", "workspace-grid");
                builder.AddAttribute(27, ScopeAttribute);

                builder.OpenComponent<NavLink>(28);
                builder.AddComponentParameter(29, "class", "workspace-link create-link");
                // This link and the next one target the same entry page and differ only in the tab
                // query value, which picks the initial workspace there.
                builder.AddComponentParameter(30, "href", "/timetable/entry?tab=timetable");
                builder.AddAttribute(31, "ChildContent", (RenderFragment)(link =>
                {
                    link.AddMarkupContent(32, "<i class=\"bi bi-calendar2-plus\" aria-hidden=\"true\" b-grqejsip23></i>\n                    ");
                    link.AddMarkupContent(33,
                        "<span b-grqejsip23><strong b-grqejsip23>Create timetable</strong><small b-grqejsip23>Create a timetable and generate its weekly period structure.</small></span>\n                    <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-grqejsip23></i>");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(34, "\n                ");

                builder.OpenComponent<NavLink>(35);
                builder.AddComponentParameter(36, "class", "workspace-link view-link");
                // Shares the view-link class with the three crosstab and assignment links below,
                // while the create and reports links each use their own class.
                builder.AddComponentParameter(37, "href", "/timetable/entry?tab=slot");
                builder.AddAttribute(38, "ChildContent", (RenderFragment)(link =>
                {
                    link.AddMarkupContent(39, "<i class=\"bi bi-table\" aria-hidden=\"true\" b-grqejsip23></i>\n                    ");
                    link.AddMarkupContent(40,
                        "<span b-grqejsip23><strong b-grqejsip23>View and assign timetable</strong><small b-grqejsip23>View the crosstab, assign subjects and teachers, and print it.</small></span>\n                    <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-grqejsip23></i>");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(41, "\n                ");

                // Unlike the entry links, the remaining destinations are separate routes with no
                // query string.
                builder.OpenComponent<NavLink>(42);
                builder.AddComponentParameter(43, "class", "workspace-link view-link");
                builder.AddComponentParameter(44, "href", "/timetable/teacher-subject-crosstab");
                builder.AddAttribute(45, "ChildContent", (RenderFragment)(link =>
                {
                    link.AddMarkupContent(46, "<i class=\"bi bi-grid-3x3-gap\" aria-hidden=\"true\" b-grqejsip23></i>\n                    ");
                    link.AddMarkupContent(47,
                        "<span b-grqejsip23><strong b-grqejsip23>Teacher to subject crosstab</strong><small b-grqejsip23>Compare teacher assignments across every grade and section in a campus.</small></span>\n                    <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-grqejsip23></i>");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(48, "\n                ");

                builder.OpenComponent<NavLink>(49);
                builder.AddComponentParameter(50, "class", "workspace-link view-link");
                builder.AddComponentParameter(51, "href", "/timetable/teacher-period-crossover");
                builder.AddAttribute(52, "ChildContent", (RenderFragment)(link =>
                {
                    link.AddMarkupContent(53, "<i class=\"bi bi-calendar3\" aria-hidden=\"true\" b-grqejsip23></i>\n                    ");
                    link.AddMarkupContent(54,
                        "<span b-grqejsip23><strong b-grqejsip23>Teacher period crossover</strong><small b-grqejsip23>See each teacher’s P1–P8 classes and free periods in one matrix.</small></span>\n                    <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-grqejsip23></i>");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(55, "\n                ");

                // Leads to the page for pairing unassigned grade subjects with teachers who still
                // have free periods, as its description text states.
                builder.OpenComponent<NavLink>(56);
                builder.AddComponentParameter(57, "class", "workspace-link view-link");
                builder.AddComponentParameter(58, "href", "/timetable/free-period-assignment");
                builder.AddAttribute(59, "ChildContent", (RenderFragment)(link =>
                {
                    link.AddMarkupContent(60, "<i class=\"bi bi-person-check\" aria-hidden=\"true\" b-grqejsip23></i>\n                    ");
                    link.AddMarkupContent(61,
                        "<span b-grqejsip23><strong b-grqejsip23>Free period assignment</strong><small b-grqejsip23>Match unassigned grade subjects to teachers who still have free periods.</small></span>\n                    <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-grqejsip23></i>");
                }));
                builder.CloseComponent();
                builder.AddMarkupContent(62, "\n                ");

                // Last link in the grid; it uses the reports-link class.
                builder.OpenComponent<NavLink>(63);
                builder.AddComponentParameter(64, "class", "workspace-link reports-link");
                builder.AddComponentParameter(65, "href", "/timetable/reports");
                builder.AddAttribute(66, "ChildContent", (RenderFragment)(link =>
                {
                    link.AddMarkupContent(67, "<i class=\"bi bi-file-earmark-bar-graph\" aria-hidden=\"true\" b-grqejsip23></i>\n                    ");
                    link.AddMarkupContent(68,
                        "<span b-grqejsip23><strong b-grqejsip23>Timetable reports</strong><small b-grqejsip23>Run operational, flow, conflict, coverage, workload, and analysis reports.</small></span>\n                    <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-grqejsip23></i>");
                }));
                builder.CloseComponent();

                // The first close ends the workspace grid and the second ends the workspace
                // section, in reverse order of opening.
                builder.CloseElement();
                builder.CloseElement();
            }

            // Closes the outer timetable-dashboard div in every branch, which keeps the open and
            // close calls balanced.
            builder.CloseElement();
        }
    }
}
