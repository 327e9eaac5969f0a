/*
 * Renders the exam management landing page at /exams: a page title, a header with a link back to
 * the hub, the exam module tabs, and then one of four bodies picked on every render from the API
 * client's sign-in state, the user's role access and a loading flag. Once the first render is
 * done, the component initializes the API client, fetches the exam dashboard summary when the user
 * is signed in and allowed in, clears the loading flag and asks for a re-render. The summary fills
 * six metric cards, and nine links lead into the exam workspaces.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using System.Diagnostics.CodeAnalysis;
using System.Linq.Expressions;

#pragma warning disable 219, 612, 618
#nullable enable

namespace BelbeTro.Web.Client.Pages
{
    /// <summary>
    /// The route string here is also the one passed to the role check in HasAccess, so changing the
    /// page address means changing both places or access is judged for the wrong route.
    /// </summary>
    [global::Microsoft.AspNetCore.Components.RouteAttribute("/exams")]
    public class ExamDashboard : global::Microsoft.AspNetCore.Components.ComponentBase
    {
        /// <summary>
        /// Guards the load sequence in OnAfterRenderAsync so it runs at most once for this
        /// component instance, even if a later render is also reported as the first.
        /// </summary>
        private bool initialized;
        /// <summary>
        /// Stays null until the dashboard fetch completes, and stays null for good when the user is
        /// not signed in or lacks access; the metric cards then show 0 through their null
        /// fallbacks.
        /// </summary>
        private ExamDashboardResponse? summary;

        #pragma warning disable 1998
        /// <summary>
        /// Builds the markup through the render tree builder, where each integer is a fixed
        /// sequence number the diffing relies on, so the numbers must stay constant and unique
        /// within this method for updates to be matched correctly.
        /// </summary>
        protected override void BuildRenderTree(global::Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
        {
            // Sets the browser tab title through the PageTitle component, independent of which
            // body branch renders below.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Web.PageTitle>(0);
            __builder.AddAttribute(1, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddContent(2, "Exam Management");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(3, "\n\n");
            __builder.OpenElement(4, "div");
            __builder.AddAttribute(5, "class", "exam-dashboard");
            __builder.AddAttribute(6, "b-ivy4f0d9mq");
            __builder.OpenElement(7, "header");
            __builder.AddAttribute(8, "class", "dashboard-head");
            __builder.AddAttribute(9, "b-ivy4f0d9mq");
            __builder.AddMarkupContent(10, "<div b-ivy4f0d9mq><div class=\"eyebrow\" b-ivy4f0d9mq>Academics</div>\n            <h1 b-ivy4f0d9mq>Exam Management</h1>\n            <p b-ivy4f0d9mq>Plan datesheets, allocate halls, issue admit cards, enter marks, and publish verified results.</p></div>\n        ");
            // The hub link is a NavLink, so it gets the active-link styling when its href matches
            // the current address.
            __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(11);
            __builder.AddComponentParameter(12, "class", "hub-link page-action");
            __builder.AddComponentParameter(13, "href", "/app");
            __builder.AddAttribute(14, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                __builder2.AddMarkupContent(15, "<i class=\"bi bi-house-door\" aria-hidden=\"true\" b-ivy4f0d9mq></i> Back to hub");
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.AddMarkupContent(16, "\n\n    ");
            // The module tabs render in every state, including signed out and denied, so
            // navigation between exam pages stays visible above the status panels.
            __builder.OpenComponent<global::BelbeTro.Web.Client.ExamModuleTabs>(17);
            __builder.CloseComponent();
            // Branch order decides what a user sees: sign-in first, then access, then loading,
            // then content. A signed-out user gets the sign-in message even while isLoading is
            // still true, and the spinner only appears for a signed-in user with access whose
            // fetch has not finished.
            if (!IsReady)
            {
                __builder.AddMarkupContent(18, "<section class=\"status-panel\" b-ivy4f0d9mq><p b-ivy4f0d9mq>Sign in from Home to use Exam Management.</p></section>");
            }
            else if (!HasAccess)
            {
                // Reached only when the client reports an authenticated session but the role
                // matrix rejects the /exams route for its roles.
                __builder.AddMarkupContent(19, "<section class=\"status-panel\" b-ivy4f0d9mq><p b-ivy4f0d9mq>You do not have access to Exam Management.</p></section>");
            }
            else if (isLoading)
            {
                __builder.AddMarkupContent(20, "<section class=\"status-panel\" b-ivy4f0d9mq><span class=\"spinner\" b-ivy4f0d9mq></span><p b-ivy4f0d9mq>Loading exam operations...</p></section>");
            }
            else
            {
                // The metrics section holds six article cards, each made of a label span, a value
                // in a strong element and a caption; each value reads one summary property and
                // falls back to zero when the summary is null.
                __builder.OpenElement(21, "section");
                __builder.AddAttribute(22, "class", "metrics");
                __builder.AddAttribute(23, "aria-label", "Exam management summary");
                __builder.AddAttribute(24, "b-ivy4f0d9mq");
                __builder.OpenElement(25, "article");
                __builder.AddAttribute(26, "b-ivy4f0d9mq");
                __builder.AddMarkupContent(27, "<span b-ivy4f0d9mq>Terms</span>");
                __builder.OpenElement(28, "strong");
                __builder.AddAttribute(29, "b-ivy4f0d9mq");
                // If the fetch returned null, this card, like the other five, shows 0 rather than
                // failing on the missing summary.
                __builder.AddContent(30, summary?.Terms ?? 0);
                __builder.CloseElement();
                __builder.AddMarkupContent(31, "<small b-ivy4f0d9mq>Configured cycles</small>");
                __builder.CloseElement();
                __builder.AddMarkupContent(32, "\n            ");
                __builder.OpenElement(33, "article");
                __builder.AddAttribute(34, "b-ivy4f0d9mq");
                __builder.AddMarkupContent(35, "<span b-ivy4f0d9mq>Scheduled</span>");
                __builder.OpenElement(36, "strong");
                __builder.AddAttribute(37, "b-ivy4f0d9mq");
                __builder.AddContent(38, summary?.ScheduledExams ?? 0);
                __builder.CloseElement();
                __builder.AddMarkupContent(39, "<small b-ivy4f0d9mq>Datesheet entries</small>");
                __builder.CloseElement();
                __builder.AddMarkupContent(40, "\n            ");
                __builder.OpenElement(41, "article");
                __builder.AddAttribute(42, "b-ivy4f0d9mq");
                __builder.AddMarkupContent(43, "<span b-ivy4f0d9mq>Published</span>");
                __builder.OpenElement(44, "strong");
                __builder.AddAttribute(45, "b-ivy4f0d9mq");
                __builder.AddContent(46, summary?.PublishedExams ?? 0);
                __builder.CloseElement();
                __builder.AddMarkupContent(47, "<small b-ivy4f0d9mq>Approved exams</small>");
                __builder.CloseElement();
                __builder.AddMarkupContent(48, "\n            ");
                __builder.OpenElement(49, "article");
                __builder.AddAttribute(50, "b-ivy4f0d9mq");
                __builder.AddMarkupContent(51, "<span b-ivy4f0d9mq>Awaiting approval</span>");
                __builder.OpenElement(52, "strong");
                __builder.AddAttribute(53, "b-ivy4f0d9mq");
                __builder.AddContent(54, summary?.PendingApproval ?? 0);
                __builder.CloseElement();
                __builder.AddMarkupContent(55, "<small b-ivy4f0d9mq>Locked mark sheets</small>");
                __builder.CloseElement();
                __builder.AddMarkupContent(56, "\n            ");
                __builder.OpenElement(57, "article");
                __builder.AddAttribute(58, "b-ivy4f0d9mq");
                __builder.AddMarkupContent(59, "<span b-ivy4f0d9mq>Admit cards</span>");
                __builder.OpenElement(60, "strong");
                __builder.AddAttribute(61, "b-ivy4f0d9mq");
                // Shows the count of issued admit cards, under the caption for eligible students.
                __builder.AddContent(62, summary?.AdmitCardsIssued ?? 0);
                __builder.CloseElement();
                __builder.AddMarkupContent(63, "<small b-ivy4f0d9mq>Eligible students</small>");
                __builder.CloseElement();
                __builder.AddMarkupContent(64, "\n            ");
                __builder.OpenElement(65, "article");
                __builder.AddAttribute(66, "b-ivy4f0d9mq");
                __builder.AddMarkupContent(67, "<span b-ivy4f0d9mq>Pass rate</span>");
                __builder.OpenElement(68, "strong");
                __builder.AddAttribute(69, "b-ivy4f0d9mq");
                // The pass rate falls back to the decimal 0m so the value keeps the summary
                // property's numeric type, and the percent sign is added as separate content; with
                // no summary the card reads 0 followed by %.
                __builder.AddContent(70, summary?.PassPercent ?? 0m);
                __builder.AddContent(71, "%");
                __builder.CloseElement();
                __builder.AddMarkupContent(72, "<small b-ivy4f0d9mq>Published results</small>");
                __builder.CloseElement();
                __builder.CloseElement();
                // The workspace section is built only in the loaded branch, so the links to the
                // exam sub-pages are hidden from users who are signed out or denied.
                __builder.OpenElement(73, "section");
                __builder.AddAttribute(74, "class", "workspace-section");
                __builder.AddAttribute(75, "b-ivy4f0d9mq");
                __builder.AddMarkupContent(76, "<header class=\"section-head\" b-ivy4f0d9mq><div b-ivy4f0d9mq><span b-ivy4f0d9mq>Workspaces</span><h2 b-ivy4f0d9mq>Run the examination cycle</h2></div>\n                <p b-ivy4f0d9mq>Each workspace follows the controller and teacher workflow defined for the examination cycle.</p></header>\n            ");
                __builder.OpenElement(77, "div");
                __builder.AddAttribute(78, "class", "workspace-grid");
                __builder.AddAttribute(79, "b-ivy4f0d9mq");
                // Each workspace link pairs a distinct CSS modifier class with an icon, a title, a
                // description and a trailing arrow icon; the modifier class is the only per-link
                // styling hook here.
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(80);
                __builder.AddComponentParameter(81, "class", "workspace-link setup");
                __builder.AddComponentParameter(82, "href", "/exams/entry");
                __builder.AddAttribute(83, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(84, "<i class=\"bi bi-sliders\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(85, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Exam setup</strong><small b-ivy4f0d9mq>Create terms and foundational exam settings.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(86, "\n                ");
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(87);
                __builder.AddComponentParameter(88, "class", "workspace-link grading");
                __builder.AddComponentParameter(89, "href", "/exams/grading");
                __builder.AddAttribute(90, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(91, "<i class=\"bi bi-percent\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(92, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Marks grading</strong><small b-ivy4f0d9mq>Set pass and fail bands used when converting percentages to grades.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(93, "\n                ");
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(94);
                __builder.AddComponentParameter(95, "class", "workspace-link schedule");
                __builder.AddComponentParameter(96, "href", "/exams/manage/schedule");
                __builder.AddAttribute(97, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(98, "<i class=\"bi bi-calendar3\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(99, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Datesheet</strong><small b-ivy4f0d9mq>Schedule subjects with section and teacher clash validation.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(100, "\n                ");
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(101);
                __builder.AddComponentParameter(102, "class", "workspace-link halls");
                __builder.AddComponentParameter(103, "href", "/exams/manage/seating");
                __builder.AddAttribute(104, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(105, "<i class=\"bi bi-grid-3x3-gap\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(106, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Halls and seating</strong><small b-ivy4f0d9mq>Configure capacities, allocate rooms, and generate seat numbers.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(107, "\n                ");
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(108);
                __builder.AddComponentParameter(109, "class", "workspace-link cards");
                __builder.AddComponentParameter(110, "href", "/exams/manage/admit-cards");
                __builder.AddAttribute(111, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(112, "<i class=\"bi bi-person-vcard\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(113, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Admit cards</strong><small b-ivy4f0d9mq>Check attendance and fees before issuing printable cards.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(114, "\n                ");
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(115);
                __builder.AddComponentParameter(116, "class", "workspace-link marks");
                __builder.AddComponentParameter(117, "href", "/exams/manage/marks");
                __builder.AddAttribute(118, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(119, "<i class=\"bi bi-table\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(120, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Marks entry</strong><small b-ivy4f0d9mq>Enter or import scores, validate limits, and lock submissions.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(121, "\n                ");
                // This link and the result-cards link below share the same results modifier class,
                // so they are styled alike although they point to different routes.
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(122);
                __builder.AddComponentParameter(123, "class", "workspace-link results");
                __builder.AddComponentParameter(124, "href", "/exams/manage/results");
                __builder.AddAttribute(125, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(126, "<i class=\"bi bi-bar-chart-line\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(127, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Results and analytics</strong><small b-ivy4f0d9mq>Approve outcomes, generate report cards, and review pass ratios.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(128, "\n                ");
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(129);
                __builder.AddComponentParameter(130, "class", "workspace-link results");
                __builder.AddComponentParameter(131, "href", "/exams/result-cards");
                __builder.AddAttribute(132, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(133, "<i class=\"bi bi-printer\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(134, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Result cards</strong><small b-ivy4f0d9mq>Filter, preview, and print complete student result cards.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.AddMarkupContent(135, "\n                ");
                __builder.OpenComponent<global::Microsoft.AspNetCore.Components.Routing.NavLink>(136);
                __builder.AddComponentParameter(137, "class", "workspace-link reports");
                __builder.AddComponentParameter(138, "href", "/exams/reports");
                __builder.AddAttribute(139, "ChildContent", (global::Microsoft.AspNetCore.Components.RenderFragment)((__builder2) => {
                    __builder2.AddMarkupContent(140, "<i class=\"bi bi-file-earmark-bar-graph\" aria-hidden=\"true\" b-ivy4f0d9mq></i>");
                    __builder2.AddMarkupContent(141, "<span b-ivy4f0d9mq><strong b-ivy4f0d9mq>Exam reports</strong><small b-ivy4f0d9mq>Run operational, workflow, performance, eligibility, seating, and trend reports.</small></span><i class=\"bi bi-arrow-right\" b-ivy4f0d9mq></i>");
                }
                ));
                __builder.CloseComponent();
                __builder.CloseElement();
                __builder.CloseElement();
            }
            // Closes the outer exam-dashboard div opened before the header, so every branch above
            // renders inside the same container.
            __builder.CloseElement();
        }
        #pragma warning restore 1998
#nullable enable
        /// <summary>
        /// Re-read on every render from the API client, so the page reflects whatever sign-in state
        /// InitializeAsync leaves behind.
        /// </summary>
        private bool IsReady => ApiClient.IsAuthenticated;
        /// <summary>
        /// Passes the session's roles, or null when there is no session, to the shared route access
        /// matrix using the same path this page is routed on.
        /// </summary>
        private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/exams", ApiClient.Session?.Roles);

        /// <summary>
        /// Loading is done here rather than in an initialization hook because Blazor does not call
        /// OnAfterRenderAsync during server prerendering, so the API client is initialized and the
        /// summary fetched only once the component is rendering interactively.
        /// </summary>
        protected override async Task OnAfterRenderAsync(bool firstRender)
        {
            // Later renders, including the one triggered by StateHasChanged below, return straight
            // away, so the summary is fetched at most once per instance.
            if (!firstRender || initialized)
            {
                return;
            }

            // Set before the first await, so a render that starts while the client is still
            // initializing cannot start the sequence a second time.
            initialized = true;
            // Initialization must finish before IsReady and HasAccess are checked, because both
            // read the client's authentication state and session.
            await ApiClient.InitializeAsync();
            // The summary is requested only when the user is signed in and allowed in, so a denied
            // or signed-out user causes no dashboard request and summary remains null.
            if (IsReady && HasAccess)
            {
                summary = await ApiClient.GetExamDashboardAsync();
            }

            // Cleared whether or not a fetch happened; for signed-out or denied users it has no
            // visible effect, because those branches are checked before the loading flag.
            isLoading = false;
            // Needed because changes made in OnAfterRenderAsync do not trigger a re-render on
            // their own; without it the spinner would stay until some other event caused a render.
            StateHasChanged();
        }

        /// <summary>
        /// Supplied by dependency injection before any lifecycle method runs; the default!
        /// initializer only silences the nullable warning for a property the framework assigns.
        /// </summary>
        [global::Microsoft.AspNetCore.Components.InjectAttribute]
        private BelbeTroApiClient ApiClient { get; set; } = default!;

        /// <summary>
        /// Starts true so a signed-in user with access sees the spinner until the first load
        /// finishes; nothing sets it back to true, so the page does not reload the summary on its
        /// own.
        /// </summary>
        private bool isLoading = true;
    }
}
#pragma warning restore 1591
