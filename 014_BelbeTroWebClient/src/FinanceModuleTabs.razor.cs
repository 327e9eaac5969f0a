/*
 * Renders the finance area's tab strip. It works out which finance module the current address
 * belongs to and passes that module's label, icon and tabs to ModuleTabStrip. The route and the
 * session are read on every render, so the module, the label, the icon and the tab list are all
 * recomputed each time and nothing is cached. Which tabs appear depends on the roles and
 * permissions in ApiClient.Session. The component subscribes to SessionChanged when it
 * initializes, starts session initialization once after its first render, redraws whenever the
 * session changes and unsubscribes in Dispose.
 */
using BelbeTro.Web.Client;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client;

public class FinanceModuleTabs : ComponentBase, IDisposable
{
    private bool initialized;
    [Inject] private NavigationManager Navigation { get; set; } = default!;
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // The sequence numbers 0–5 stay fixed so the renderer can match parameters between
        // renders. "finance" is passed as the module id whichever submodule is active.
        builder.OpenComponent<ModuleTabStrip>(0);
        builder.AddComponentParameter(1, "ModuleLabel", CurrentModuleName);
        builder.AddComponentParameter(2, "ModuleIcon", CurrentModuleIcon);
        builder.AddComponentParameter(3, "AriaLabel", CurrentModuleName + " navigation");
        builder.AddComponentParameter(4, "ProductModuleId", "finance");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }

    /// <summary>
    /// Cuts off the query string and fragment so the prefix tests below see only the path, e.g.
    /// "finance/accounting/workspace?view=trial" becomes "finance/accounting/workspace". The
    /// base-relative path has no leading slash, which is why these prefixes have none while the tab
    /// targets do.
    /// </summary>
    private string Route => Navigation.ToBaseRelativePath(Navigation.Uri)
        .Split('?', '#')[0];

    /// <summary>
    /// The tests run top to bottom and the first prefix match wins, so "fees/setup" gives Fees.
    /// "fees" is tested without a "finance/" prefix. The two "security/" prefixes map to Access, so
    /// the user-permission pages keep the access tabs. Any other path, including plain "finance",
    /// falls back to Dashboard.
    /// </summary>
    private FinanceModule CurrentModule =>
        Route.StartsWith("fees", StringComparison.OrdinalIgnoreCase) ? FinanceModule.Fees
        : Route.StartsWith("finance/accounting", StringComparison.OrdinalIgnoreCase) ? FinanceModule.Accounting
        : Route.StartsWith("finance/expenses", StringComparison.OrdinalIgnoreCase) ? FinanceModule.Expenses
        : Route.StartsWith("finance/payroll", StringComparison.OrdinalIgnoreCase) ? FinanceModule.Payroll
        : Route.StartsWith("finance/approvals", StringComparison.OrdinalIgnoreCase)
          || Route.StartsWith("finance/approval-policies", StringComparison.OrdinalIgnoreCase)
          || Route.StartsWith("finance/access", StringComparison.OrdinalIgnoreCase)
          || Route.StartsWith("security/user-permissions", StringComparison.OrdinalIgnoreCase)
          || Route.StartsWith("security/access-allocation", StringComparison.OrdinalIgnoreCase) ? FinanceModule.Access
        : FinanceModule.Dashboard;

    private string CurrentModuleName => CurrentModule switch
    {
        FinanceModule.Fees => "Fee Management",
        FinanceModule.Accounting => "Accounting",
        FinanceModule.Expenses => "Expense Management",
        FinanceModule.Payroll => "Payroll Management",
        FinanceModule.Access => "Access Management",
        _ => "Finance"
    };

    private string CurrentModuleIcon => CurrentModule switch
    {
        FinanceModule.Fees => "bi-receipt",
        FinanceModule.Accounting => "bi-journal-text",
        FinanceModule.Expenses => "bi-wallet2",
        FinanceModule.Payroll => "bi-cash-coin",
        FinanceModule.Access => "bi-shield-lock",
        _ => "bi-cash-stack"
    };

    /// <summary>
    /// The Fees and Expenses lists are fixed, while the other modules build filtered lists. A new
    /// list is created each time this is read, which happens on every render.
    /// </summary>
    private IReadOnlyList<ModuleTabItem> Items => CurrentModule switch
    {
        FinanceModule.Fees => new[]
        {
            new ModuleTabItem("/fees/entry", "Fee Entry", "bi-plus-circle"),
            new ModuleTabItem("/fees/records", "Fee Records", "bi-list-check"),
            new ModuleTabItem("/fees/setup", "Fee Structure", "bi-sliders"),
            new ModuleTabItem("/fees/reports", "Reports", "bi-file-earmark-bar-graph")
        },
        FinanceModule.Accounting => AccountingItems(),
        FinanceModule.Expenses => new[]
        {
            new ModuleTabItem("/finance/expenses/entry", "Expense Entry", "bi-plus-circle"),
            new ModuleTabItem("/finance/expenses/records", "Expense Records", "bi-list-check"),
            new ModuleTabItem("/finance/expenses/reports", "Reports", "bi-file-earmark-bar-graph")
        },
        FinanceModule.Payroll => PayrollItems(),
        FinanceModule.Access => AccessItems(),
        _ => DashboardItems()
    };

    /// <summary>
    /// Adds one tab per module the session may use. If every check fails, the strip receives an
    /// empty list.
    /// </summary>
    private IReadOnlyList<ModuleTabItem> DashboardItems()
    {
        var items = new List<ModuleTabItem>();
        if (CanUseFees) items.Add(new ModuleTabItem("/fees", "Fee Management", "bi-receipt"));
        if (CanUseAccounting) items.Add(new ModuleTabItem("/finance/accounting", "Accounting", "bi-journal-text"));
        if (CanUseExpenses) items.Add(new ModuleTabItem("/finance/expenses", "Expense Management", "bi-wallet2"));
        if (CanUsePayroll) items.Add(new ModuleTabItem("/finance/payroll", "Payroll Management", "bi-cash-coin"));
        if (CanUseAccess) items.Add(new ModuleTabItem("/finance/access", "Access Management", "bi-shield-lock"));
        return items;
    }

    /// <summary>
    /// The three core payroll tabs are always shown. Only Setup is gated, by the route rule for its
    /// own path.
    /// </summary>
    private IReadOnlyList<ModuleTabItem> PayrollItems()
    {
        var items = new List<ModuleTabItem>
        {
            new("/finance/payroll/runs", "Payroll Runs", "bi-calculator"),
            new("/finance/payroll/records", "Payroll Records", "bi-list-check"),
            new("/finance/payroll/reports", "Reports", "bi-file-earmark-bar-graph")
        };
        if (CanSetupPayroll) items.Add(new ModuleTabItem("/finance/payroll/setup", "Payroll Setup", "bi-sliders"));
        return items;
    }

    /// <summary>
    /// The first four tabs open the same workspace page and differ only in the view query value.
    /// Route drops that value, so all four resolve to Accounting.
    /// </summary>
    private IReadOnlyList<ModuleTabItem> AccountingItems()
    {
        var items = new List<ModuleTabItem>
        {
            new("/finance/accounting/workspace?view=accounts", "Chart of Accounts", "bi-diagram-3"),
            new("/finance/accounting/workspace?view=journals", "Journals", "bi-journal-plus"),
            new("/finance/accounting/workspace?view=trial", "Trial Balance", "bi-bar-chart"),
            new("/finance/accounting/workspace?view=student", "Student Ledger", "bi-person-lines-fill"),
            new("/finance/accounting/reports", "Reports", "bi-file-earmark-bar-graph")
        };
        if (CanUsePeriods) items.Add(new ModuleTabItem("/finance/accounting/periods", "Periods", "bi-calendar3"));
        if (CanManagePostingProfiles) items.Add(new ModuleTabItem("/finance/accounting/posting-profiles", "Posting Profiles", "bi-sliders"));
        return items;
    }

    /// <summary>
    /// Approval History is added without a check, so this list always has at least one tab.
    /// CanManageUsers gates both security tabs.
    /// </summary>
    private IReadOnlyList<ModuleTabItem> AccessItems()
    {
        var items = new List<ModuleTabItem>();
        if (CanApprove) items.Add(new ModuleTabItem("/finance/approvals", "Approval Inbox", "bi-inbox"));
        items.Add(new ModuleTabItem("/finance/approvals/history", "Approval History", "bi-clock-history"));
        if (CanManagePolicies) items.Add(new ModuleTabItem("/finance/approval-policies", "Approval Policies", "bi-shield-check"));
        if (CanManageUsers) items.Add(new ModuleTabItem("/security/user-permissions", "User Access", "bi-people"));
        if (CanManageUsers) items.Add(new ModuleTabItem("/security/access-allocation", "Access Allocation", "bi-ui-checks-grid"));
        return items;
    }

    /// <summary>
    /// Each Can* check passes on any listed role or on any listed permission. When Session is null,
    /// ?. hands null on to RoleAccessMatrix.
    /// </summary>
    private bool CanUseFees => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Accountant")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.Invoice.View", "Finance.Invoice.Create", "Finance.Payment.Receive", "Finance.Reporting.View");

    private bool CanUseAccounting => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Accountant")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.Accounting.View", "Finance.Accounting.Manage", "Finance.Journal.Reverse");

    private bool CanUsePeriods => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Accountant")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.Period.View", "Finance.Period.Manage");

    private bool CanManagePostingProfiles => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Accountant")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.PostingProfile.Manage");

    private bool CanUseExpenses => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Accountant")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.Expense.Manage");

    /// <summary>
    /// These two checks use the route-based rule in RoleAccessMatrix for the payroll paths instead
    /// of naming roles here.
    /// </summary>
    private bool CanUsePayroll => RoleAccessMatrix.CanAccessRoute("/finance/payroll", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    private bool CanSetupPayroll => RoleAccessMatrix.CanAccessRoute("/finance/payroll/setup", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);

    /// <summary>
    /// "== true" turns the null from ?.Any into false when Session or Permissions is null. The
    /// prefix has no trailing dot, so "Finance.ApprovalPolicy.View" also matches here, though it
    /// fails CanApprove's "Finance.Approval." test. Such a user can open the Access module but does
    /// not see the inbox tab.
    /// </summary>
    private bool CanUseAccess => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin", "Admin", "Accountant")
        || ApiClient.Session?.Permissions?.Any(permission => permission.StartsWith("Finance.Approval", StringComparison.OrdinalIgnoreCase)
            || permission.Equals("Finance.Payroll.Approve", StringComparison.OrdinalIgnoreCase)
            || permission.Equals("Finance.Procurement.Approve", StringComparison.OrdinalIgnoreCase)) == true;

    /// <summary>
    /// SuperAdmin is the only role that passes. Admin and Accountant reach Access through
    /// CanUseAccess but see the inbox only with a matching permission.
    /// </summary>
    private bool CanApprove => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin")
        || ApiClient.Session?.Permissions?.Any(permission => permission.StartsWith("Finance.Approval.", StringComparison.OrdinalIgnoreCase)
            || permission.Equals("Finance.Payroll.Approve", StringComparison.OrdinalIgnoreCase)
            || permission.Equals("Finance.Procurement.Approve", StringComparison.OrdinalIgnoreCase)) == true;

    private bool CanManagePolicies => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin")
        || RoleAccessMatrix.HasAnyPermission(ApiClient.Session?.Permissions, "Finance.ApprovalPolicy.View", "Finance.ApprovalPolicy.Manage");

    private bool CanManageUsers => RoleAccessMatrix.HasAnyRole(ApiClient.Session?.Roles, "SuperAdmin");

    /// <summary>
    /// Paired with the unsubscribe in Dispose.
    /// </summary>
    protected override void OnInitialized() => ApiClient.SessionChanged += OnSessionChanged;

    /// <summary>
    /// firstRender is true only once per instance, and initialized adds a second guard against a
    /// repeat call. Until the session arrives, renders use whatever session exists, and
    /// SessionChanged triggers the redraw.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized) return;
        initialized = true;
        await ApiClient.InitializeAsync();
    }

    /// <summary>
    /// InvokeAsync runs StateHasChanged through the component's dispatcher, in case SessionChanged
    /// is raised from outside it.
    /// </summary>
    private void OnSessionChanged() => InvokeAsync(StateHasChanged);
    public void Dispose() => ApiClient.SessionChanged -= OnSessionChanged;

    private enum FinanceModule { Dashboard, Fees, Accounting, Expenses, Payroll, Access }
}
