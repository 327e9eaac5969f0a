/*
 * Builds the expense dashboard page by writing its render tree by hand. Rendering shows one of
 * four states in turn: a sign-in prompt, a no-access notice, a loading message, or the summary
 * metrics with links to the expense workspaces. Data loads once, after the first render: the API
 * client is initialized, the dashboard summary is fetched only when the session is authenticated
 * and allowed on this route, and then the loading flag is cleared and a re-render is requested.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/finance/expenses")]
public class FinanceExpenseDashboard : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Set on the first pass through OnAfterRenderAsync so that the load sequence runs only once.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Starts true so that an authorized visitor sees the loading message until OnAfterRenderAsync
    /// clears it.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Stays null until the fetch completes, and also when it is skipped; RenderSummary then shows
    /// zeros.
    /// </summary>
    private FinanceDashboardResponse? summary;

    /// <summary>
    /// Evaluated on every read against the current session. A null session passes null roles and
    /// permissions to the access check.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/finance/expenses", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Expense Management")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "finance-page");
        builder.AddMarkupContent(6, "<header class=\"finance-head\"><div><span>Finance</span><h1>Expense Management</h1></div></header>\n    ");
        builder.OpenComponent<FinanceModuleTabs>(7);
        builder.CloseComponent();

        // Only the first matching branch renders, so a signed-out visitor sees the sign-in message
        // even while isLoading is still true.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(8, "<section class=\"finance-state\">Sign in from Home to use Expense Management.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(9, "<section class=\"finance-state\">You do not have access to Expense Management.</section>");
        }
        else if (isLoading)
        {
            builder.AddMarkupContent(10, "<section class=\"finance-state\">Loading expense position...</section>");
        }
        else
        {
            // Each helper opens its own region at 11 or 12, so their inner sequence numbers can
            // restart at 0 without clashing with this method's numbers.
            RenderSummary(builder, 11);
            RenderWorkspaces(builder, 12);
        }

        builder.CloseElement();
    }

    private void RenderSummary(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "finance-metrics finance-metrics-compact");
        builder.AddAttribute(2, "aria-label", "Expense summary");
        // A null summary falls back to zero here, which formats as "PKR 0.00".
        RenderMetric(builder, 3, "Expenses this month", Money(summary?.CurrentMonthExpenses ?? decimal.Zero), "Approved and posted");
        builder.AddMarkupContent(4, "\n            ");
        RenderMetric(builder, 5, "Pending approvals", summary?.PendingApprovals ?? 0, "Within your campus scope");
        builder.AddMarkupContent(6, "\n            ");
        RenderMetric(builder, 7, "Approved this month", summary?.ApprovedThisMonth ?? 0, "Completed finance requests");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderMetric(RenderTreeBuilder builder, int sequence, string label, object value, string note)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "article");
        builder.AddMarkupContent(1, $"<span>{label}</span>");
        builder.OpenElement(2, "strong");
        // The value is typed as object so that both the formatted money string and the integer
        // counts can pass through one helper.
        builder.AddContent(3, value);
        builder.CloseElement();
        builder.AddMarkupContent(4, $"<small>{note}</small>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderWorkspaces(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "finance-workspaces");
        RenderWorkspaceLink(builder, 2, "/finance/expenses/entry", "bi bi-wallet2", "Expense Entry", "Prepare an operational expense and submit it for approval.");
        builder.AddMarkupContent(3, "\n            ");
        RenderWorkspaceLink(builder, 4, "/finance/expenses/records", "bi bi-card-list", "Expense Records", "Review approved expenses and their accounting journals.");
        builder.AddMarkupContent(5, "\n            ");
        RenderWorkspaceLink(builder, 6, "/finance/expenses/reports", "bi bi-file-earmark-bar-graph", "Expense Reports", "Run registers, approval flow, posting controls, compliance reviews, and management analysis.");
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static void RenderWorkspaceLink(RenderTreeBuilder builder, int sequence, string href, string iconClass, string title, string description)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<NavLink>(0);
        builder.AddComponentParameter(1, "href", href);
        // The NavLink's child content is the icon followed by the title and description block.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(3, $"<i class=\"{iconClass}\"></i>");
            content.AddMarkupContent(4, $"<span><strong>{title}</strong><small>{description}</small></span>");
        }));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Returns on every render except the first, and the flag also blocks any repeat run.
        if (!firstRender || initialized)
        {
            return;
        }

        // Set before the first await, so a call that arrives while loading is in progress returns
        // early.
        initialized = true;
        await ApiClient.InitializeAsync();
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            summary = await ApiClient.GetFinanceDashboardAsync();
        }

        // Cleared even when no fetch ran. StateHasChanged is required because Blazor does not
        // re-render after OnAfterRenderAsync on its own.
        isLoading = false;
        StateHasChanged();
    }

    /// <summary>
    /// N2 uses the current culture with two decimals; for example, 1234.5 becomes "PKR 1,234.50"
    /// under en-US.
    /// </summary>
    private static string Money(decimal value) => $"PKR {value:N2}";
}
