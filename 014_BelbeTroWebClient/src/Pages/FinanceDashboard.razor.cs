/*
 * Renders the finance dashboard page as a hand-built render tree: a title, header and module tabs,
 * then exactly one state (sign-in prompt, no-access notice, loading message, or summary metrics
 * with workspace link groups). Data is loaded once after the first render: OnAfterRenderAsync
 * initializes the API client, fetches the summary only for an authenticated user with access, then
 * clears isLoading and asks for a rerender. Every permission property rereads the current session
 * through RoleAccessMatrix on each render. Sequence numbers are assigned in fixed blocks so the
 * helper methods can add offsets to a base without colliding.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace BelbeTro.Web.Client.Pages;

[Route("/finance")]
public class FinanceDashboard : ComponentBase
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    /// <summary>
    /// Set before the first await so a later render that runs while loading is still in progress
    /// cannot start a second load.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// Starts true so a signed-in user with access sees the loading message until
    /// OnAfterRenderAsync finishes. It is cleared even when no fetch happens.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Stays null when the fetch is skipped. If it is null once loading has ended, the page shows
    /// only the header and tabs.
    /// </summary>
    private FinanceDashboardResponse? summary;

    /// <summary>
    /// When Session is null, both arguments are null and RoleAccessMatrix decides the outcome.
    /// </summary>
    private bool HasAccess =>
        RoleAccessMatrix.CanAccessRoute("/finance", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private bool CanUseFees =>
        RoleAccessMatrix.CanAccessRoute("/fees", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private bool CanUseAccounting =>
        RoleAccessMatrix.CanAccessRoute("/finance/accounting", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private bool CanUsePeriods =>
        RoleAccessMatrix.CanAccessRoute("/finance/accounting/periods", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private bool CanManagePostingProfiles =>
        RoleAccessMatrix.CanAccessRoute("/finance/accounting/posting-profiles", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private bool CanUseExpenses =>
        RoleAccessMatrix.CanAccessRoute("/finance/expenses", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private bool CanUsePayroll =>
        RoleAccessMatrix.CanAccessRoute("/finance/payroll", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private bool CanSetupPayroll =>
        RoleAccessMatrix.CanAccessRoute("/finance/payroll/setup", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    private bool CanUseAccess =>
        RoleAccessMatrix.CanAccessRoute("/finance/access", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// Grants approval for any permission starting with "Finance.Approval." in any letter case, so
    /// "finance.approval.expense" counts. The comparison with true turns a null permission list
    /// into false. SuperAdmin is allowed regardless of permissions.
    /// </summary>
    private bool CanApprove =>
        ApiClient.Session?.Permissions?.Any(permission => permission.StartsWith("Finance.Approval.", StringComparison.OrdinalIgnoreCase)) == true ||
        RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"]);

    /// <summary>
    /// Either the View or the Manage policy permission is enough to show the policies link.
    /// </summary>
    private bool CanManagePolicies =>
        RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"]) ||
        RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, ["Finance.ApprovalPolicy.View", "Finance.ApprovalPolicy.Manage"]);

    private bool CanManageUsers =>
        RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, ["SuperAdmin"]);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The title text uses sequence 2 inside its own child fragment, so its numbering does not
        // clash with the outer tree.
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Finance Dashboard")));
        builder.CloseComponent();

        builder.OpenElement(4, "main");
        builder.AddAttribute(5, "class", "finance-page");
        builder.AddMarkupContent(6, "<header class=\"finance-head\"><div><span>Finance</span><h1>Finance Dashboard</h1></div></header>");
        builder.OpenComponent<FinanceModuleTabs>(7);
        builder.CloseComponent();

        // Order matters: authentication is checked before access, and access before loading. An
        // unauthenticated user never sees the loading message even though isLoading starts true.
        if (!ApiClient.IsAuthenticated)
        {
            builder.AddMarkupContent(8, "<section class=\"finance-state\">Sign in from Home to use Finance.</section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(9, "<section class=\"finance-state\">You do not have access to Finance.</section>");
        }
        else if (isLoading)
        {
            builder.AddMarkupContent(10, "<section class=\"finance-state\">Loading finance position...</section>");
        }
        else if (summary is not null)
        {
            builder.OpenElement(11, "section");
            builder.AddAttribute(12, "class", "finance-metrics");
            builder.AddAttribute(13, "aria-label", "Finance summary");
            // AddMetric uses five slots (sequence through sequence+4), so the bases step by 6: 14,
            // 20, 26, 32, 38. The last one uses 38–42, which stays below the 44 used next.
            AddMetric(builder, 14, "Campuses in scope", summary.AccessibleCampuses, "Central access assignments");
            AddMetric(builder, 20, "Outstanding receivables", Money(summary.OutstandingReceivables), "Open student invoices");
            AddMetric(builder, 26, "Expenses this month", Money(summary.CurrentMonthExpenses), "Approved and posted");
            AddMetric(builder, 32, "My pending approvals", summary.PendingApprovals, "Current-stage assignments");
            AddMetric(builder, 38, "Approved this month", summary.ApprovedThisMonth, "Within accessible campuses");
            builder.CloseElement();

            builder.OpenElement(44, "section");
            builder.AddAttribute(45, "class", "finance-link-groups");
            builder.AddAttribute(46, "aria-label", "Finance workspaces");

            // Each group reserves slots base to base+4 for its wrapper. Links start at base+10 and
            // each uses five slots, so 60 occupies 60–64.
            OpenLinkGroup(builder, 50, "bi-speedometer2", "Financial Dashboard", "School-wide financial position and module entry point.");
            AddNavLink(builder, 60, "/finance", "bi-grid-1x2", "Finance Dashboard");
            CloseLinkGroup(builder);

            // A group appears only when its route is accessible. Links inside a group can carry
            // further checks, as with periods and posting profiles below.
            if (CanUseFees)
            {
                OpenLinkGroup(builder, 100, "bi-receipt", "Fee Management", "Billing, collections, structures, and student fee records.");
                AddNavLink(builder, 110, "/fees", "bi-speedometer", "Fees Dashboard");
                AddNavLink(builder, 120, "/fees/entry", "bi-file-earmark-plus", "Fee Entry");
                AddNavLink(builder, 130, "/fees/records", "bi-cash-stack", "Fee Records");
                AddNavLink(builder, 140, "/fees/setup", "bi-sliders", "Fee Structure");
                CloseLinkGroup(builder);
            }

            if (CanUseAccounting)
            {
                OpenLinkGroup(builder, 200, "bi-journal-text", "Accounting", "Accounts, journals, balances, periods, and posting controls.");
                AddNavLink(builder, 210, "/finance/accounting", "bi-speedometer", "Accounting Dashboard");
                AddNavLink(builder, 220, "/finance/accounting/workspace?view=accounts", "bi-diagram-3", "Chart of Accounts");
                AddNavLink(builder, 230, "/finance/accounting/workspace?view=journals", "bi-journal-bookmark", "Journals");
                AddNavLink(builder, 240, "/finance/accounting/workspace?view=trial", "bi-calculator", "Trial Balance");
                AddNavLink(builder, 250, "/finance/accounting/workspace?view=student", "bi-person-lines-fill", "Student Ledger");
                if (CanUsePeriods)
                {
                    AddNavLink(builder, 260, "/finance/accounting/periods", "bi-calendar3", "Accounting Periods");
                }

                if (CanManagePostingProfiles)
                {
                    AddNavLink(builder, 270, "/finance/accounting/posting-profiles", "bi-signpost-split", "Posting Profiles");
                }

                CloseLinkGroup(builder);
            }

            if (CanUseExpenses)
            {
                OpenLinkGroup(builder, 300, "bi-wallet2", "Expense Management", "Submit, approve, and review operational expenditure.");
                AddNavLink(builder, 310, "/finance/expenses", "bi-speedometer", "Expense Dashboard");
                AddNavLink(builder, 320, "/finance/expenses/entry", "bi-wallet2", "Expense Entry");
                AddNavLink(builder, 330, "/finance/expenses/records", "bi-card-list", "Expense Records");
                CloseLinkGroup(builder);
            }

            if (CanUsePayroll)
            {
                OpenLinkGroup(builder, 400, "bi-cash-coin", "Payroll Management", "Calculate staff payroll, resolve exceptions, and route runs for approval.");
                AddNavLink(builder, 410, "/finance/payroll", "bi-speedometer", "Payroll Dashboard");
                AddNavLink(builder, 420, "/finance/payroll/runs", "bi-calculator", "Payroll Runs");
                AddNavLink(builder, 430, "/finance/payroll/records", "bi-list-check", "Payroll Records");
                if (CanSetupPayroll)
                {
                    AddNavLink(builder, 440, "/finance/payroll/setup", "bi-sliders", "Payroll Setup");
                }

                CloseLinkGroup(builder);
            }

            if (CanUseAccess)
            {
                OpenLinkGroup(builder, 500, "bi-shield-lock", "Access Management", "Approvals, policy routing, campus scope, and direct permissions.");
                AddNavLink(builder, 510, "/finance/access", "bi-speedometer", "Access Dashboard");
                if (CanApprove)
                {
                    AddNavLink(builder, 520, "/finance/approvals", "bi-check2-square", "Approval Inbox");
                }

                // Approval History is shown to everyone who can open the Access group, whether or
                // not CanApprove holds.
                AddNavLink(builder, 530, "/finance/approvals/history", "bi-clock-history", "Approval History");
                if (CanManagePolicies)
                {
                    AddNavLink(builder, 540, "/finance/approval-policies", "bi-bezier2", "Approval Policies");
                }

                if (CanManageUsers)
                {
                    // Points outside /finance and is gated by the SuperAdmin role only.
                    AddNavLink(builder, 550, "/security/user-permissions", "bi-people", "User Access");
                }

                CloseLinkGroup(builder);
            }

            // Closes the finance-link-groups section. Every OpenLinkGroup above is matched by a
            // CloseLinkGroup before this line.
            builder.CloseElement();
        }

        // Closes the main element opened at the top, in every state branch.
        builder.CloseElement();
    }

    /// <summary>
    /// The value is an object so that both counts and Money strings can be passed. AddContent
    /// encodes it as text, while label and note are inserted as raw markup, so they must be
    /// markup-ready strings.
    /// </summary>
    private static void AddMetric(RenderTreeBuilder builder, int sequence, string label, object? value, string note)
    {
        builder.OpenElement(sequence, "article");
        builder.AddMarkupContent(sequence + 1, $"<span>{label}</span>");
        builder.OpenElement(sequence + 2, "strong");
        builder.AddContent(sequence + 3, value);
        builder.CloseElement();
        builder.AddMarkupContent(sequence + 4, $"<small>{note}</small>");
        builder.CloseElement();
    }

    /// <summary>
    /// Leaves two elements open (the section and the link-grid div). Each call must be followed by
    /// AddNavLink calls and then exactly one CloseLinkGroup.
    /// </summary>
    private static void OpenLinkGroup(RenderTreeBuilder builder, int sequence, string icon, string title, string description)
    {
        builder.OpenElement(sequence, "section");
        builder.AddAttribute(sequence + 1, "class", "finance-link-group");
        builder.AddMarkupContent(sequence + 2, $"<header><i class=\"bi {icon}\"></i><div><h2>{title}</h2><p>{description}</p></div></header>");
        builder.OpenElement(sequence + 3, "div");
        builder.AddAttribute(sequence + 4, "class", "finance-link-grid");
    }

    private static void CloseLinkGroup(RenderTreeBuilder builder)
    {
        // Closes the finance-link-grid div first and then the finance-link-group section, in the
        // reverse order of OpenLinkGroup.
        builder.CloseElement();
        builder.CloseElement();
    }

    /// <summary>
    /// Uses five slots: the component at sequence, href at +1, ChildContent at +2. The icon and
    /// label use +3 and +4 inside the child fragment.
    /// </summary>
    private static void AddNavLink(RenderTreeBuilder builder, int sequence, string href, string icon, string label)
    {
        builder.OpenComponent<NavLink>(sequence);
        builder.AddComponentParameter(sequence + 1, "href", href);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(sequence + 3, $"<i class=\"bi {icon}\"></i>");
            content.AddMarkupContent(sequence + 4, $"<span>{label}</span>");
        }));
        builder.CloseComponent();
    }

    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // Loading happens only after the first render. This lets the page appear with its initial
        // state before the API calls run.
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        // Must complete before IsAuthenticated and HasAccess are read, because both depend on the
        // client's session.
        await ApiClient.InitializeAsync();
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            // Skipped for users who cannot see the page, so no summary request is made for them.
            summary = await ApiClient.GetFinanceDashboardAsync();
        }

        // Cleared whether or not a fetch ran, so the next render falls through to the summary
        // branch or to nothing.
        isLoading = false;
        // Needed because state changes in OnAfterRenderAsync do not trigger a rerender on their
        // own.
        StateHasChanged();
    }

    /// <summary>
    /// The N2 format follows the current culture. For example, 1234.5 becomes "PKR 1,234.50" under
    /// an English culture.
    /// </summary>
    private static string Money(decimal value) => $"PKR {value:N2}";
}
