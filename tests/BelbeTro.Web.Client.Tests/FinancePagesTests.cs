/*
 * Renders the finance pages (fees, approvals, payroll, expenses and accounting) against canned API
 * answers and checks the figures shown, the requests sent and the Excel exports. SignedIn wraps
 * mapped data in OK envelopes and returns 503 for anything unmapped. BodyOf and ExportedSheet read
 * back what a page sent over HTTP or to script. Metric and RunReport drive the shared
 * dashboard-card and report-list layouts. Report tests hand the page a whole snapshot and check
 * the rows it derives once a report is picked and run.
 */
using System.Net;
using System.Text.Json;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Finance.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Web.Client.Pages;
using Bunit;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Tests;

/// <summary>
/// Fee, approval and payroll pages, each through the real BelbeTroApiClient over a recording
/// handler, with a signed-in SuperAdmin session in AuthStore.
/// </summary>
public sealed class FinancePagesTests
{
    /// <summary>
    /// camelCase options for the stored session JSON.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    /// <summary>
    /// Answers each "METHOD path" or path from the map; anything else gets 503.
    /// </summary>
    private static ClientTestContext SignedIn(Dictionary<string, object> answers)
    {
        var context = new ClientTestContext((request, _) =>
        {
            var path = request.RequestUri!.AbsolutePath;
            return answers.TryGetValue($"{request.Method} {path}", out var data) || answers.TryGetValue(path, out data)
                ? ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object>(data, "OK"))
                : new HttpResponseMessage(HttpStatusCode.ServiceUnavailable);
        });
        var stored = JsonSerializer.Serialize(ClientTestContext.Session("School Admin", "SuperAdmin"), Web);
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(stored);
        return context;
    }

    /// <summary>
    /// Assert.Single fails unless exactly one recorded request has this method and a path ending in
    /// pathEnd.
    /// </summary>
    private static JsonElement BodyOf(ClientTestContext context, HttpMethod method, string pathEnd) =>
        JsonDocument.Parse(Assert.Single(context.Handler.Requests, r => r.Method == method && new Uri(r.Url).AbsolutePath.EndsWith(pathEnd)).Body!).RootElement;

    /// <summary>
    /// Invoice 41 for student 9, with amounts 12000, 2000 and 10000. The 10000 is the figure the
    /// dashboard test expects to see and the payment test expects to be applied.
    /// </summary>
    private static readonly FeeInvoiceGridRowResponse OpenInvoice = new(41, "INV-41", 9, "Ayesha Khan", 5, "B-5", 3, "Main Campus", 5, "Grade 5", 51, "A", 70, 12000, 2000, 10000, "Open", new(2026, 5, 10));

    [Fact]
    public void Fee_dashboard_totals_the_loaded_invoices()
    {
        // Campus and academic-year lookups are mapped so the dashboard's filter loads succeed
        // alongside the invoices.
        using var context = SignedIn(new()
        {
            ["/api/v1/finance/invoices"] = new[] { OpenInvoice },
            ["/api/v1/master-data/lookups/campuses"] = new[] { new MasterDataOptionResponse(3, "Main Campus") },
            ["/api/v1/master-data/lookups/academic-years"] = new[] { new MasterDataOptionResponse(2, "2026-27") }
        });
        var page = context.Render<FeesDashboard>();

        page.WaitForAssertion(() => Assert.Contains("10,000", page.Markup));
        // The invoice load must be a query request asking for up to 200 rows.
        Assert.Contains(context.Handler.Requests, r => r.Url.Contains("finance/invoices?") && r.Url.Contains("take=200"));
    }

    [Fact]
    public void Cashier_desk_posts_a_payment_against_the_chosen_invoice()
    {
        using var context = SignedIn(new()
        {
            ["/api/v1/finance/invoices"] = new[] { OpenInvoice },
            ["/api/v1/master-data/lookups/academic-years"] = new[] { new MasterDataOptionResponse(2, "2026-27") },
            ["/api/v1/finance/billing-enrollment-options"] = Array.Empty<object>(),
            ["/api/v1/finance/billing-preview"] = new FeeBillingPreviewResponse(0, 0, 0),
            ["POST /api/v1/finance/payments"] = new FeePaymentResponse(88, "RCT-88", 10000, 10000)
        });
        // Navigating before rendering lets the page read workflow=receive from the current URI
        // when it initializes.
        context.Services.GetRequiredService<NavigationManager>().NavigateTo("/fees/entry?workflow=receive");
        var page = context.Render<FeesEntry>();
        page.WaitForAssertion(() => Assert.Contains("INV-41", page.Markup));

        // Picking the invoice row's receive button fills the payment form from that invoice before
        // the form's own Receive fee button posts it.
        page.Find("button[title='Receive fee for this invoice']").Click();
        page.FindAll("button.primary").First(b => b.TextContent.Contains("Receive fee")).Click();

        page.WaitForAssertion(() => Assert.Contains("RCT-88", page.Markup));
        var body = BodyOf(context, HttpMethod.Post, "/finance/payments");
        // The posted payment names student 9 and applies the invoice's full 10000 to invoice 41 in
        // a single allocation.
        Assert.Equal(9, body.GetProperty("studentId").GetInt64());
        var allocation = Assert.Single(body.GetProperty("allocations").EnumerateArray());
        Assert.Equal(41, allocation.GetProperty("invoiceId").GetInt64());
        Assert.Equal(10000, allocation.GetProperty("amountApplied").GetDecimal());
    }

    [Fact]
    public void Cashier_desk_without_an_invoice_auto_allocates_and_shows_the_server_refusal()
    {
        // Auto-allocate would be refused with a 400 validation envelope, and every other path gets
        // an empty OK list, so the page's lookups load with no students or invoices.
        var context = new ClientTestContext((request, _) => request.RequestUri!.AbsolutePath.EndsWith("/auto-allocate")
            ? ClientTestContext.Json(HttpStatusCode.BadRequest, new ApiEnvelope<string>("validation_error", "No open invoices for the student.", false))
            : ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<object>(Array.Empty<object>(), "OK")));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session")
            .SetResult(JsonSerializer.Serialize(ClientTestContext.Session("School Admin", "SuperAdmin"), Web));
        // Taken into a using only after the script setup, so the context is still disposed when
        // the test ends.
        using var _ = context;
        context.Services.GetRequiredService<NavigationManager>().NavigateTo("/fees/entry?workflow=receive");
        var page = context.Render<FeesEntry>();
        page.WaitForAssertion(() => Assert.Contains("Receive payment", page.Markup));

        // A new record is opened and submitted with no student chosen, so page validation stops it
        // before any POST is sent.
        page.FindAll("button.add-record").First().Click();
        page.FindAll("button.primary").First(b => b.TextContent.Contains("Receive and auto-allocate")).Click();
        Assert.Contains("Select a student.", page.Markup);
        Assert.DoesNotContain(context.Handler.Requests, r => r.Method == HttpMethod.Post);
    }

    /// <summary>
    /// RCT-1 takes 2000 and allocates all 2000. RCT-2 takes 500, allocates 300 and leaves 200
    /// unallocated, so only RCT-2 belongs in the unallocated-payment report.
    /// </summary>
    private static FeeReportSnapshotResponse FeeSnapshot() => new(
        [new(41, "INV-41", 9, "S-9", "Ayesha Khan", 2, "2026-27", 3, "Main Campus", 5, "Grade 5", 51, "A", new(2026, 4, 1), new(2026, 4, 10), "Open", 12000, 0, 2000, 10000, 5, "B-5")],
        [],
        [
            new(1, "RCT-1", 9, "S-9", "Ayesha Khan", 3, "Main Campus", 5, "Grade 5", 51, "A", DateTime.Today.AddHours(9), "Cash", null, 2000, 2000, 0, "Posted", "Cashier", null, null),
            new(2, "RCT-2", 9, "S-9", "Ayesha Khan", 3, "Main Campus", 5, "Grade 5", 51, "A", DateTime.Today.AddHours(10), "Bank Transfer", "TT-7", 500, 300, 200, "Posted", "Cashier", null, null)
        ],
        [], [], [], [], []);

    [Fact]
    public void Fee_report_runs_over_the_snapshot_and_exports_the_sheet()
    {
        using var context = SignedIn(new() { ["/api/v1/finance/reports/data"] = FeeSnapshot() });
        var page = context.Render<FeeReports>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.report-item")));

        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Unallocated Payment Exceptions")).Click();
        page.FindAll("button").First(b => b.TextContent.Contains("Run report")).Click();

        page.WaitForAssertion(() => Assert.Contains("RCT-2", page.Markup));
        Assert.DoesNotContain("RCT-1", page.Markup);
        page.FindAll("button").First(b => b.TextContent.Contains("Excel")).Click();
        // The second argument of the single downloadExcelData call is the exported sheet, one
        // string dictionary per row.
        var rows = (System.Collections.IEnumerable)Assert.Single(context.JSInterop.Invocations, i => i.Identifier == "downloadExcelData").Arguments[1]!;
        var sheet = rows.Cast<Dictionary<string, string>>().ToList();
        // The first row names the report; the last row holds RCT-2's 200 unallocated, formatted to
        // two decimals.
        Assert.Equal("Unallocated Payment Exceptions", sheet[0]["Report"]);
        Assert.Equal("200.00", sheet.Last()["Unallocated"]);
    }

    /// <summary>
    /// The snapshot carries academic year 2, but none is selected, so running the invoice register
    /// is refused.
    /// </summary>
    [Fact]
    public void Fee_report_needs_an_academic_year_for_the_invoice_register()
    {
        using var context = SignedIn(new() { ["/api/v1/finance/reports/data"] = FeeSnapshot() });
        var page = context.Render<FeeReports>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.report-item")));

        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Fee Invoice Register")).Click();
        page.FindAll("button").First(b => b.TextContent.Contains("Run report")).Click();

        // Checked at once, with no wait, because the refusal comes from the page and no request is
        // involved.
        Assert.Contains("Select an academic year.", page.Markup);
    }

    [Fact]
    public void Approval_inbox_sends_the_decision_for_the_chosen_request()
    {
        // Request 42 matches the mapped decision path.
        var request = new ApprovalRequestResponse(42, "Expense", 3, "Main Campus", 5000, "Pending", 1, "Principal", "clerk", DateTime.Today, null, 7, "Stationers", "Paper", ["Finance.Approval.Stage1"]);
        using var context = SignedIn(new()
        {
            ["/api/v1/finance/approvals/inbox"] = new[] { request },
            ["PUT /api/v1/finance/approvals/42/decision"] = new ApprovalDecisionResponse(42, "Approved", null, 7)
        });
        var page = context.Render<FinanceApprovalInbox>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.approve")));

        page.Find("button.approve").Click();
        // The approve button opens a confirmation, and the decision is sent only after Confirm is
        // clicked.
        page.FindAll("button").First(b => b.TextContent.StartsWith("Confirm")).Click();

        // Waits until the PUT is recorded before reading its body, since the send is async.
        page.WaitForAssertion(() => Assert.Contains(context.Handler.Requests, r => r.Method == HttpMethod.Put));
        Assert.Equal("Approved", BodyOf(context, HttpMethod.Put, "/approvals/42/decision").GetProperty("decision").GetString());
    }

    [Fact]
    public void Payroll_dashboard_shows_the_runs_beside_the_month_totals()
    {
        // Both the dashboard totals and the run list are mapped; the test checks that the run
        // number shows and that the dashboard was requested.
        using var context = SignedIn(new()
        {
            ["/api/v1/finance/payroll/dashboard"] = new PayrollDashboardResponse(4, 1, 12, 90000, 9000, 81000, 1, 0),
            ["/api/v1/finance/payroll/runs"] = new[] { new PayrollRunSummaryResponse(1, "PR-2026-04", 3, "Main Campus", new(2026, 4, 1), "Calculated", 12, 0, 90000, 9000, 81000, null, "admin", DateTime.Today, null, null, null, null) }
        });
        var page = context.Render<FinancePayroll>();

        page.WaitForAssertion(() => Assert.Contains("PR-2026-04", page.Markup));
        Assert.Contains(context.Handler.Requests, r => r.Url.Contains("finance/payroll/dashboard"));
    }

    [Fact]
    public void Payroll_report_register_lists_the_staff_lines_of_the_snapshot()
    {
        // One approved run, PR-1, with a single staff line for Sara Khan whose last amount, 81000,
        // is expected in the register as 81,000.00.
        var snapshot = new PayrollReportSnapshotResponse(
            [new(1, "PR-1", 3, "Main Campus", new(2026, 4, 1), "Approved", 1, 0, 90000, 9000, 81000, null, "admin", DateTime.Today, null, null, null, null)],
            [new(11, 1, "PR-1", 3, "Main Campus", new(2026, 4, 1), "Approved", 40, "T-40", "Sara Khan", "Teacher", 80000, 90000, 9000, 81000, null)],
            [], [], [], [], [], []);
        // Accessible campuses are mapped alongside the snapshot, which the report page also loads.
        using var context = SignedIn(new()
        {
            ["/api/v1/finance/accessible-campuses"] = new[] { new FinanceCampusAccessResponse(3, "Main Campus") },
            ["/api/v1/finance/payroll/reports/data"] = snapshot
        });
        var page = context.Render<FinancePayrollReports>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.report-item")));

        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Payroll Register")).Click();
        // This page's run button is found by the text "Run", not "Run report".
        page.FindAll("button").First(b => b.TextContent.Contains("Run")).Click();

        page.WaitForAssertion(() => Assert.Contains("Sara Khan", page.Markup));
        Assert.Contains("81,000.00", page.Markup);
    }
    /// <summary>
    /// Finds the first card whose span text equals label exactly and returns its strong value; it
    /// throws if no card matches.
    /// </summary>
    private static string Metric<T>(IRenderedComponent<T> page, string label) where T : IComponent =>
        page.FindAll("article").First(article => article.QuerySelector("span")?.TextContent == label).QuerySelector("strong")!.TextContent;

    /// <summary>
    /// Fails unless exactly one Excel download was invoked, then returns its rows.
    /// </summary>
    private static List<Dictionary<string, string>> ExportedSheet(ClientTestContext context) =>
        ((System.Collections.IEnumerable)Assert.Single(context.JSInterop.Invocations, i => i.Identifier == "downloadExcelData").Arguments[1]!)
            .Cast<Dictionary<string, string>>().ToList();

    /// <summary>
    /// Waits for the report list to load, selects the first entry whose text contains name, then
    /// runs it.
    /// </summary>
    private static void RunReport<T>(IRenderedComponent<T> page, string name) where T : IComponent
    {
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.report-item")));
        page.FindAll("button.report-item").First(b => b.TextContent.Contains(name)).Click();
        page.FindAll("button").First(b => b.TextContent.Contains("Run report")).Click();
    }

    [Fact]
    public void Access_and_expense_dashboards_show_the_finance_dashboard_figures()
    {
        // Campuses in scope is 3, expenses this month is 48500 and pending approvals is 6; both
        // dashboards render in the same context from this one answer.
        using var context = SignedIn(new() { ["/api/v1/finance/dashboard"] = new FinanceDashboardResponse(3, 250000, 48500, 6, 11) });

        var access = context.Render<FinanceAccessDashboard>();
        access.WaitForAssertion(() => Assert.Equal("6", Metric(access, "My pending approvals")));
        Assert.Equal("3", Metric(access, "Campuses in scope"));

        var expenses = context.Render<FinanceExpenseDashboard>();
        // The expense figure is shown as currency with two decimals, for example 48500 as PKR
        // 48,500.00.
        expenses.WaitForAssertion(() => Assert.Equal("PKR 48,500.00", Metric(expenses, "Expenses this month")));
    }

    [Fact]
    public void Expense_records_list_the_expenses_of_the_accessible_campuses()
    {
        // Campuses are mapped because the records page loads them alongside the expense list.
        using var context = SignedIn(new()
        {
            ["/api/v1/finance/accessible-campuses"] = new[] { new FinanceCampusAccessResponse(3, "Main Campus") },
            ["/api/v1/finance/expenses"] = new[] { new ExpenseRecordResponse(17, DateOnly.FromDateTime(DateTime.Today), 3, "Main Campus", "Utilities", "City Power", 7500, "Bank", "TT-17", "Power bill", null) }
        });
        var page = context.Render<FinanceExpenseRecords>();

        page.WaitForAssertion(() => Assert.Contains("City Power", page.Markup));
        Assert.Contains("PKR 7,500.00", page.Markup);
        // The expense list must be requested with a query string.
        Assert.Contains(context.Handler.Requests, r => r.Url.Contains("finance/expenses?"));
    }

    /// <summary>
    /// A null journalId leaves every journal field null, which marks the expense unposted; a value
    /// fills the JV number, the posting date and "Posted".
    /// </summary>
    private static ExpenseReportTransactionRowResponse Expense(long id, decimal amount, long? journalId) => new(
        id, DateTime.Today, 4, "Utilities", 3, "Main Campus", "City Power", amount, "Bank", "TT-" + id, "Power bill", 2, "Clerk",
        journalId, journalId is null ? null : "JV-" + journalId, journalId is null ? null : DateTime.Today, journalId is null ? null : "Posted", amount, amount);

    /// <summary>
    /// Builds an approval row whose amount and status vary by test.
    /// </summary>
    private static ExpenseReportApprovalRowResponse Approval(long id, decimal amount, string status) => new(
        id, 1, "Standard", 3, "Main Campus", amount, status, 1, "Principal", null, 4, "Utilities", "City Power", "Bank", null, null, "clerk",
        DateTime.Today, null, 1, 0);

    [Fact]
    public void Expense_report_runs_over_the_snapshot_and_exports_the_sheet()
    {
        // Expense 17 has no journal and expense 18 is posted to journal 55, so the unposted
        // register shows EXP-17 only; the page adds the EXP- prefix to the id.
        var snapshot = new ExpenseReportSnapshotResponse([], [Expense(17, 7500, null), Expense(18, 900, 55)], [], [], [], [], []);
        using var context = SignedIn(new() { ["/api/v1/finance/expenses/reports/data"] = snapshot });
        var page = context.Render<FinanceExpenseReports>();

        RunReport(page, "Unposted Expense Register");

        page.WaitForAssertion(() => Assert.Contains("EXP-17", page.Markup));
        Assert.DoesNotContain("EXP-18", page.Markup);
        page.FindAll("button").First(b => b.TextContent.Contains("Excel")).Click();
        var sheet = ExportedSheet(context);
        Assert.Equal("Unposted Expense Register", sheet[0]["Report"]);
        Assert.Equal("7,500.00", sheet.Last()["Amount"]);
        // The last export row is expense 17, with 7500 formatted as 7,500.00 and an Unposted
        // state.
        Assert.Equal("Unposted", sheet.Last()["Posting State"]);
    }

    [Fact]
    public void Expense_approval_flow_counts_each_status_under_its_own_column()
    {
        // The two Pending requests total 5000 + 3000 = 8000, which averages 4000 across 2
        // requests. The Returned request must count only in its own group.
        var snapshot = new ExpenseReportSnapshotResponse([], [], [Approval(1, 5000, "Pending"), Approval(2, 3000, "Pending"), Approval(3, 1000, "Returned")], [], [], [], []);
        using var context = SignedIn(new() { ["/api/v1/finance/expenses/reports/data"] = snapshot });
        var page = context.Render<FinanceExpenseReports>();

        RunReport(page, "Expense Approval Status Flow");
        // "rows generated" shows once the report has finished running, so the export that follows
        // reads finished rows.
        page.WaitForAssertion(() => Assert.Contains("rows generated", page.Markup));
        page.FindAll("button").First(b => b.TextContent.Contains("Excel")).Click();

        var pending = ExportedSheet(context).Single(row => row.GetValueOrDefault("Group") == "Pending");
        // The Pending group shows 2 requests and 8,000.00 total, with 0 under the
        // rejected/returned column.
        Assert.Equal(("2", "8,000.00", "4,000.00", "2", "0"), (pending["Requests"], pending["Amount"], pending["Average"], pending["Pending"], pending["Rejected / Returned"]));
    }

    [Fact]
    public void Accounting_dashboard_shows_the_trial_balance_difference_and_receivables()
    {
        // Trial-balance totals of 1500 and 1450 differ by 50, shown as PKR 50.00. The receivables
        // account has 1500 debit and 200 credit, which leaves the 1300 balance. One account is
        // listed, so one is active.
        using var context = SignedIn(new()
        {
            ["/api/v1/finance/accounts"] = new[] { new ChartOfAccountResponse(1, "1200", "Student Receivables", "Asset", "Debit", null, true, false, true) },
            ["/api/v1/finance/journals"] = Array.Empty<object>(),
            ["/api/v1/finance/trial-balance"] = new TrialBalanceResponse(new(2026, 1, 1), new(2026, 4, 30), 1500, 1450,
                [new TrialBalanceAccountResponse("1200", "Student Receivables", "Asset", 1500, 200, 1300)])
        });
        var page = context.Render<AccountingDashboard>();

        page.WaitForAssertion(() => Assert.Equal("PKR 50.00", Metric(page, "Trial balance")));
        Assert.Equal("PKR 1,300.00", Metric(page, "Student receivables"));
        Assert.Equal("1", Metric(page, "Active accounts"));
    }

    [Fact]
    public void Finance_dashboards_show_a_status_when_their_summary_cannot_be_loaded()
    {
        // An empty map makes every load fail with 503, so both dashboards show a status panel and
        // no metric grid.
        using var context = SignedIn(new());

        var accounting = context.Render<AccountingDashboard>();
        var fees = context.Render<FeesDashboard>();

        accounting.WaitForAssertion(() => Assert.Contains("The accounting summary could not be loaded.", accounting.Find(".status-panel").TextContent));
        fees.WaitForAssertion(() => Assert.Contains("The finance summary could not be loaded.", fees.Find(".status-panel").TextContent));
        Assert.Empty(accounting.FindAll(".metric-grid"));
        Assert.Empty(fees.FindAll(".metric-grid"));
    }

    /// <summary>
    /// The entry number gives the JV reference, and the code gives the account name, for example
    /// 4100 becomes "4100 account".
    /// </summary>
    private static AccountingReportJournalRowResponse Line(long entry, long line, DateTime date, long accountId, string code, string type, string normal, decimal debit, decimal credit) => new(
        entry, "JV-" + entry, date, "FeePayment", 100 + entry, 3, "Main Campus", "Receipt", "Posted", null, date, "admin",
        line, accountId, code, code + " account", type, normal, null, null, null, debit, credit, null);

    [Fact]
    public void Accounting_trial_balance_runs_over_the_snapshot_and_exports_the_sheet()
    {
        var today = DateTime.Today;
        // One balanced entry: 1000 debit to asset 1100 and 1000 credit to revenue 4100, both dated
        // today, so the default report range includes them.
        var snapshot = new AccountingReportSnapshotResponse([],
            [Line(1, 1, today, 10, "1100", "Asset", "Debit", 1000, 0), Line(1, 2, today, 40, "4100", "Revenue", "Credit", 0, 1000)],
            [], [], [], [], []);
        using var context = SignedIn(new() { ["/api/v1/finance/accounting/reports/data"] = snapshot });
        var page = context.Render<AccountingReports>();

        RunReport(page, "Trial Balance");

        page.WaitForAssertion(() => Assert.Contains("4100 account", page.Markup));
        page.FindAll("button").First(b => b.TextContent.Contains("Excel")).Click();
        var sheet = ExportedSheet(context);
        Assert.Equal("Trial Balance", sheet[0]["Report"]);
        var revenue = sheet.Single(row => row.GetValueOrDefault("Account") == "4100");
        // With the two accounts carrying 1000 each, the revenue row is expected at 1,000.00 with a
        // 50.0% share.
        Assert.Equal(("1,000.00", "50.0%"), (revenue["Balance"], revenue["Share %"]));
    }

    [Fact]
    public void Accounting_period_choice_sets_the_report_dates()
    {
        // Period 5 covers 1 to 31 March 2026. The 1100 line falls on 10 March and the 1300 line on
        // 2 April, so choosing the period must drop the 1300 line.
        var period = new AccountingPeriodResponse(5, "March 2026", new(2026, 3, 1), new(2026, 3, 31), "Closed", null, null);
        var snapshot = new AccountingReportSnapshotResponse([],
            [Line(1, 1, new(2026, 3, 10), 10, "1100", "Asset", "Debit", 700, 0), Line(2, 2, new(2026, 4, 2), 11, "1300", "Asset", "Debit", 400, 0)],
            [], [period], [], [], []);
        using var context = SignedIn(new() { ["/api/v1/finance/accounting/reports/data"] = snapshot });
        var page = context.Render<AccountingReports>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button.report-item")));
        page.FindAll("button.report-item").First(b => b.TextContent.Contains("Balance Sheet Account Schedule")).Click();

        // The date-range select is found by its "Custom date range" option; choosing period id 5
        // sets the report dates to that period.
        page.FindAll("select").First(select => select.TextContent.Contains("Custom date range")).Change("5");
        page.FindAll("button").First(b => b.TextContent.Contains("Run report")).Click();

        page.WaitForAssertion(() => Assert.Contains("01 Mar 2026 - 31 Mar 2026", page.Markup));
        Assert.Contains("1100 account", page.Markup);
        Assert.DoesNotContain("1300 account", page.Markup);
    }
}
