/*
 * Renders the Communication Portal page at /communication by building its render tree by hand
 * instead of from markup. The page always shows a header and the module tabs. Below them it shows
 * one of three things: a sign-in notice, a no-access notice, or a summary panel with a grid of
 * module links. Access is decided from the API client's session roles and permissions through
 * RoleAccessMatrix, and the same check also filters the modules and shows the access-management
 * link. The session is initialized after the first render, and the page then re-renders.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/communication")]
public class CommunicationPortal : ComponentBase
{
    /// <summary>
    /// Scoped-CSS attribute added to every element this class opens. The same literal is also
    /// written inside the markup strings, so a change here must be made there too.
    /// </summary>
    private const string Scope = "b-60e4j09me8";

    [Inject] private BelbeTroApiClient ApiClient { get; set; } = null!;

    private bool initialized;
    /// <summary>
    /// Re-evaluated on every read. When there is no session, null roles and permissions are passed
    /// to the matrix.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/communication", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    private bool CanManageAccess => RoleAccessMatrix.CanAccessRoute("/security/access-allocation", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    /// <summary>
    /// Lazy query that runs the route check again each time it is enumerated. A render enumerates
    /// it twice, once for the count and once for the links, so both always come from the same
    /// filter.
    /// </summary>
    private IEnumerable<PortalModule> VisibleModules => Modules.Where(module => RoleAccessMatrix.CanAccessRoute(module.Route, ApiClient.Session?.Roles, ApiClient.Session?.Permissions));

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Communication Portal")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n\n");

        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "communication-portal");
        // Sequence numbers 7 to 15 are used by RenderHeader, so the numbering continues across
        // helper methods and stays unique and stable for diffing.
        builder.AddAttribute(6, Scope);
        RenderHeader(builder);
        builder.AddMarkupContent(16, "\n\n    ");
        builder.OpenComponent<CommunicationModuleTabs>(17);
        builder.CloseComponent();

        // Authentication is checked before access, so a signed-out user sees the sign-in notice
        // rather than the no-access notice.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(18, "<section class=\"portal-state\" b-60e4j09me8>Sign in from the dashboard to use the Communication Portal.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(19, "<section class=\"portal-state\" b-60e4j09me8>You do not have access to the Communication Portal.</section>");
        }
        else
        {
            RenderSummary(builder);
            RenderModules(builder);
        }

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(7, "header");
        builder.AddAttribute(8, "class", "portal-head");
        builder.AddAttribute(9, Scope);
        builder.AddMarkupContent(10, "<div b-60e4j09me8><div class=\"eyebrow\" b-60e4j09me8>Communication component</div>\n            <h1 b-60e4j09me8>Communication Portal</h1></div>");
        // The header links to access management only when the session could open that route
        // itself.
        if (CanManageAccess)
        {
            builder.OpenComponent<NavLink>(11);
            builder.AddComponentParameter(12, "class", "access-link");
            builder.AddComponentParameter(13, "href", "/security/access-allocation");
            builder.AddAttribute(14, "ChildContent", (RenderFragment)(link =>
                link.AddMarkupContent(15, "<i class=\"bi bi-shield-lock\" aria-hidden=\"true\" b-60e4j09me8></i> Access Management")));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }

    private void RenderSummary(RenderTreeBuilder builder)
    {
        builder.OpenElement(20, "section");
        builder.AddAttribute(21, "class", "metric-grid");
        builder.AddAttribute(22, "aria-label", "Communication component summary");
        builder.AddAttribute(23, Scope);

        builder.OpenElement(24, "article");
        builder.AddAttribute(25, Scope);
        builder.AddMarkupContent(26, "<span b-60e4j09me8>Modules</span>");
        builder.OpenElement(27, "strong");
        builder.AddAttribute(28, Scope);
        // This count always equals the number of links RenderModules emits for the same session
        // state.
        builder.AddContent(29, VisibleModules.Count());
        builder.CloseElement();
        builder.AddMarkupContent(30, "<small b-60e4j09me8>Available communication modules</small>");
        builder.CloseElement();

        builder.AddMarkupContent(31, "\n            ");
        // These three cards are fixed markup and do not depend on the session or the module list.
        builder.AddMarkupContent(32, "<article b-60e4j09me8><span b-60e4j09me8>Audience types</span><strong b-60e4j09me8>4</strong><small b-60e4j09me8>Students, parents, teachers, staff</small></article>\n            ");
        builder.AddMarkupContent(33, "<article b-60e4j09me8><span b-60e4j09me8>Channels</span><strong b-60e4j09me8>3</strong><small b-60e4j09me8>SMS, email, and WhatsApp</small></article>\n            ");
        builder.AddMarkupContent(34, "<article b-60e4j09me8><span b-60e4j09me8>Access</span><strong b-60e4j09me8>Central</strong><small b-60e4j09me8>Role and direct permission grants</small></article>");
        builder.CloseElement();
    }

    private void RenderModules(RenderTreeBuilder builder)
    {
        builder.OpenElement(35, "section");
        builder.AddAttribute(36, "class", "module-section");
        builder.AddAttribute(37, Scope);
        builder.AddMarkupContent(38, "<div class=\"section-head\" b-60e4j09me8><div b-60e4j09me8><span b-60e4j09me8>Modules</span><h2 b-60e4j09me8>Choose a communication module</h2></div>\n                <p b-60e4j09me8>Each module links only to workflows that are ready to use.</p></div>\n            ");

        builder.OpenElement(39, "div");
        builder.AddAttribute(40, "class", "module-grid");
        builder.AddAttribute(41, "aria-label", "Communication Portal modules");
        builder.AddAttribute(42, Scope);
        // Every iteration reuses sequence numbers 43 to 46, which is how Blazor expects repeated
        // content inside a loop to be numbered.
        foreach (var module in VisibleModules)
        {
            builder.OpenComponent<NavLink>(43);
            builder.AddComponentParameter(44, "class", "module-link " + module.Style);
            builder.AddComponentParameter(45, "href", module.Route);
            // The lambda captures the loop variable. In C# a foreach gives each iteration its own
            // variable, so each link renders its own module.
            builder.AddAttribute(46, "ChildContent", (RenderFragment)(link => RenderModuleContent(link, module)));
            builder.CloseComponent();
        }
        builder.CloseElement();

        builder.CloseElement();
    }

    /// <summary>
    /// Static, so it reads only the module passed in and the Scope constant.
    /// </summary>
    private static void RenderModuleContent(RenderTreeBuilder link, PortalModule module)
    {
        link.OpenElement(47, "i");
        link.AddAttribute(48, "class", "bi " + module.Icon);
        link.AddAttribute(49, "aria-hidden", "true");
        link.AddAttribute(50, Scope);
        link.CloseElement();
        link.AddMarkupContent(51, "\n                        ");

        link.OpenElement(52, "span");
        link.AddAttribute(53, Scope);
        link.OpenElement(54, "strong");
        link.AddAttribute(55, Scope);
        link.AddContent(56, module.Title);
        link.CloseElement();
        link.OpenElement(57, "small");
        link.AddAttribute(58, Scope);
        link.AddContent(59, module.Description);
        link.CloseElement();
        link.CloseElement();

        link.AddMarkupContent(60, "\n                        <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-60e4j09me8></i>");
    }

    /// <summary>
    /// The first render uses whatever session state the client has before initialization. The flag
    /// makes sure InitializeAsync runs only once per component instance. StateHasChanged then
    /// re-renders with the initialized session; without it the page would keep its first-render
    /// content until something else triggered a render.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized) return;
        initialized = true;
        await ApiClient.InitializeAsync();
        StateHasChanged();
    }

    /// <summary>
    /// Array order is display order. Each entry appears only if its Route passes the session's
    /// access check, and that Route is also used as the link target.
    /// </summary>
    private static readonly PortalModule[] Modules =
    [
        new("/communication/broadcasts", "Broadcast Management", "Create, schedule, approve, and track result card, fee challan, email, and WhatsApp broadcasts.", "bi-send", "broadcast"),
        new("/study", "Study Material Management", "Upload and publish learning notices and materials to assigned classes and students.", "bi-book", "materials"),
        new("/communication/assignments", "Assignment & Homework", "Create, publish, edit, and manage class assignments and due dates.", "bi-journal-check", "assignments"),
        new("/notices", "News & Notice Board", "Create, approve, schedule, and acknowledge targeted school announcements.", "bi-megaphone", "notices"),
        new("/communication/messages", "Recipient Groups", "Maintain reusable student, parent, teacher, staff, and custom-contact groups.", "bi-people", "messages"),
        new("/communication/reports", "Communication Reports", "Analyze workflow, delivery, channel performance, audience reach, notices, and conversations.", "bi-bar-chart-line", "reports")
    ];

    /// <summary>
    /// Icon is appended after the "bi " class, and Style is appended after "module-link ", so both
    /// are expected to be CSS class names.
    /// </summary>
    private sealed record PortalModule(string Route, string Title, string Description, string Icon, string Style);
}
