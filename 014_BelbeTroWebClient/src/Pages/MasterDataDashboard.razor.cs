/*
 * Shows the master data hub: a header, the module tabs and, for a signed-in user whose roles allow
 * the route, one link card per catalog table. Auth and access are checked each render from the API
 * client's current session. The first render can come before the client has loaded its session, so
 * OnAfterRenderAsync initializes the client once and then re-renders. That second render is what
 * can turn the sign-in notice into the link grid.
 */
using System.Threading.Tasks;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/master-data")]
public class MasterDataDashboard : ComponentBase
{
    private bool initialized;

    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Recomputed on every render. When there is no session, null roles are passed to the matrix.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/master-data", ApiClient.Session?.Roles);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Master Data Dashboard")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "module-dashboard");

        builder.OpenElement(5, "header");
        builder.AddAttribute(6, "class", "dashboard-head");
        builder.AddMarkupContent(7, "<div><div class=\"eyebrow\">Administration</div><h1>Master Data</h1><p>Maintain the shared academic, staffing, and inventory records used across BelbeTros365. Each overview supports Excel format download and validated bulk upload.</p></div>");
        builder.OpenComponent<NavLink>(8);
        builder.AddComponentParameter(9, "class", "hub-link page-action");
        builder.AddComponentParameter(10, "href", "/app");
        builder.AddAttribute(11, "ChildContent", (RenderFragment)(linkBuilder =>
            linkBuilder.AddMarkupContent(12, "<i class=\"bi bi-house-door\" aria-hidden=\"true\"></i> Back to hub")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.OpenComponent<MasterDataModuleTabs>(13);
        builder.CloseComponent();

        // Unauthenticated users see the sign-in notice before any role check. Authenticated users
        // without the route see the no-access notice.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(14, "<section class=\"status-panel\">Sign in from the dashboard to manage master data.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(15, "<section class=\"status-panel\">You do not have access to Master Data.</section>");
        }
        else
        {
            builder.OpenElement(16, "section");
            builder.AddAttribute(17, "class", "module-grid");
            builder.AddAttribute(18, "aria-label", "Master Data pages");
            // Each table's Key forms its /master-data/{key} link, and its Title and Description
            // fill the card.
            foreach (var table in MasterDataCatalog.Tables)
            {
                builder.OpenComponent<NavLink>(19);
                builder.AddComponentParameter(20, "class", "module-link");
                builder.AddComponentParameter(21, "href", $"/master-data/{table.Key}");
                builder.AddAttribute(22, "ChildContent", (RenderFragment)(linkBuilder =>
                {
                    linkBuilder.AddMarkupContent(23, "<i class=\"bi bi-database\" aria-hidden=\"true\"></i>");
                    linkBuilder.OpenElement(24, "span");
                    linkBuilder.OpenElement(25, "strong");
                    linkBuilder.AddContent(26, table.Title);
                    linkBuilder.CloseElement();
                    linkBuilder.OpenElement(27, "small");
                    linkBuilder.AddContent(28, table.Description);
                    linkBuilder.CloseElement();
                    linkBuilder.CloseElement();
                    linkBuilder.AddMarkupContent(29, "<i class=\"bi bi-arrow-right\" aria-hidden=\"true\"></i>");
                }));
                builder.CloseComponent();
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The initialized flag and firstRender both guard this, so InitializeAsync is called at
        // most once per instance.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        await ApiClient.InitializeAsync();
        // A manual re-render is needed because state loaded after the first render would not show
        // on its own.
        StateHasChanged();
    }
}
