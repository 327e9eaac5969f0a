/*
 * Builds a browser-side catalog of payroll, statutory, management and configuration reports and
 * runs the chosen one against a payroll snapshot fetched from the API. Initialization checks the
 * session and route access, then loads campuses and the choice lists. A run validates the
 * parameters, reloads the snapshot, filters it in memory by the shared parameter fields, and
 * builds rows in a branch chosen by the report's name. The finished result is kept for display and
 * can be exported to Excel or printed through JavaScript calls.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

public partial class FinancePayrollReports
{
    /// <summary>
    /// Uses checks a report's set of these kinds to decide which inputs are validated and which
    /// parameter labels appear in the result. No catalog entry lists None.
    /// </summary>
    private enum ParameterKind { None, Campus, Designation, Status, Policy, Component, Action, DateRange, Threshold }
    /// <summary>
    /// Name is the key RunReportAsync branches on, so a renamed entry falls to the final else
    /// branch and runs with no rows. Row cells line up with Columns by position.
    /// </summary>
    private sealed record ReportDefinition(string Category, string Name, string Description, string Icon, string Hint, HashSet<ParameterKind> Parameters, string[] Columns);
    /// <summary>
    /// A label and value pair shown with the result and written as a header line in the Excel
    /// export.
    /// </summary>
    private sealed record ReportParameter(string Label, string Value);
    private sealed record ReportRow(IReadOnlyList<ReportCell> Cells);
    /// <summary>
    /// Row builds every cell with the default, so IsNumeric stays false for rows built in this
    /// class.
    /// </summary>
    private sealed record ReportCell(string Value, bool IsNumeric = false);
    /// <summary>
    /// RunAt is local time from DateTime.Now, and SourceNote is the explanatory text chosen by the
    /// report branch.
    /// </summary>
    private sealed record ReportResult(ReportDefinition Definition, IReadOnlyList<ReportParameter> Parameters, IReadOnlyList<string> Columns, IReadOnlyList<ReportRow> Rows, DateTime RunAt, string SourceNote);
    /// <summary>
    /// For campus and policy selections, an Id of 0 stands for all.
    /// </summary>
    private sealed record LovOption(long Id, string Name, string Code = "");

    /// <summary>
    /// Supplies the session, the campus list and the payroll report snapshot.
    /// </summary>
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Used for browser alerts, the Excel download helper and printing.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Catalog order is the display order. Each Name must match a branch in RunReportAsync, and
    /// each Columns list must match the cell order that branch builds.
    /// </summary>
    private static readonly IReadOnlyList<ReportDefinition> Reports =
    [
        Report("Payroll Reports", "Payroll Register", "Full staff-wise earnings, deductions, adjustments, and net pay", "bi-journal-bookmark", "Select campus, designation, and workflow status. Mixed campus/status and all-designation requests require Finance Payroll elevated access.", P(ParameterKind.Campus, ParameterKind.Designation, ParameterKind.Status), Columns("Staff No", "Staff Name", "Designation", "Campus", "Gross", "Deductions", "Net", "Status")),
        Report("Payroll Reports", "Payroll Summary", "Department/campus totals for payroll cost and payout status", "bi-grid", "Summary excludes cancelled payrolls and can be narrowed by campus, designation, and status.", P(ParameterKind.Campus, ParameterKind.Designation, ParameterKind.Status), Columns("Campus", "Designation", "Run Status", "Staff", "Earnings", "Deductions", "Net Pay")),
        Report("Government Statements", "FED Return", "Federal Excise Duty report by campus, designation, and status", "bi-buildings", "Run status includes all payroll stages. Limit campus/designation when preparing return-specific schedules.", P(ParameterKind.Campus, ParameterKind.Designation, ParameterKind.Status), Columns("Staff No", "Staff Name", "Designation", "Campus", "Gross", "FED", "Net", "Status")),
        Report("Government Statements", "Income Tax Deductions", "Tax deduction and net-pay schedule for selected payrolls", "bi-receipt-cutoff", "Produces the statement layout to review before the external payroll portal step.", P(ParameterKind.Campus, ParameterKind.Designation, ParameterKind.Status), Columns("Staff No", "Staff Name", "Designation", "Campus", "Tax", "FED", "Deductions", "Net Pay")),
        Report("Government Statements", "EOBI", "Contribution schedule by campus, designation, or status", "bi-shield-check", "Use restricted filtering for government schedules. Administrators can request a complete all-staff schedule when access permits.", P(ParameterKind.Campus, ParameterKind.Designation, ParameterKind.Status), Columns("Staff No", "Staff Name", "Designation", "Campus", "EOBI", "Gross", "Net", "Status")),
        Report("Government Statements", "PESSI", "Contribution schedule and payroll basis for review", "bi-shield-heart", "PESSI amounts depend on component setup and selected payroll run status.", P(ParameterKind.Campus, ParameterKind.Designation, ParameterKind.Status), Columns("Staff No", "Staff Name", "Designation", "Campus", "PESSI", "Gross", "Net", "Status")),
        Report("Government Statements", "PEC WPPF", "WPPF schedule by campus, designation, or status", "bi-cash-stack", "WPPF values are extracted from payroll details. Confirm the configured WPPF component before filing.", P(ParameterKind.Campus, ParameterKind.Designation, ParameterKind.Status), Columns("Staff No", "Staff Name", "Designation", "Campus", "WPPF", "Gross", "Net", "Status")),
        Report("Government Statements", "PEC Pension", "Pension contribution schedule by campus, designation, or status", "bi-bank", "Pension contribution uses the configured pension component in each payroll item.", P(ParameterKind.Campus, ParameterKind.Designation, ParameterKind.Status), Columns("Staff No", "Staff Name", "Designation", "Campus", "Pension", "Gross", "Net", "Status")),
        Report("Payroll Management Reports", "Payroll Status Dashboard", "Workflow stage, progress, net pay, approval policy, and schedule", "bi-kanban", "A payroll can match one status or the complete datebase. Progress buckets provide a quick escalation view.", P(ParameterKind.Campus, ParameterKind.Status, ParameterKind.Policy), Columns("Campus", "Run Status", "Progress", "Staff", "Net Pay", "Policy", "Latest Step")),
        Report("Payroll Management Reports", "Approval Timeline", "Payroll workflow log with role, date, and remarks", "bi-diagram-3", "Use date range for a list of dates or month. Campus scoping and policy filtering are part of this report.", P(ParameterKind.DateRange, ParameterKind.Campus, ParameterKind.Action), Columns("Month", "Campus", "Policy", "Step", "Staff", "Action", "Date and Time", "Remarks")),
        Report("Payroll Management Reports", "Payroll Audit Register", "Immutable payroll lifecycle audit entries", "bi-clock-history", "Action filters cover create, calculate, generate, submit, approve, mark paid, reopen, and other recorded actions.", P(ParameterKind.DateRange, ParameterKind.Campus, ParameterKind.Action), Columns("Date and Time", "Campus", "Action", "Month", "Remarks", "Performed By")),
        Report("Payroll Management Reports", "Rejected and Reopened Payrolls", "Returned items, rejection history, and reopen tracking", "bi-arrow-return-left", "Threshold controls the reopened-run cutoff. Rejection rows still use the selected date range when supplied.", P(ParameterKind.DateRange, ParameterKind.Campus, ParameterKind.Policy, ParameterKind.Threshold), Columns("Month", "Campus", "Policy", "Status", "Reopen Count", "Latest Action", "Rejected On", "Rejected By", "Reason")),
        Report("Configuration", "Designation Payroll Report", "Designation mapping with assigned staff payroll footprint", "bi-person-lines-fill", "Designation controls filter on the selected mapping. Campus filtering applies to assigned staff payroll rows.", P(ParameterKind.Campus, ParameterKind.Designation), Columns("Campus", "Designation", "Is Management", "Is Visible", "Staff", "Latest Run")),
        Report("Configuration", "Payroll Schedule Monitor", "Schedule path, reminders, and latest payroll run history", "bi-calendar2-check", "Schedule controls filter latest payroll runs only; schedule-only campuses remain visible for configuration review.", P(ParameterKind.Campus, ParameterKind.Status), Columns("Campus", "Schedule Status", "Query Path", "Pay Dates", "Reminders", "Latest Status", "Progress")),
        Report("Configuration", "Approval Policy Report", "Policy members, step coverage, and latest policy workload", "bi-diagram-2", "Policy controls filter runs, but step and member completeness rows are always shown for selected policies.", P(ParameterKind.Policy, ParameterKind.DateRange), Columns("Policy", "Code", "Steps", "Members", "Member Name", "Member Role", "Runs", "Net Pay")),
        Report("Configuration", "Designation and Payroll Component Report", "Designation mappings and active component setup", "bi-sliders2", "Designation controls filter component rows to that designation while keeping organization-wide components visible.", P(ParameterKind.Designation, ParameterKind.Component), Columns("Campus", "Designation", "Visible", "Management", "Assigned Staff", "Latest Run", "Component", "Component Type", "Frequency", "Tax", "Order Status"))
    ];

    /// <summary>
    /// Cleared at the end of OnInitializedAsync once campuses and choice lists have loaded or a
    /// load error has been alerted.
    /// </summary>
    private bool isLoading = true;
    private bool isPageDownloading;
    /// <summary>
    /// Set while RunReportAsync runs and reset in its finally block, including after a validation
    /// failure.
    /// </summary>
    private bool isRunning;
    private bool IsReady;
    private bool HasAccess;
    private bool isFinanceModuleAdministrator;
    private string searchText = "";
    /// <summary>
    /// Written into the Excel export header as the user who ran the report.
    /// </summary>
    private string RunBy = "";
    /// <summary>
    /// Holds a validation or run failure message. It is cleared when the parameter panel opens or
    /// closes and at the start of each run.
    /// </summary>
    private string? parameterError;
    private ReportDefinition? selectedReport;
    private ReportResult? result;
    /// <summary>
    /// 0 means all campuses. It also scopes the snapshot request, which sends null in that case.
    /// </summary>
    private long campusId;
    private string designation = "";
    private string status = "";
    /// <summary>
    /// 0 means all policies. Branches that filter on it drop runs whose approval policy differs.
    /// </summary>
    private long policyId;
    private string componentCode = "";
    private string actionName = "";
    /// <summary>
    /// Used only by the rejected and reopened report as the minimum reopen count that keeps a run
    /// on its own.
    /// </summary>
    private decimal threshold = 30;
    /// <summary>
    /// The default range runs from the first of the current month to today, so on the 17th it
    /// covers the 1st through the 17th.
    /// </summary>
    private DateOnly fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateOnly toDate = DateOnly.FromDateTime(DateTime.Today);
    private List<LovOption> CampusOptions = [];
    private List<string> DesignationOptions = [];
    private List<string> StatusOptions = [];
    private List<LovOption> PolicyOptions = [];
    /// <summary>
    /// A tuple list, so FirstOrDefault returns a default tuple with a null Name when no code
    /// matches.
    /// </summary>
    private List<(string Code, string Name)> ComponentOptions = [];
    private List<string> ActionOptions = [];

    private static ReportDefinition Report(string category, string name, string description, string icon, string hint, HashSet<ParameterKind> parameters, string[] columns) => new(category, name, description, icon, hint, parameters, columns);
    /// <summary>
    /// Builds the parameter set from the listed kinds, and any repeated kind collapses into one
    /// entry.
    /// </summary>
    private static HashSet<ParameterKind> P(params ParameterKind[] kinds) => [.. kinds];
    private static string[] Columns(params string[] columns) => columns;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The client must be initialized before IsAuthenticated and Session are read. An
            // unauthenticated or unauthorized user returns before any data request.
            await ApiClient.InitializeAsync();
            IsReady = ApiClient.IsAuthenticated;
            if (!IsReady) return;
            RunBy = ApiClient.Session?.DisplayName ?? "Administrator";
            // Access is decided by the route check for this page's path, using the session roles
            // and permissions.
            HasAccess = RoleAccessMatrix.CanAccessRoute("/finance/payroll/reports", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
            if (!HasAccess) return;

            // Campuses are sorted by name. They must load before LoadLovs so the campus names can
            // label results.
            CampusOptions = (await ApiClient.GetFinanceCampusesAsync()).Select(c => new LovOption(c.CampusId, c.CampusName)).OrderBy(c => c.Name).ToList();
            await LoadLovs();
        }
        catch (Exception ex)
        {
            // Any load failure is shown as a browser alert, and the page keeps whatever lists had
            // already loaded.
            await Js.InvokeVoidAsync("alert", "Error loading payroll reports: " + ex.Message);
        }
        isLoading = false;
    }

    /// <summary>
    /// Starts with eight empty lists so that filters run before the first load produce empty
    /// results rather than null errors.
    /// </summary>
    private PayrollReportSnapshotResponse snapshot = new([], [], [], [], [], [], [], []);

    /// <summary>
    /// Every choice list comes from the payroll reporting snapshot; values are de-duplicated
    /// ignoring case and sorted.
    /// </summary>
    private async Task LoadLovs()
    {
        // The selected campus narrows the snapshot on the server, and 0 requests every campus by
        // sending null.
        snapshot = await ApiClient.GetPayrollReportSnapshotAsync(campusId > 0 ? campusId : null);
        // Distinct keeps the first spelling it meets, so "Teacher" and "teacher" become a single
        // option.
        DesignationOptions = snapshot.StaffLines.Select(x => x.DesignationName).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList();
        StatusOptions = snapshot.Runs.Select(x => x.Status).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList();
        // Policies are not de-duplicated here. They are ordered by name and keyed by their
        // approval policy id.
        PolicyOptions = snapshot.Policies.Select(x => new LovOption(x.ApprovalPolicyId, x.PolicyName)).OrderBy(x => x.Name).ToList();
        // Only active components are offered, and they keep snapshot order.
        ComponentOptions = snapshot.Components.Where(x => x.IsActive).Select(x => (x.ComponentCode, x.ComponentName)).ToList();
        // Audit action names and approval decision values are merged, so one action filter serves
        // both the audit register and the approval timeline.
        ActionOptions = snapshot.AuditEvents.Select(x => x.ActionName).Concat(snapshot.Decisions.Select(x => x.Decision)).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList();
    }

    /// <summary>
    /// A blank search shows the whole catalog. Otherwise the text is matched case-insensitively
    /// against name, description or category.
    /// </summary>
    private IEnumerable<ReportDefinition> FilteredReports => string.IsNullOrWhiteSpace(searchText) ? Reports : Reports.Where(r => r.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase) || r.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase) || r.Category.Contains(searchText, StringComparison.OrdinalIgnoreCase));
    /// <summary>
    /// Parameter values stay as set for the previous report, and only the error is reset.
    /// </summary>
    private void OpenParameters(ReportDefinition report) { selectedReport = report; parameterError = null; }
    private void CloseParameters() { selectedReport = null; parameterError = null; }
    /// <summary>
    /// False when no report is selected, so every parameter check fails in that case.
    /// </summary>
    private bool Uses(ParameterKind kind) => selectedReport?.Parameters.Contains(kind) == true;

    /// <summary>
    /// The catalog line naming a report's parameters, in catalog order: "Campus, Designation, Status".
    /// </summary>
    private static string ParameterSummary(ReportDefinition report) =>
        report.Parameters.Count == 0 ? "No parameters" : string.Join(", ", report.Parameters.Select(kind => kind == ParameterKind.DateRange ? "Date range" : kind.ToString()));

    /// <summary>
    /// Validates the parameters, reloads the snapshot, narrows runs and staff lines by the shared
    /// filters, records the parameter labels, and then builds rows in the branch for the selected
    /// report name before storing the result.
    /// </summary>
    private async Task RunReportAsync()
    {
        if (selectedReport is null) return;
        isRunning = true;
        parameterError = null;
        try
        {
            // Checked only for reports that take a date range. For example, a From of the 10th
            // with a To of the 5th stops the run before any data is loaded.
            if (Uses(ParameterKind.DateRange) && fromDate > toDate)
            {
                parameterError = "From date cannot be later than To date.";
                return;
            }
            // A zero or negative threshold is rejected only for reports that declare a threshold.
            if (Uses(ParameterKind.Threshold) && threshold <= 0)
            {
                parameterError = "Threshold must be greater than zero.";
                return;
            }

            // Reloading here makes each run reflect current server data and the current campus
            // choice, and also refreshes the choice lists.
            await LoadLovs();
            // Campus and status filters apply to every report here. Designation and action filters
            // are applied per report. A campus id of 0 means all campuses, and an empty status
            // means all statuses.
            var allRuns = snapshot.Runs.Where(r => campusId == 0 || r.CampusId == campusId).Where(r => string.IsNullOrWhiteSpace(status) || string.Equals(r.Status, status, StringComparison.OrdinalIgnoreCase)).ToList();
            // Staff lines are restricted to runs that passed the campus and status filters, then
            // narrowed by designation.
            var runIds = allRuns.Select(r => r.PayrollRunId).ToHashSet();
            var staffLines = snapshot.StaffLines.Where(i => runIds.Contains(i.PayrollRunId)).Where(i => string.IsNullOrWhiteSpace(designation) || string.Equals(i.DesignationName, designation, StringComparison.OrdinalIgnoreCase)).ToList();
            // Labels are added only for kinds the report declares, and always in the fixed order
            // of the checks below.
            var parameters = new List<ReportParameter>();
            // A campus id missing from the options falls back to its number as text.
            if (Uses(ParameterKind.Campus)) parameters.Add(new("Campus", campusId == 0 ? "All campuses" : CampusOptions.FirstOrDefault(c => c.Id == campusId)?.Name ?? campusId.ToString()));
            if (Uses(ParameterKind.Designation)) parameters.Add(new("Designation", string.IsNullOrWhiteSpace(designation) ? "All designations" : designation));
            if (Uses(ParameterKind.Status)) parameters.Add(new("Workflow status", string.IsNullOrWhiteSpace(status) ? "All statuses" : status));
            if (Uses(ParameterKind.Policy)) parameters.Add(new("Approval policy", policyId == 0 ? "All policies" : PolicyOptions.FirstOrDefault(p => p.Id == policyId)?.Name ?? policyId.ToString()));
            // When no component matches, the default tuple's null Name falls back to the raw code.
            if (Uses(ParameterKind.Component)) parameters.Add(new("Salary component", string.IsNullOrWhiteSpace(componentCode) ? "All components" : ComponentOptions.FirstOrDefault(c => c.Code == componentCode).Name ?? componentCode));
            if (Uses(ParameterKind.Action)) parameters.Add(new("Audit action", string.IsNullOrWhiteSpace(actionName) ? "All actions" : actionName));
            // Both dates print as two-digit day, abbreviated month and four-digit year.
            if (Uses(ParameterKind.DateRange)) parameters.Add(new("Date range", $"{fromDate:dd MMM yyyy} - {toDate:dd MMM yyyy}"));
            // Format "0" rounds to a whole number, so 12.6 shows as 13.
            if (Uses(ParameterKind.Threshold)) parameters.Add(new("Reopen threshold", threshold.ToString("0")));

            var rows = new List<ReportRow>();
            // This default note stands unless a branch below replaces it.
            var source = "Reports only return rows from your campus assignments. Mixed campus or mixed status access requires elevated payroll privileges.";

            if (selectedReport.Name is "Payroll Register")
            {
                // One row per staff line that passed the filters, with amounts formatted by Money.
                rows = staffLines.Select(item => Row([item.StaffCode, item.StaffName, item.DesignationName, item.CampusName ?? "", Money(item.GrossAmount), Money(item.DeductionAmount), Money(item.NetAmount), item.Status])).ToList();
            }
            else if (selectedReport.Name is "Payroll Summary")
            {
                // Cancelled payrolls are left out of the summary.
                rows = staffLines.Where(i => !string.Equals(i.Status, "Cancelled", StringComparison.OrdinalIgnoreCase))
                    .GroupBy(i => (Campus: i.CampusName ?? "", i.DesignationName, i.Status))
                    .Select(g => Row([g.Key.Campus, g.Key.DesignationName, g.Key.Status, g.Count().ToString(), Money(g.Sum(i => i.GrossAmount)), Money(g.Sum(i => i.DeductionAmount)), Money(g.Sum(i => i.NetAmount))])).ToList();
            }
            else if (selectedReport.Name is "Payroll Status Dashboard")
            {
                // When a policy is selected, runs with no matching approval drop out. Progress is
                // completed stages as a percentage, and Latest Step falls back to the run status
                // when there is no current stage.
                rows = allRuns.Where(run => policyId == 0 || Approval(run)?.ApprovalPolicyId == policyId)
                    .Select(run => (run, approval: Approval(run)))
                    .Select(x => Row([x.run.CampusName, x.run.Status, Progress(x.approval) + "%", x.run.EmployeeCount.ToString(), Money(x.run.NetAmount), x.approval?.PolicyName ?? "", x.approval?.CurrentStageName ?? x.run.Status])).ToList();
            }
            else if (selectedReport.Name is "Designation Payroll Report")
            {
                // Groups by campus and designation and counts distinct staff. The management and
                // visibility columns show "-", and Latest Run is the run number of the line with
                // the latest payroll month.
                rows = staffLines.GroupBy(i => (Campus: i.CampusName ?? "", i.DesignationName))
                    .Select(g => Row([g.Key.Campus, g.Key.DesignationName, "-", "-", g.Select(i => i.StaffId).Distinct().Count().ToString(), g.OrderByDescending(i => i.PayrollMonth).First().RunNumber])).ToList();
            }
            else if (selectedReport.Name is "FED Return" or "Income Tax Deductions" or "EOBI" or "PESSI" or "PEC WPPF" or "PEC Pension")
            {
                // Statement amounts are the payroll component lines whose code or name carries the
                // statement's keyword; any report name not listed explicitly falls to Pension.
                var keyword = selectedReport.Name switch
                {
                    "FED Return" => "FED",
                    "Income Tax Deductions" => "Tax",
                    "EOBI" => "EOBI",
                    "PESSI" => "PESSI",
                    "PEC WPPF" => "WPPF",
                    _ => "Pension"
                };
                // Each staff line gets one row from its own component lines, matched by both run
                // id and staff id.
                foreach (var item in staffLines)
                {
                    var components = snapshot.ComponentLines.Where(c => c.PayrollRunId == item.PayrollRunId && c.StaffId == item.StaffId).ToList();
                    // Sums component lines whose code or name contains the key, ignoring case.
                    // With "Tax", any component named with "tax" anywhere in it is counted.
                    decimal Amount(string key) => components.Where(c => c.ComponentCode.Contains(key, StringComparison.OrdinalIgnoreCase) || c.ComponentName.Contains(key, StringComparison.OrdinalIgnoreCase)).Sum(c => c.Amount);
                    var value = Amount(keyword);
                    // The income tax layout adds the FED amount as its second amount column, while
                    // the other statements show gross, net and status.
                    rows.Add(selectedReport.Name == "Income Tax Deductions"
                        ? Row([item.StaffCode, item.StaffName, item.DesignationName, item.CampusName ?? "", Money(value), Money(Amount("FED")), Money(item.DeductionAmount), Money(item.NetAmount)])
                        : Row([item.StaffCode, item.StaffName, item.DesignationName, item.CampusName ?? "", Money(value), Money(item.GrossAmount), Money(item.NetAmount), item.Status]));
                }
            }
            else if (selectedReport.Name == "Approval Timeline")
            {
                // Each run lists the decisions on its own approval request that match the action
                // filter and fall in the inclusive date range, earliest first.
                foreach (var run in allRuns)
                {
                    var approval = Approval(run);
                    foreach (var decision in snapshot.Decisions.Where(d => d.ApprovalRequestId == approval?.ApprovalRequestId)
                        .Where(d => string.IsNullOrWhiteSpace(actionName) || string.Equals(d.Decision, actionName, StringComparison.OrdinalIgnoreCase))
                        .Where(d => fromDate <= DateOnly.FromDateTime(d.DecidedAt) && DateOnly.FromDateTime(d.DecidedAt) <= toDate)
                        .OrderBy(d => d.DecidedAt))
                    {
                        // The step cell reads "Step " followed by the sequence number, a colon and
                        // the stage name, for example "Step 2: " followed by the stage name.
                        rows.Add(Row([run.PayrollMonth.ToString("MMM yyyy"), run.CampusName, approval!.PolicyName, "Step " + decision.SequenceNumber + ": " + decision.StageName, run.EmployeeCount.ToString(), decision.Decision, decision.DecidedAt.ToString("dd MMM yyyy HH:mm"), decision.Remarks ?? ""]));
                    }
                }
            }
            else if (selectedReport.Name == "Payroll Audit Register")
            {
                // Audit rows must match the campus, the action and the inclusive date range.
                rows = snapshot.AuditEvents.Where(row => (campusId == 0 || row.CampusId == campusId) && (string.IsNullOrWhiteSpace(actionName) || string.Equals(row.ActionName, actionName, StringComparison.OrdinalIgnoreCase)) && fromDate <= DateOnly.FromDateTime(row.PerformedAt) && DateOnly.FromDateTime(row.PerformedAt) <= toDate)
                    .OrderByDescending(row => row.PerformedAt)
                    .Select(row => Row([row.PerformedAt.ToString("dd MMM yyyy HH:mm"), row.CampusName ?? "", row.ActionName, row.RunNumber, row.DetailsJson, row.PerformedBy])).ToList();
            }
            else if (selectedReport.Name == "Rejected and Reopened Payrolls")
            {
                // The policy filter is checked first, then each run is kept or dropped by the
                // reopen and rejection test below.
                foreach (var run in allRuns)
                {
                    var approval = Approval(run);
                    if (policyId != 0 && approval?.ApprovalPolicyId != policyId) continue;
                    // The latest rejection in the date range, if any.
                    var rejected = snapshot.Decisions.Where(d => d.ApprovalRequestId == approval?.ApprovalRequestId && IsRejectionAction(d.Decision) && fromDate <= DateOnly.FromDateTime(d.DecidedAt) && DateOnly.FromDateTime(d.DecidedAt) <= toDate).OrderByDescending(d => d.DecidedAt).FirstOrDefault();
                    // Counts every audit event for the run whose action name contains "Reopen",
                    // ignoring case and regardless of the date range.
                    var reopenCount = snapshot.AuditEvents.Count(e => e.PayrollRunId == run.PayrollRunId && e.ActionName.Contains("Reopen", StringComparison.OrdinalIgnoreCase));
                    // A run is kept only if its reopen count reaches the threshold, its current
                    // status is "Rejected", or a rejection falls in the date range.
                    if (reopenCount < (double)threshold && run.Status != "Rejected" && rejected is null) continue;
                    // The latest audit event for the run, of any action and outside the date range
                    // too.
                    var latest = snapshot.AuditEvents.Where(e => e.PayrollRunId == run.PayrollRunId).OrderByDescending(e => e.PerformedAt).FirstOrDefault();
                    // The rejection columns stay blank when the run was kept only for its status
                    // or its reopen count.
                    rows.Add(Row([run.PayrollMonth.ToString("MMM yyyy"), run.CampusName, approval?.PolicyName ?? "", run.Status, reopenCount.ToString(), latest?.ActionName ?? "", rejected?.DecidedAt.ToString("dd MMM yyyy HH:mm") ?? "", rejected?.DecidedBy ?? "", rejected?.Remarks ?? ""]));
                }
            }
            else if (selectedReport.Name == "Payroll Schedule Monitor")
            {
                // The server keeps no payroll schedule, so the schedule columns are blank and
                // each run shows its status and approval progress.
                rows = allRuns.Select(run => Row([run.CampusName, "-", "-", "-", "-", run.Status, Progress(Approval(run)) + "%"])).ToList();
                // Replaces the default note because the schedule columns are placeholders.
                source = "Payroll schedules are not recorded on the server; the monitor lists the latest payroll runs only.";
            }
            else if (selectedReport.Name == "Approval Policy Report")
            {
                // With policyId 0, every policy in the snapshot is listed, including those with no
                // runs in scope.
                foreach (var policy in snapshot.Policies.Where(p => policyId == 0 || p.ApprovalPolicyId == policyId))
                {
                    // Run metrics come from runs already filtered by campus and status.
                    var policyRuns = allRuns.Where(r => Approval(r)?.ApprovalPolicyId == policy.ApprovalPolicyId).ToList();
                    // Decisions on any approval under this policy are counted, with no campus or
                    // status filter, limited to the date range and grouped by approver ignoring
                    // case.
                    var deciders = snapshot.Decisions.Where(d => snapshot.Approvals.Any(a => a.ApprovalRequestId == d.ApprovalRequestId && a.ApprovalPolicyId == policy.ApprovalPolicyId))
                        .Where(d => fromDate <= DateOnly.FromDateTime(d.DecidedAt) && DateOnly.FromDateTime(d.DecidedAt) <= toDate)
                        .GroupBy(d => d.DecidedBy, StringComparer.OrdinalIgnoreCase).ToList();
                    // A policy with no recorded approvers still gets one row, so it shows in the report.
                    if (deciders.Count == 0)
                    {
                        // The Members column shows 0, and run count and net pay still reflect the
                        // filtered runs.
                        rows.Add(Row([policy.PolicyName, policy.ApprovalPolicyId.ToString(), policy.StageCount.ToString(), "0", "No approvals recorded", "", policyRuns.Count.ToString(), Money(policyRuns.Sum(r => r.NetAmount))]));
                        continue;
                    }
                    foreach (var member in deciders)
                    {
                        // Members is the number of distinct approvers, and the role comes from
                        // that approver's first decision. The run count and net pay repeat on
                        // every approver row.
                        rows.Add(Row([policy.PolicyName, policy.ApprovalPolicyId.ToString(), policy.StageCount.ToString(), deciders.Count.ToString(), member.Key, member.First().PermissionKey, policyRuns.Count.ToString(), Money(policyRuns.Sum(r => r.NetAmount))]));
                    }
                }
                source = "Member rows are the approvers recorded on each policy. Campus/status filters apply to the policy run metrics.";
            }
            else if (selectedReport.Name == "Designation and Payroll Component Report")
            {
                // The component filter compares codes ignoring case, and a blank code keeps every
                // active component.
                var components = snapshot.Components.Where(c => c.IsActive).Where(c => string.IsNullOrWhiteSpace(componentCode) || string.Equals(c.ComponentCode, componentCode, StringComparison.OrdinalIgnoreCase)).ToList();
                // Designations come only from staff lines in scope, so a designation with no
                // payroll lines produces no rows.
                foreach (var group in staffLines.GroupBy(i => (Campus: i.CampusName ?? "", i.DesignationName)))
                {
                    // Taken from the group's line with the latest payroll month.
                    var latestRun = group.OrderByDescending(i => i.PayrollMonth).First().RunNumber;
                    // DefaultIfEmpty keeps one row per designation even when no component matches.
                    foreach (var component in components.DefaultIfEmpty(null!))
                        rows.Add(Row([group.Key.Campus, group.Key.DesignationName, "-", "-", group.Select(i => i.StaffId).Distinct().Count().ToString(), latestRun, component?.ComponentName ?? "No configured components", component?.ComponentType ?? "", component?.CalculationType ?? "", component is null ? "" : component.IsTaxable ? "Taxable" : "Non-taxable", component is null ? "No component mapping" : component.ApplyByDefault ? "Applied by default" : "Optional"]));
                }
                // Replaces the default note to explain where the designation rows come from.
                source = "Designations come from the staff payroll lines in scope; component controls filter the component columns.";
            }
            else
                source = "Payroll reports are generated only from payroll runs you are authorized to view.";

            // Columns come from the catalog entry, so the export keys match the headers shown.
            result = new ReportResult(selectedReport, parameters, selectedReport.Columns, rows, DateTime.Now, source);
        }
        catch (Exception ex) { parameterError = "Could not run the report: " + ex.Message; }
        finally
        {
            // Runs after validation returns and after errors, so the run state never stays set.
            isRunning = false;
        }
    }

    /// <summary>
    /// Turns positional strings into cells in the same order as the report's columns.
    /// </summary>
    private static ReportRow Row(params string[] values) => new(values.Select(v => new ReportCell(v)).ToList());
    /// <summary>
    /// Format "N2" gives two decimals with group separators, so 1234.5 becomes "1,234.50" under an
    /// en-US style culture.
    /// </summary>
    private static string Money(decimal value) => value.ToString("N2");
    /// <summary>
    /// Returns the first approval tied to the run either by run id or by the run's own approval
    /// request id.
    /// </summary>
    private PayrollReportApprovalRowResponse? Approval(PayrollReportRunRowResponse run) =>
        snapshot.Approvals.FirstOrDefault(a => a.PayrollRunId == run.PayrollRunId || (run.ApprovalRequestId is { } id && a.ApprovalRequestId == id));

    /// <summary>
    /// Completed approval stages as a whole percentage; a run with no approval request shows 0.
    /// </summary>
    private static int Progress(PayrollReportApprovalRowResponse? approval) =>
        approval is null || approval.StageCount <= 0 ? 0 : approval.CompletedStageCount * 100 / approval.StageCount;

    /// <summary>
    /// Only a decision exactly equal to "Rejected", ignoring case, counts as a rejection.
    /// </summary>
    private static bool IsRejectionAction(string action) => string.Equals(action, "Rejected", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// Builds a list of dictionaries for the JavaScript helper: a report header line, one line per
    /// parameter, an empty separator, then one line per data row keyed by column name.
    /// </summary>
    private async Task ExportToExcelAsync()
    {
        // Nothing is exported until a report has run.
        if (result == null) return;
        var exportRows = new List<Dictionary<string, string>>();
        exportRows.Add(new Dictionary<string, string> { ["Report"] = result.Definition.Name, ["Generated"] = result.RunAt.ToString("dd-MMM-yyyy hh:mm tt"), ["Run by"] = RunBy });
        foreach (var parameter in result.Parameters) exportRows.Add(new Dictionary<string, string> { [parameter.Label] = parameter.Value });
        exportRows.Add(new Dictionary<string, string>());
        // Cells beyond the column count are dropped and missing cells become empty. Column names
        // must be unique within a report because ToDictionary throws on a duplicate key.
        exportRows.AddRange(result.Rows.Select(row => result.Columns.Select((column, index) => new { column, value = index < row.Cells.Count ? row.Cells[index].Value : "" }).ToDictionary(p => p.column, p => p.value)));
        // Spaces in the report name become underscores and a local timestamp is appended, as in
        // Payroll_Register_ followed by the timestamp and .xlsx.
        await Js.InvokeVoidAsync("downloadExcelData", result.Definition.Name.Replace(" ", "_") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx", exportRows);
    }

    /// <summary>
    /// The server has no page PDF; the report prints from the browser, as the other report pages do.
    /// </summary>
    private async Task PrintAsync()
    {
        // Guards against a second click while printing.
        if (isPageDownloading) return;
        // Set before the call and cleared in finally, so a failed print still allows another
        // attempt.
        isPageDownloading = true;
        // Invokes the browser's print function on the current page.
        try { await Js.InvokeVoidAsync("print"); }
        catch (Exception ex) { await Js.InvokeVoidAsync("alert", "Unable to print the report: " + ex.Message); }
        finally { isPageDownloading = false; }
    }
}
