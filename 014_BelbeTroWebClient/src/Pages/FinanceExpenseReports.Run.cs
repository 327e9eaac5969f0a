/*
 * Code-behind for the expense reports page. After sign-in and a route access check, it loads one
 * snapshot of expense transactions, approvals, decisions, journal lines, policies, categories and
 * audit events. The user picks a report from a searchable catalog and fills in the parameters that
 * report declares, and running it reloads the snapshot. The report's mode and key choose a row
 * builder that filters the snapshot through shared matchers and formats text, number, money and
 * percent cells. The resulting ReportResult can then be exported to an Excel sheet through a
 * JavaScript download function or printed through the browser.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Loads the expense reporting snapshot (finance/expenses/reports/data), runs the chosen report
/// over it and exports or prints the result.
/// </summary>
public partial class FinanceExpenseReports
{
    /// <summary>
    /// Session, roles, permissions and the snapshot request all come through this client, which
    /// must be initialized before any of them is read.
    /// </summary>
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Used only for the Excel download and print calls.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Stays true until OnInitializedAsync finishes, whether or not a snapshot was loaded.
    /// </summary>
    private bool isLoading = true;
    private string searchText = "";
    private string? vendorName;
    private string? paymentMode;
    private string? status;
    private string? actionName;
    /// <summary>
    /// Placeholder only: OpenParameters replaces it with the chosen report's default threshold.
    /// </summary>
    private decimal threshold = 1;
    /// <summary>
    /// Together with toDate, the default date range runs from the first day of the current month to
    /// today.
    /// </summary>
    private DateOnly fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateOnly toDate = DateOnly.FromDateTime(DateTime.Today);
    /// <summary>
    /// Starts as the empty snapshot, so every option list and row builder can enumerate it before,
    /// or without, a successful load.
    /// </summary>
    private ExpenseReportSnapshotResponse snapshot = EmptySnapshot;

    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// With no session, the check gets an empty role list and null permissions.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/finance/expenses/reports", ApiClient.Session?.Roles ?? [], ApiClient.Session?.Permissions);
    /// <summary>
    /// Stamped into the first row of the Excel export; "-" when no session is present.
    /// </summary>
    private string RunBy => ApiClient.Session?.DisplayName ?? "-";

    /// <summary>
    /// Initializes the client first because IsReady and HasAccess read its session; the snapshot is
    /// loaded only for an authenticated user who may open this route.
    /// </summary>
    protected override async Task OnInitializedAsync()
    {
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            await LoadSnapshotAsync();
        }
        // Both flags are set even when loading was skipped or failed, so the page leaves its
        // loading state in every case.
        isLoading = false;
        initialized = true;
    }

    /// <summary>
    /// A failed load keeps the empty snapshot; the message shows in the parameter dialog.
    /// </summary>
    private async Task LoadSnapshotAsync()
    {
        try
        {
            // A null response is treated like an empty one, and a successful load clears any
            // earlier load error.
            snapshot = await ApiClient.GetExpenseReportSnapshotAsync() ?? EmptySnapshot;
            parameterError = null;
        }
        catch (Exception ex)
        {
            snapshot = EmptySnapshot;
            // RunReportAsync checks this message after reloading to tell whether the load failed.
            parameterError = "Expense reporting data could not be loaded: " + ex.Message;
        }
    }

    // ---- lists of values --------------------------------------------------

    private IEnumerable<LovOption> CampusOptions => snapshot.Transactions.Select(row => new LovOption(row.CampusId, row.CampusName))
        .Concat(snapshot.Approvals.Select(row => new LovOption(row.CampusId, row.CampusName))).DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// One option per category in the snapshot, sorted by name.
    /// </summary>
    private IEnumerable<LovOption> CategoryOptions => snapshot.Categories.Select(row => new LovOption(row.ExpenseCategoryId, row.CategoryName)).OrderBy(option => option.Name);

    /// <summary>
    /// Vendors come from both transactions and approvals, so either source can supply a filter
    /// value.
    /// </summary>
    private IEnumerable<string> VendorOptions => Distinct(snapshot.Transactions.Select(row => row.VendorName).Concat(snapshot.Approvals.Select(row => row.VendorName)));

    private IEnumerable<string> PaymentModeOptions => Distinct(snapshot.Transactions.Select(row => row.PaymentMode).Concat(snapshot.Approvals.Select(row => row.PaymentMode)));

    /// <summary>
    /// Decision reports list decisions, approval reports request states, the rest posting states.
    /// </summary>
    private IEnumerable<string> StatusOptions => selectedReport?.Mode switch
    {
        ReportMode.Decision => Distinct(snapshot.Decisions.Select(row => row.Decision)),
        ReportMode.Approval or ReportMode.ApprovalSummary => Distinct(snapshot.Approvals.Select(row => row.Status)),
        _ => Distinct(snapshot.Transactions.Select(PostingState))
    };

    /// <summary>
    /// One option per approval policy, sorted by name.
    /// </summary>
    private IEnumerable<LovOption> PolicyOptions => snapshot.Policies.Select(row => new LovOption(row.ApprovalPolicyId, row.PolicyName)).OrderBy(option => option.Name);

    /// <summary>
    /// Accounts are taken from the journal lines, deduplicated by id and labeled "code - name", so
    /// only accounts with journal activity appear.
    /// </summary>
    private IEnumerable<LovOption> AccountOptions => snapshot.JournalLines.Select(row => new LovOption(row.AccountId, row.AccountCode + " - " + row.AccountName))
        .DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// Audit actions seen in the snapshot's audit events.
    /// </summary>
    private IEnumerable<string> ActionOptions => Distinct(snapshot.AuditEvents.Select(row => row.ActionName));

    /// <summary>
    /// Blank and null values are dropped, and duplicates that differ only in case collapse to the
    /// first spelling seen before sorting; for example "Cash", "cash" and "CASH" give one "Cash"
    /// option.
    /// </summary>
    private static IEnumerable<string> Distinct(IEnumerable<string?> values) =>
        values.Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value!).Distinct(StringComparer.OrdinalIgnoreCase).Order();

    // ---- catalog and parameters -------------------------------------------

    private IEnumerable<ReportDefinition> FilteredReports => string.IsNullOrWhiteSpace(searchText)
        ? Reports
        : Reports.Where(report => report.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)
            || report.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase)
            || report.Category.Contains(searchText, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Opening a report resets only the threshold and the error; campus, vendor, date and other
    /// filter values carry over from the previous report.
    /// </summary>
    private void OpenParameters(ReportDefinition report)
    {
        selectedReport = report;
        threshold = report.DefaultThreshold;
        parameterError = null;
    }

    /// <summary>
    /// Clearing the selected report closes the parameter dialog, and after that Uses returns false
    /// for every parameter kind.
    /// </summary>
    private void CloseParameters()
    {
        selectedReport = null!;
        parameterError = null;
    }

    /// <summary>
    /// Reads the selected report's parameter flags, so every filter below is gated by whichever
    /// report is open.
    /// </summary>
    private bool Uses(ParameterKind kind) => selectedReport is not null && selectedReport.Parameters.HasFlag(kind);

    private static string ParameterSummary(ReportDefinition report)
    {
        // Walks every ParameterKind except None, keeps the flags the report sets, and gives two of
        // them spaced labels; the other kinds print their enum names.
        var names = Enum.GetValues<ParameterKind>().Where(kind => kind != ParameterKind.None && report.Parameters.HasFlag(kind))
            .Select(kind => kind switch
            {
                ParameterKind.PaymentMode => "Payment mode",
                ParameterKind.DateRange => "Date range",
                _ => kind.ToString()
            })
            .ToArray();
        // A report with no parameter flags shows "No parameters" rather than an empty string.
        return names.Length == 0 ? "No parameters" : string.Join(", ", names);
    }

    // ---- running ----------------------------------------------------------

    private async Task RunReportAsync()
    {
        // Running with no report selected does nothing.
        if (selectedReport is not { } report)
        {
            return;
        }

        // Validation happens before any loading and sets an error that keeps the dialog open; the
        // date check only applies when the report takes a date range.
        if (Uses(ParameterKind.DateRange) && fromDate > toDate)
        {
            parameterError = "From date cannot be later than To date.";
            return;
        }
        // For top-N reports this also stops a zero count, because the threshold doubles as N.
        if (Uses(ParameterKind.Threshold) && threshold <= 0)
        {
            parameterError = "Threshold must be greater than zero.";
            return;
        }

        // Clears any earlier validation error so the check after reloading only sees a load
        // failure.
        isRunning = true;
        parameterError = null;
        try
        {
            // The snapshot is reloaded on every run so results use current data; a failed load
            // leaves the dialog open with its message and produces no result.
            await LoadSnapshotAsync();
            if (parameterError is not null)
            {
                return;
            }

            // BuildRows and Parameters both read selectedReport through Uses, so they must run
            // before the next line clears it; swapped, every filter would be ignored and the
            // parameter list would be empty.
            result = new ReportResult(report, BuildRows(report), Parameters(), DateTime.Now,
                "Generated from the expense transactions, approvals, decisions, journals, policies and audit events you are authorized to view.");
            // Clearing the selection closes the dialog once a result exists.
            selectedReport = null!;
        }
        finally
        {
            // Runs on both success and the early return after a load failure, so the running state
            // never sticks.
            isRunning = false;
        }
    }

    /// <summary>
    /// The mode picks the row builder and the key picks its variant; any mode not listed falls
    /// through to the trend builder.
    /// </summary>
    private IReadOnlyCollection<ReportRow> BuildRows(ReportDefinition report) => report.Mode switch
    {
        ReportMode.Transaction => TransactionRows(report.Key),
        ReportMode.Summary => SummaryRows(report.Key),
        ReportMode.Approval => ApprovalRows(report.Key),
        ReportMode.ApprovalSummary => ApprovalSummaryRows(report.Key),
        ReportMode.Decision => DecisionRows(report.Key),
        ReportMode.Journal => JournalRows(report.Key),
        ReportMode.JournalSummary => JournalSummaryRows(report.Key),
        ReportMode.Policy => PolicyRows(report.Key),
        ReportMode.Category => CategoryRows(),
        ReportMode.Audit => AuditRows(),
        ReportMode.Duplicate => DuplicateRows(),
        ReportMode.Quality => QualityRows(),
        _ => TrendRows(report.Key)
    };

    /// <summary>
    /// Records only the parameters the report declares, showing the chosen value or an "All ..."
    /// label when it is left unset.
    /// </summary>
    private IReadOnlyCollection<ReportParameter> Parameters()
    {
        var parameters = new List<ReportParameter>();
        // Ids of zero or less mean "all"; an id not found among the options is shown as the number
        // itself.
        string Name(IEnumerable<LovOption> options, long id, string all) => id <= 0 ? all : options.FirstOrDefault(option => option.Id == id)?.Name ?? id.ToString();
        string Value(string? value, string all) => string.IsNullOrWhiteSpace(value) ? all : value;
        if (Uses(ParameterKind.Campus)) parameters.Add(new("Campus", Name(CampusOptions, campusId, "All accessible campuses")));
        if (Uses(ParameterKind.Category)) parameters.Add(new("Expense category", Name(CategoryOptions, categoryId, "All categories")));
        if (Uses(ParameterKind.Vendor)) parameters.Add(new("Vendor", Value(vendorName, "All vendors")));
        if (Uses(ParameterKind.PaymentMode)) parameters.Add(new("Payment mode", Value(paymentMode, "All payment modes")));
        if (Uses(ParameterKind.Status)) parameters.Add(new("Workflow status", Value(status, "All statuses")));
        if (Uses(ParameterKind.Policy)) parameters.Add(new("Approval policy", Name(PolicyOptions, policyId, "All policies")));
        if (Uses(ParameterKind.Account)) parameters.Add(new("GL account", Name(AccountOptions, accountId, "All accounts")));
        if (Uses(ParameterKind.Action)) parameters.Add(new("Audit action", Value(actionName, "All actions")));
        // Dates print as day, short month and year, for example "01 Mar 2025 - 31 Mar 2025".
        if (Uses(ParameterKind.DateRange)) parameters.Add(new("Date range", $"{fromDate:dd MMM yyyy} - {toDate:dd MMM yyyy}"));
        // The threshold is shown with two decimals, even when it is used as a count.
        if (Uses(ParameterKind.Threshold)) parameters.Add(new("Threshold / top N", threshold.ToString("N2")));
        return parameters;
    }

    /// <summary>
    /// Both ends are inclusive and only the date part is compared, so an event at 23:59 on toDate
    /// still matches.
    /// </summary>
    private bool InDate(DateTime value) => !Uses(ParameterKind.DateRange) || (DateOnly.FromDateTime(value) >= fromDate && DateOnly.FromDateTime(value) <= toDate);

    /// <summary>
    /// A blank filter matches everything; otherwise the match is exact apart from case, so a null
    /// value fails any non-blank filter.
    /// </summary>
    private static bool Same(string? value, string? filter) => string.IsNullOrWhiteSpace(filter) || string.Equals(value, filter, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// A transaction with no journal entry is "Unposted"; otherwise it takes the journal's status,
    /// falling back to "Posted".
    /// </summary>
    private static string PostingState(ExpenseReportTransactionRowResponse row) => row.PostedJournalEntryId is null ? "Unposted" : row.JournalStatus ?? "Posted";

    /// <summary>
    /// Days from submission to completion, or to now while the request is open.
    /// </summary>
    private static decimal ElapsedDays(ExpenseReportApprovalRowResponse row) => (decimal)Math.Floor(((row.CompletedAt ?? DateTime.Now) - row.SubmittedAt).TotalDays);

    /// <summary>
    /// Each filter applies only when the running report takes it; zero ids and blank text mean all.
    /// </summary>
    private bool MatchesTransaction(ExpenseReportTransactionRowResponse row) =>
        (!Uses(ParameterKind.Campus) || campusId <= 0 || row.CampusId == campusId)
        && (!Uses(ParameterKind.Category) || categoryId <= 0 || row.ExpenseCategoryId == categoryId)
        && (!Uses(ParameterKind.Vendor) || Same(row.VendorName, vendorName))
        && (!Uses(ParameterKind.PaymentMode) || Same(row.PaymentMode, paymentMode))
        && (!Uses(ParameterKind.Status) || Same(PostingState(row), status))
        && InDate(row.ExpenseDate);

    /// <summary>
    /// Decision reports match their status and dates on the decisions themselves.
    /// </summary>
    private bool MatchesApproval(ExpenseReportApprovalRowResponse row)
    {
        // In decision mode, approvals are not filtered by status or submission date, because those
        // filters apply to the decisions instead.
        var decisionMode = selectedReport?.Mode == ReportMode.Decision;
        return (!Uses(ParameterKind.Campus) || campusId <= 0 || row.CampusId == campusId)
            && (!Uses(ParameterKind.Category) || categoryId <= 0 || row.ExpenseCategoryId == categoryId)
            && (!Uses(ParameterKind.Vendor) || Same(row.VendorName, vendorName))
            && (!Uses(ParameterKind.PaymentMode) || Same(row.PaymentMode, paymentMode))
            && (!Uses(ParameterKind.Status) || decisionMode || Same(row.Status, status))
            && (!Uses(ParameterKind.Policy) || policyId <= 0 || row.ApprovalPolicyId == policyId)
            && (decisionMode || InDate(row.SubmittedAt));
    }

    /// <summary>
    /// Nine cells per transaction, with the expense id shown as "EXP-" plus the number and a
    /// missing vendor shown as "Unspecified".
    /// </summary>
    private ReportRow TransactionRow(ExpenseReportTransactionRowResponse row) => R(
        Text(row.ExpenseDate.ToString("dd MMM yyyy")), Text($"EXP-{row.ExpenseId}"), Text(row.CategoryName), Text(row.CampusName),
        Text(row.VendorName ?? "Unspecified"), Money(row.Amount), Text(row.PaymentMode), Text(row.ReferenceNumber), Text(PostingState(row)));

    /// <summary>
    /// Registers by key: threshold and top-N reports rank by amount, exception registers keep only
    /// the rows missing a reference, vendor or journal; the rest list every match, newest first.
    /// </summary>
    private IReadOnlyCollection<ReportRow> TransactionRows(string key)
    {
        // The query stays lazy here; the key switch narrows and orders it before it is
        // materialized.
        var rows = snapshot.Transactions.Where(MatchesTransaction);
        rows = key switch
        {
            "high-value" => rows.Where(row => row.Amount >= threshold).OrderByDescending(row => row.Amount),
            "high-cash" => rows.Where(row => string.Equals(row.PaymentMode, "Cash", StringComparison.OrdinalIgnoreCase) && row.Amount >= threshold).OrderByDescending(row => row.Amount),
            "top-spend" => rows.OrderByDescending(row => row.Amount).Take((int)threshold),
            "missing-reference" => rows.Where(row => string.IsNullOrWhiteSpace(row.ReferenceNumber)).OrderByDescending(row => row.ExpenseDate),
            "missing-vendor" => rows.Where(row => string.IsNullOrWhiteSpace(row.VendorName)).OrderByDescending(row => row.ExpenseDate),
            "unposted" or "posting-queue" => rows.Where(row => row.PostedJournalEntryId is null).OrderBy(row => row.ExpenseDate),
            _ => rows.OrderByDescending(row => row.ExpenseDate).ThenByDescending(row => row.ExpenseId)
        };
        // ToArray runs the filters once, against the snapshot as it is at that moment.
        return rows.Select(TransactionRow).ToArray();
    }

    /// <summary>
    /// Groups by day or month (in date order) or by category, campus, vendor, payment mode, creator
    /// or posting state (largest total first); vendor-summary keeps vendors at or above the
    /// threshold. Share is each group's part of the grand total.
    /// </summary>
    private IReadOnlyCollection<ReportRow> SummaryRows(string key)
    {
        // Materialized because the rows are read again for the total and for each group.
        var rows = snapshot.Transactions.Where(MatchesTransaction).ToArray();
        // The floor of 1 keeps the share from dividing by zero; with totals of 250 and 750 the
        // shares are 25.0% and 75.0%.
        var total = Math.Max(1, rows.Sum(row => row.Amount));
        // Day and month keys use year-first text, so ordering by key is chronological; the label
        // is reformatted for display further on.
        var groups = key switch
        {
            "daily-summary" => rows.GroupBy(row => row.ExpenseDate.ToString("yyyy-MM-dd")).OrderBy(group => group.Key),
            "monthly-summary" => rows.GroupBy(row => row.ExpenseDate.ToString("yyyy-MM")).OrderBy(group => group.Key),
            "category-summary" => rows.GroupBy(row => row.CategoryName ?? "Uncategorized").OrderByDescending(group => group.Sum(row => row.Amount)),
            "campus-summary" => rows.GroupBy(row => row.CampusName).OrderByDescending(group => group.Sum(row => row.Amount)),
            "vendor-summary" => rows.GroupBy(row => row.VendorName ?? "Unspecified").Where(group => group.Sum(row => row.Amount) >= threshold).OrderByDescending(group => group.Sum(row => row.Amount)),
            "payment-mix" => rows.GroupBy(row => row.PaymentMode ?? "Unspecified").OrderByDescending(group => group.Sum(row => row.Amount)),
            "staff-summary" => rows.GroupBy(row => row.CreatedBy ?? "Unassigned").OrderByDescending(group => group.Sum(row => row.Amount)),
            _ => rows.GroupBy(PostingState).OrderByDescending(group => group.Sum(row => row.Amount))
        };
        // Each group gives eight cells: label, count, total, average, minimum, maximum, number
        // posted and share of the grand total.
        return groups.Select(group => R(
            Text(key switch
            {
                "daily-summary" => group.First().ExpenseDate.ToString("dd MMM yyyy"),
                "monthly-summary" => group.First().ExpenseDate.ToString("MMM yyyy"),
                _ => group.Key
            }),
            Number(group.Count()),
            Money(group.Sum(row => row.Amount)),
            Money(group.Average(row => row.Amount)),
            Money(group.Min(row => row.Amount)),
            Money(group.Max(row => row.Amount)),
            Number(group.Count(row => row.PostedJournalEntryId is not null)),
            Percent(group.Sum(row => row.Amount) * 100 / total)
        )).ToArray();
    }

    /// <summary>
    /// Approval registers by key: open (Pending, NotStarted), approved (Approved, Paid), rejected or
    /// returned, at or past the threshold in elapsed days, or routed through several stages.
    /// </summary>
    private IReadOnlyCollection<ReportRow> ApprovalRows(string key)
    {
        // Rows are filtered by MatchesApproval, which in this mode applies status and submission
        // date.
        var rows = snapshot.Approvals.Where(MatchesApproval);
        // The approved and rejected lists accept two status values each, matched exactly and with
        // case.
        rows = key switch
        {
            "pending-approvals" => rows.Where(row => row.Status is "Pending" or "NotStarted").OrderBy(row => row.SubmittedAt),
            "approved-approvals" => rows.Where(row => row.Status is "Approved" or "Paid"),
            "rejected-returned" => rows.Where(row => row.Status is "Rejected" or "Returned"),
            "approval-sla" => rows.Where(row => ElapsedDays(row) >= threshold).OrderByDescending(ElapsedDays),
            "multi-stage" => rows.Where(row => row.StageCount > 1),
            _ => rows
        };
        // Pending and SLA lists keep their own order (oldest first and longest elapsed first);
        // every other key is ordered by newest submission.
        if (key is not ("pending-approvals" or "approval-sla"))
        {
            rows = rows.OrderByDescending(row => row.SubmittedAt);
        }
        // The final cell is the elapsed day count, using the current time for open requests.
        return rows.Select(row => R(
            Text(row.ApprovalRequestId.ToString()), Text(row.SubmittedAt.ToString("dd MMM yyyy")), Text(row.CampusName), Text(row.CategoryName),
            Text(row.VendorName ?? "Unspecified"), Money(row.Amount), Text(row.PolicyName), Text(row.CurrentStageName),
            Text(row.Status), Number(ElapsedDays(row)))).ToArray();
    }

    /// <summary>
    /// Campus and action filters apply here whenever they are set, without checking the report's
    /// parameter flags; only the date filter is gated by InDate.
    /// </summary>
    private IReadOnlyCollection<ReportRow> AuditRows() => snapshot.AuditEvents
        .Where(row => (campusId <= 0 || row.CampusId == campusId) && Same(row.ActionName, actionName) && InDate(row.OccurredAt))
        .OrderByDescending(row => row.OccurredAt)
        .Select(row => R(Text(row.OccurredAt.ToString("dd MMM yyyy hh:mm tt")), Text(row.ApprovalRequestId.ToString()), Text(row.ActionName),
            Text(row.PerformedBy ?? $"User {row.PerformedByUserId}"), Text(row.CampusName), Text(AccountingReports.AuditDetails(row.DetailsJson)), Text(row.FinanceAuditEventId.ToString())))
        .ToArray();

    /// <summary>
    /// Expenses of one date, vendor and amount seen more than once; expenses without a vendor are
    /// left out, since no vendor can be matched.
    /// </summary>
    private IReadOnlyCollection<ReportRow> DuplicateRows() => snapshot.Transactions
        .Where(row => MatchesTransaction(row) && !string.IsNullOrWhiteSpace(row.VendorName))
        .GroupBy(row => (row.ExpenseDate.Date, Vendor: row.VendorName!.Trim().ToUpperInvariant(), row.Amount))
        .Where(group => group.Count() > 1)
        .OrderByDescending(group => group.Key.Date)
        .Select(group => R(
            Text(group.Key.Date.ToString("dd MMM yyyy")), Text(group.First().VendorName), Money(group.Key.Amount), Number(group.Count()),
            Text(string.Join(", ", group.Select(row => row.ExpenseId))),
            Text(string.Join(", ", group.Select(row => row.CreatedBy ?? "Unassigned").Distinct())),
            Text("Same date, vendor and amount: confirm the supporting documents.")))
        .ToArray();

    /// <summary>
    /// For each matching transaction, lists which of vendor, reference and description are blank,
    /// dropping the nulls so a row missing vendor and reference shows "Vendor, Reference"; complete
    /// rows are left out.
    /// </summary>
    private IReadOnlyCollection<ReportRow> QualityRows() => snapshot.Transactions
        .Where(MatchesTransaction)
        .Select(row => (Row: row, Missing: new[]
        {
            string.IsNullOrWhiteSpace(row.VendorName) ? "Vendor" : null,
            string.IsNullOrWhiteSpace(row.ReferenceNumber) ? "Reference" : null,
            string.IsNullOrWhiteSpace(row.Description) ? "Description" : null
        }.OfType<string>().ToArray()))
        .Where(item => item.Missing.Length > 0)
        .OrderByDescending(item => item.Row.ExpenseDate)
        .Select(item => R(Text($"EXP-{item.Row.ExpenseId}"), Text(item.Row.ExpenseDate.ToString("dd MMM yyyy")), Text(item.Row.CategoryName),
            Text(item.Row.CampusName), Money(item.Row.Amount), Text(string.Join(", ", item.Missing)), Text(item.Row.CreatedBy ?? "Unassigned")))
        .ToArray();

    /// <summary>
    /// Monthly rows by category, campus or overall; vendor-concentration instead ranks the top N
    /// vendors by spend, its first cell giving the rank and share of all spend.
    /// </summary>
    private IReadOnlyCollection<ReportRow> TrendRows(string key)
    {
        // Materialized because the vendor-concentration branch and the monthly grouping both read
        // it more than once.
        var rows = snapshot.Transactions.Where(MatchesTransaction).ToArray();
        // Builds one row of eight cells from a group: label, dimension, count, total, average,
        // distinct vendors ignoring case, posted count and posted percentage.
        ReportRow Row(string first, string dimension, IEnumerable<ExpenseReportTransactionRowResponse> items)
        {
            var list = items.ToArray();
            var posted = list.Count(row => row.PostedJournalEntryId is not null);
            return R(Text(first), Text(dimension), Number(list.Length), Money(list.Sum(row => row.Amount)), Money(list.Average(row => row.Amount)),
                Number(list.Select(row => row.VendorName).Where(name => !string.IsNullOrWhiteSpace(name)).Distinct(StringComparer.OrdinalIgnoreCase).Count()),
                Number(posted), Percent(posted * 100m / list.Length));
        }

        if (key == "vendor-concentration")
        {
            // The floor of 1 keeps the share calculation from dividing by zero.
            var total = Math.Max(1, rows.Sum(row => row.Amount));
            return rows.GroupBy(row => row.VendorName ?? "Unspecified")
                .OrderByDescending(group => group.Sum(row => row.Amount))
                .Take((int)threshold)
                .Select((group, index) => Row($"#{index + 1} ({group.Sum(row => row.Amount) * 100 / total:N1}% of spend)", group.Key, group))
                .ToArray();
        }

        // The default dimension is a constant, so overall trends form one group per month.
        Func<ExpenseReportTransactionRowResponse, string> dimension = key switch
        {
            "category-trend" => row => row.CategoryName ?? "Uncategorized",
            "campus-trend" => row => row.CampusName,
            _ => _ => "All expenses"
        };
        // Each expense is keyed by the first day of its month and its dimension, then ordered by
        // month and by dimension within the month.
        return rows.GroupBy(row => (Month: new DateTime(row.ExpenseDate.Year, row.ExpenseDate.Month, 1), Dimension: dimension(row)))
            .OrderBy(group => group.Key.Month).ThenBy(group => group.Key.Dimension)
            .Select(group => Row(group.Key.Month.ToString("MMM yyyy"), group.Key.Dimension, group))
            .ToArray();
    }

    /// <summary>
    /// Short factory for report definitions, passing every argument straight to the constructor.
    /// </summary>
    private static ReportDefinition D(string key, string name, string category, string description, string hint, string icon, ReportMode mode,
        IReadOnlyCollection<string> columns, ParameterKind parameters, decimal defaultThreshold) =>
        new(key, name, category, description, hint, icon, mode, columns, parameters, defaultThreshold);

    private static ReportRow R(params ReportCell[] cells) => new(cells);
    /// <summary>
    /// Blank text becomes "-"; the second argument is false for text cells and true for the numeric
    /// cells below.
    /// </summary>
    private static ReportCell Text(string? value) => new(string.IsNullOrWhiteSpace(value) ? "-" : value, false);
    /// <summary>
    /// Counts are formatted with no decimals, so 2.5 elapsed days would show as a rounded whole
    /// number.
    /// </summary>
    private static ReportCell Number(decimal value) => new(value.ToString("N0"), true);
    private static ReportCell Money(decimal value) => new(value.ToString("N2"), true);
    /// <summary>
    /// Percent values arrive already multiplied by 100, so 25 prints as "25.0%".
    /// </summary>
    private static ReportCell Percent(decimal value) => new(value.ToString("N1") + "%", true);

    // ---- export and print -------------------------------------------------

    /// <summary>
    /// The sheet opens with one row of report, time and user, then one row per parameter, an empty
    /// separator row, and one row per result row keyed by column name.
    /// </summary>
    private static List<Dictionary<string, string>> ExcelRows(ReportResult result, string runBy)
    {
        // The header row holds the report name, run time and user under their own keys.
        var rows = new List<Dictionary<string, string>>
        {
            new() { ["Report"] = result.Definition.Name, ["Generated"] = result.RunAt.ToString("dd-MMM-yyyy hh:mm tt"), ["Run by"] = runBy }
        };
        // Each parameter becomes its own one-entry row keyed by its label.
        rows.AddRange(result.Parameters.Select(parameter => new Dictionary<string, string> { [parameter.Label] = parameter.Value }));
        // The empty dictionary is the blank separator row between parameters and data.
        rows.Add([]);
        // Cells pair with columns by position, and a missing cell becomes an empty string;
        // DistinctBy keeps the first of any repeated column name so ToDictionary does not throw on
        // a duplicate key.
        rows.AddRange(result.Rows.Select(row => result.Definition.Columns
            .Select((column, index) => (column, value: row.Cells.ElementAtOrDefault(index)?.Value ?? ""))
            .DistinctBy(pair => pair.column)
            .ToDictionary(pair => pair.column, pair => pair.value)));
        return rows;
    }

    private async Task ExportToExcelAsync()
    {
        // Export does nothing until a report has been run.
        if (result is null)
        {
            return;
        }

        // The file name joins the report key and the run time as yyyyMMdd_HHmmss, for example
        // "top-spend_" followed by that stamp and ".xlsx".
        await Js.InvokeVoidAsync("downloadExcelData", result.Definition.Key + "_" + result.RunAt.ToString("yyyyMMdd_HHmmss") + ".xlsx", ExcelRows(result, RunBy));
    }

    /// <summary>
    /// Calls the browser's print function on the page as currently rendered.
    /// </summary>
    private async Task PrintAsync() => await Js.InvokeVoidAsync("print");
}
