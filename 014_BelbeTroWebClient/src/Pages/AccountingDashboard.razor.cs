/*
 * Renders the accounting dashboard page by building its render tree by hand. Depending on state,
 * it shows a sign-in prompt, an access message, a loading spinner, a failure message, or summary
 * metrics followed by workspace links. After the first render it initializes the API client, then
 * loads the chart of accounts, journal entries and a year-to-date trial balance concurrently, and
 * re-renders. The fields initialized, isLoading and loadFailed decide which branch BuildRenderTree
 * shows. Role and permission checks on the session decide whether content appears and which
 * optional links are offered.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/finance/accounting")]
public class AccountingDashboard : ComponentBase
{
    /// <summary>
    /// Added as a valueless attribute on the elements and raw markup this component writes, so that
    /// styles keyed to this attribute match them. That is why every markup string below
    /// interpolates it.
    /// </summary>
    private const string ScopeAttribute = "b-nhj5usjih8";
    private bool initialized;
    /// <summary>
    /// Starts true so that an authenticated user with access sees the spinner, not empty metrics,
    /// until the first load finishes.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Set only when the load throws. The render branches check it after isLoading, so the failure
    /// panel appears once loading has been cleared.
    /// </summary>
    private bool loadFailed;
    private TrialBalanceResponse? trialBalance;
    /// <summary>
    /// Empty until loaded, so the metric counts show 0 rather than failing on null.
    /// </summary>
    private IReadOnlyCollection<ChartOfAccountResponse> accounts = [];
    private IReadOnlyCollection<JournalEntryResponse> journals = [];
    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;
    private bool IsReady => ApiClient.IsAuthenticated;
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/finance/accounting", ApiClient.Session?.Roles);
    /// <summary>
    /// True for the SuperAdmin role, or for either approval-policy permission compared
    /// case-insensitively. The "== true" turns a null result from a missing session or permission
    /// list into false.
    /// </summary>
    private bool CanViewApprovalPolicies => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin")
        || ApiClient.Session?.Permissions?.Any(permission =>
            permission.Equals("Finance.ApprovalPolicy.View", StringComparison.OrdinalIgnoreCase)
            || permission.Equals("Finance.ApprovalPolicy.Manage", StringComparison.OrdinalIgnoreCase)) == true;
    private bool CanViewPeriods => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Accountant")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.Period.View", "Finance.Period.Manage");
    private bool CanManagePostingProfiles => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Accountant")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.PostingProfile.Manage");
    /// <summary>
    /// Balance of the first account whose code is exactly "1200". It is zero when no trial balance
    /// has loaded or no such account exists.
    /// </summary>
    private decimal StudentReceivables => trialBalance?.Accounts
        .FirstOrDefault(account => account.AccountCode == "1200")?.Balance ?? decimal.Zero;
    /// <summary>
    /// Debits minus credits, so 1,500 debits against 1,200 credits gives 300. With no trial balance
    /// both sides are zero, so IsBalanced reads true.
    /// </summary>
    private decimal TrialDifference => (trialBalance?.TotalDebits ?? decimal.Zero)
        - (trialBalance?.TotalCredits ?? decimal.Zero);
    private bool IsBalanced => TrialDifference == decimal.Zero;

    /// <summary>
    /// The page title, outer container, header and finance tabs are always emitted. Only one branch
    /// of the if-chain then adds content.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(0, "Accounting Dashboard")));
        builder.CloseComponent();

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "accounting-dashboard");
        builder.AddAttribute(4, ScopeAttribute);
        RenderHeader(builder, 5);

        builder.OpenComponent<FinanceModuleTabs>(6);
        builder.CloseComponent();

        // The order matters: sign-in is checked before access, access before loading, and loading
        // before failure. A user without access therefore never sees the spinner or an error.
        if (!IsReady)
        {
            RenderStatus(builder, 7, $"<p {ScopeAttribute}>Sign in from Home to use Accounting.</p>");
        }
        else if (!HasAccess)
        {
            RenderStatus(builder, 8, $"<p {ScopeAttribute}>You do not have access to Accounting.</p>");
        }
        else if (isLoading)
        {
            RenderStatus(builder, 9, $"<span class=\"spinner\" {ScopeAttribute}></span><p {ScopeAttribute}>Loading accounting summary...</p>");
        }
        else if (loadFailed)
        {
            RenderStatus(builder, 12, $"<p {ScopeAttribute}>The accounting summary could not be loaded.</p>");
        }
        else
        {
            RenderSummary(builder, 10);
            RenderWorkspaces(builder, 11);
        }

        builder.CloseElement();
    }

    /// <summary>
    /// Wrapped in a region so its sequence numbers can restart at 0 without clashing with the
    /// caller's numbers.
    /// </summary>
    private static void RenderHeader(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "dashboard-head");
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddMarkupContent(3,
            $"<div {ScopeAttribute}><div class=\"eyebrow\" {ScopeAttribute}>Finance</div>\n<h1 {ScopeAttribute}>Accounting Dashboard</h1>\n<p {ScopeAttribute}>Review financial position and open the accounting workspace you need.</p></div>\n");
        builder.OpenComponent<NavLink>(4);
        builder.AddComponentParameter(5, "class", "hub-link page-action");
        builder.AddComponentParameter(6, "href", "/app");
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0,
            $"<i class=\"bi bi-house-door\" aria-hidden=\"true\" {ScopeAttribute}></i> Back to hub")));
        builder.CloseComponent();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The content is inserted as raw markup, not encoded text, so callers pass ready-made HTML
    /// that already carries the scope attribute.
    /// </summary>
    private static void RenderStatus(RenderTreeBuilder builder, int sequence, string content) =>
        builder.AddMarkupContent(sequence, $"<section class=\"status-panel\" {ScopeAttribute}>{content}</section>");

    private void RenderSummary(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "metric-grid");
        builder.AddAttribute(2, "aria-label", "Accounting summary");
        builder.AddAttribute(3, ScopeAttribute);
        // Counts only accounts flagged active. The journal count is however many entries came back
        // from the request capped at 200.
        RenderMetric(builder, 4, null, "Active accounts", accounts.Count(account => account.IsActive), "Chart of accounts");
        RenderMetric(builder, 5, null, "Journal entries", journals.Count, "Latest posted entries");
        RenderMetric(builder, 6, null, "Student receivables", Money(StudentReceivables), "Account 1200 balance");
        // The CSS class switches styling. The value shows the word "Balanced" or the signed
        // difference formatted as money.
        RenderMetric(builder, 7, IsBalanced ? "balanced" : "unbalanced", "Trial balance",
            IsBalanced ? "Balanced" : Money(TrialDifference), "Debits and credits");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The value is typed as object so that both integer counts and formatted strings fit. The
    /// class attribute is skipped entirely when cssClass is null.
    /// </summary>
    private static void RenderMetric(RenderTreeBuilder builder, int sequence, string? cssClass, string label, object value, string note)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "article");
        if (cssClass is not null)
        {
            builder.AddAttribute(1, "class", cssClass);
        }

        builder.AddAttribute(2, ScopeAttribute);
        // Label and note go in as raw markup, while the value below is added as encoded text.
        builder.AddMarkupContent(3, $"<span {ScopeAttribute}>{label}</span>\n");
        builder.OpenElement(4, "strong");
        builder.AddAttribute(5, ScopeAttribute);
        builder.AddContent(6, value);
        builder.CloseElement();
        builder.AddMarkupContent(7, $"\n<small {ScopeAttribute}>{note}</small>");
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Six links are always added. Periods, Posting Profiles and Approval Policies appear only when
    /// the matching role or permission check passes.
    /// </summary>
    private void RenderWorkspaces(RenderTreeBuilder builder, int sequence)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "workspace-section");
        builder.AddAttribute(2, ScopeAttribute);
        builder.AddMarkupContent(3,
            $"<div class=\"section-head\" {ScopeAttribute}><div {ScopeAttribute}><span {ScopeAttribute}>Workspaces</span>\n<h2 {ScopeAttribute}>Choose an accounting task</h2></div>\n<p {ScopeAttribute}>Masters, journals, ledgers, and reports remain connected through one accounting system.</p></div>\n");
        builder.OpenElement(4, "div");
        builder.AddAttribute(5, "class", "workspace-grid");
        builder.AddAttribute(6, ScopeAttribute);

        RenderWorkspaceLink(builder, 7, "workspace-link accounts", "/finance/accounting/workspace?view=accounts", "bi-diagram-3",
            "Chart of Accounts", "Create and maintain school asset, liability, equity, revenue, and expense accounts.");
        RenderWorkspaceLink(builder, 8, "workspace-link journals", "/finance/accounting/workspace?view=journals", "bi-journal-text",
            "General Journal", "Review balanced entries created by invoices, receipts, reversals, and expenses.");
        RenderWorkspaceLink(builder, 9, "workspace-link trial", "/finance/accounting/workspace?view=trial", "bi-calculator",
            "Trial Balance", "Compare debit and credit totals and inspect account balances by period.");
        RenderWorkspaceLink(builder, 10, "workspace-link reports", "/finance/accounting/reports", "bi-file-earmark-bar-graph",
            "Accounting Reports", "Run statements, ledgers, posting flow, controls, reconciliation, and trend analysis.");
        if (CanViewPeriods)
        {
            RenderWorkspaceLink(builder, 11, "workspace-link", "/finance/accounting/periods", "bi-calendar3",
                "Accounting Periods", "Open, close, lock, and control reopening of financial posting periods.");
        }

        if (CanManagePostingProfiles)
        {
            RenderWorkspaceLink(builder, 12, "workspace-link", "/finance/accounting/posting-profiles", "bi-signpost-split",
                "Posting Profiles", "Map fees, receipts, bad debt, and expense payments to global or campus accounts.");
        }

        RenderWorkspaceLink(builder, 13, "workspace-link student", "/finance/accounting/workspace?view=student", "bi-person-lines-fill",
            "Student Ledger", "Trace each student's charges, payments, reversals, and running balance.");
        RenderWorkspaceLink(builder, 14, "workspace-link fees", "/fees", "bi-receipt",
            "Fee Management", "Issue invoices, receive cash or bank payments, and manage fee records.");
        if (CanViewApprovalPolicies)
        {
            RenderWorkspaceLink(builder, 15, "workspace-link", "/finance/approval-policies", "bi-shield-check",
                "Approval Policies", "Route finance decisions through centrally managed permissions and amount thresholds.");
        }

        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a NavLink whose child markup holds the icon, the title with its description, and a
    /// trailing arrow icon.
    /// </summary>
    private static void RenderWorkspaceLink(RenderTreeBuilder builder, int sequence, string cssClass, string href, string icon, string title, string description)
    {
        builder.OpenRegion(sequence);
        builder.OpenComponent<NavLink>(0);
        builder.AddComponentParameter(1, "class", cssClass);
        builder.AddComponentParameter(2, "href", href);
        builder.AddAttribute(3, "ChildContent", (RenderFragment)(content => content.AddMarkupContent(0,
            $"<i class=\"bi {icon}\" aria-hidden=\"true\" {ScopeAttribute}></i>\n<span {ScopeAttribute}><strong {ScopeAttribute}>{title}</strong><small {ScopeAttribute}>{description}</small></span>\n<i class=\"bi bi-arrow-right\" aria-hidden=\"true\" {ScopeAttribute}></i>")));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Runs its body once: firstRender limits it to the first render, and initialized blocks a
    /// repeat if the method is re-entered.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        // IsReady and HasAccess read the client's session state, so they are only checked after
        // initialization completes.
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            try
            {
                await LoadDashboardAsync();
            }
            catch (Exception)
            {
                // The exception itself is discarded, and the page shows only the generic failure
                // message.
                loadFailed = true;
            }
        }
        else
        {
            // The sign-in and access branches are checked before isLoading, so clearing it here
            // only keeps the flag accurate.
            isLoading = false;
        }

        // Changes made after a render are not shown until this call. If LoadDashboardAsync throws,
        // the failure is recorded above and this is still reached.
        StateHasChanged();
    }

    /// <summary>
    /// All three requests start before any await, so they run concurrently. Task.WhenAll rethrows
    /// if any of them fails, which skips all three assignments and leaves the earlier values in
    /// place. The finally block still clears isLoading.
    /// </summary>
    private async Task LoadDashboardAsync()
    {
        isLoading = true;
        try
        {
            var accountTask = ApiClient.GetChartOfAccountsAsync();
            var journalTask = ApiClient.GetJournalEntriesAsync(take: 200);
            // Covers 1 January of the current year through today, both taken from the local clock.
            var trialTask = ApiClient.GetTrialBalanceAsync(new DateOnly(DateTime.Today.Year, 1, 1), DateOnly.FromDateTime(DateTime.Today));
            await Task.WhenAll(accountTask, journalTask, trialTask);
            // The tasks have already completed at this point, so these awaits only unwrap their
            // results.
            accounts = await accountTask;
            journals = await journalTask;
            trialBalance = await trialTask;
        }
        finally
        {
            isLoading = false;
        }
    }

    /// <summary>
    /// Formats with two decimals and culture-specific grouping, so 1234.5 becomes "PKR 1,234.50"
    /// under a comma-grouping culture. Negative amounts keep their minus sign.
    /// </summary>
    private static string Money(decimal amount) => $"PKR {amount:N2}";
}
