/*
 * Renders a routed Blazor page with a finance access summary and links to related workspaces,
 * shown according to the signed-in session's roles and permissions. The render tree is built by
 * hand, and the helper methods wrap each metric or link in a region so their inner sequence
 * numbers can restart at zero. Data loads only after the first render: OnAfterRenderAsync
 * initializes the API client, fetches the dashboard summary if the user is authenticated and has
 * access, then clears the loading flag and asks for a re-render. Until then the page shows a
 * sign-in, no-access or loading message.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/finance/access")]
public class FinanceAccessDashboard : ComponentBase
{
    /// <summary>
    /// Set before the first await so the load sequence runs at most once for this component
    /// instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Stays null when the user is not authenticated or lacks access; the metrics then show 0.
    /// </summary>
    private FinanceDashboardResponse? summary;
    /// <summary>
    /// Starts true so the first render shows the loading message before OnAfterRenderAsync has
    /// fetched anything.
    /// </summary>
    private bool isLoading = true;

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Read from the current session on every access; a null session passes null roles and
    /// permissions to the matrix check.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/finance/access", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    /// <summary>
    /// True for SuperAdmin or any permission beginning with "Finance.Approval." in any case, so
    /// "finance.approval.stage1" qualifies but "Finance.ApprovalPolicy.View" does not; the == true
    /// comparison turns a null permission list into false.
    /// </summary>
    private bool CanApprove => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"])
        || ApiClient.Session?.Permissions?.Any(permission => permission.StartsWith("Finance.Approval.", StringComparison.OrdinalIgnoreCase)) == true;

    private bool CanManagePolicies => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"])
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.ApprovalPolicy.View", "Finance.ApprovalPolicy.Manage");

    /// <summary>
    /// Only SuperAdmin sees the four security workspace links rendered below.
    /// </summary>
    private bool CanManageUsers => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"]);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Access Management")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "finance-page");
        builder.AddMarkupContent(6, "<header class=\"finance-head\"><div><span>Finance</span><h1>Access Management</h1></div></header>\n    ");
        builder.OpenComponent<FinanceModuleTabs>(7);
        builder.CloseComponent();

        // The checks run in this order, so an unauthenticated visitor gets the sign-in prompt even
        // while isLoading is still true.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(8, "<section class=\"finance-state\">Sign in from Home to use Access Management.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(9, "<section class=\"finance-state\">You do not have access to Access Management.</section>");
        }
        else if (isLoading)
        {
            builder.AddMarkupContent(10, "<section class=\"finance-state\">Loading access and approval position...</section>");
        }
        else
        {
            builder.OpenElement(11, "section");
            builder.AddAttribute(12, "class", "finance-metrics finance-metrics-compact");
            builder.AddAttribute(13, "aria-label", "Access management summary");
            // Each metric falls back to 0 when summary is null.
            RenderMetric(builder, 14, "Campuses in scope", summary?.AccessibleCampuses ?? 0, "Central access assignments");
            builder.AddMarkupContent(15, "\n            ");
            RenderMetric(builder, 16, "My pending approvals", summary?.PendingApprovals ?? 0, "Current-stage assignments");
            builder.AddMarkupContent(17, "\n            ");
            RenderMetric(builder, 18, "Approved this month", summary?.ApprovedThisMonth ?? 0, "Within accessible campuses");
            builder.CloseElement();

            builder.OpenElement(19, "section");
            builder.AddAttribute(20, "class", "finance-workspaces");
            if (CanApprove)
            {
                RenderWorkspaceLink(builder, 21, "/finance/approvals", "bi-check2-square", "Approval Inbox",
                    "Decide finance requests assigned by permission and campus.");
            }

            // Unlike the other links, history is shown to anyone who passed the HasAccess check.
            RenderWorkspaceLink(builder, 22, "/finance/approvals/history", "bi-clock-history", "Approval History",
                "Trace submitted requests, stages, and decisions.");

            if (CanManagePolicies)
            {
                RenderWorkspaceLink(builder, 23, "/finance/approval-policies", "bi-bezier2", "Approval Policies",
                    "Configure amount, campus, stage, and permission routing.");
            }

            if (CanManageUsers)
            {
                RenderWorkspaceLink(builder, 24, "/security/role-management", "bi-shield-lock", "Role Management",
                    "Create roles and grant form actions by Component → Module → Form.");
                builder.AddMarkupContent(25, "\n                ");
                RenderWorkspaceLink(builder, 26, "/security/identity-setup", "bi-person-plus", "User Setup",
                    "Create users and assign role membership.");
                builder.AddMarkupContent(27, "\n                ");
                RenderWorkspaceLink(builder, 28, "/security/user-permissions", "bi-people", "User Access",
                    "Assign direct permissions and campus scope through Central Access Management.");
                builder.AddMarkupContent(29, "\n                ");
                RenderWorkspaceLink(builder, 30, "/security/access-allocation", "bi-ui-checks-grid", "Access Allocation",
                    "Allocate module functionality to roles in a searchable permission matrix.");
            }

            builder.CloseElement();
        }

        builder.CloseElement();
    }

    /// <summary>
    /// The region gives this helper its own sequence space, so its fixed numbers 0–6 can be reused
    /// on each call; callers pass distinct outer numbers such as 14, 16 and 18.
    /// </summary>
    private static void RenderMetric(RenderTreeBuilder builder, int sequence, string label, object value, string note)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "article");
        builder.OpenElement(1, "span");
        builder.AddContent(2, label);
        builder.CloseElement();
        builder.OpenElement(3, "strong");
        builder.AddContent(4, value);
        builder.CloseElement();
        builder.OpenElement(5, "small");
        builder.AddContent(6, note);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Uses the same region pattern as RenderMetric; the icon is prefixed with "bi ", so
    /// "bi-clock-history" becomes the class "bi bi-clock-history".
    /// </summary>
    private static void RenderWorkspaceLink(RenderTreeBuilder builder, int sequence, string href, string icon, string title, string description)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<NavLink>(0);
        builder.AddComponentParameter(1, "href", href);
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.OpenElement(3, "i");
            content.AddAttribute(4, "class", $"bi {icon}");
            content.CloseElement();
            content.OpenElement(5, "span");
            content.OpenElement(6, "strong");
            content.AddContent(7, title);
            content.CloseElement();
            content.OpenElement(8, "small");
            content.AddContent(9, description);
            content.CloseElement();
            content.CloseElement();
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Later renders, including the one triggered by StateHasChanged below, return here without
        // reloading.
        if (!firstRender || initialized) return;

        initialized = true;
        // Must finish before IsAuthenticated and HasAccess are read, because both depend on the
        // session state this call sets up.
        await ApiClient.InitializeAsync();
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            summary = await ApiClient.GetFinanceDashboardAsync();
        }

        isLoading = false;
        // Needed because changing fields inside OnAfterRenderAsync does not cause a re-render by
        // itself; without it the page would stay on the loading message.
        StateHasChanged();
    }
}
