using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

public partial class FinancePayrollReports
{
    private enum ParameterKind { None, Campus, Designation, Status, Policy, Component, Action, DateRange, Threshold }
    private sealed record ReportDefinition(string Category, string Name, string Description, string Icon, string Hint, HashSet<ParameterKind> Parameters, string[] Columns);
    private sealed record ReportParameter(string Label, string Value);
    private sealed record ReportRow(IReadOnlyList<ReportCell> Cells);
    private sealed record ReportCell(string Value, bool IsNumeric = false);
    private sealed record ReportResult(ReportDefinition Definition, IReadOnlyList<ReportParameter> Parameters, IReadOnlyList<string> Columns, IReadOnlyList<ReportRow> Rows, DateTime RunAt, string SourceNote);
    private sealed record LovOption(long Id, string Name, string Code = "");

    [Inject] private HttpClient Api { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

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

    private bool isLoading = true;
    private bool isPageDownloading;
    private bool isRunning;
    private bool IsReady;
    private bool HasAccess;
    private bool isFinanceModuleAdministrator;
    private string searchText = "";
    private string RunBy = "";
    private string? parameterError;
    private ReportDefinition? selectedReport;
    private ReportResult? result;
    private long campusId;
    private string designation = "";
    private string status = "";
    private long policyId;
    private string componentCode = "";
    private string actionName = "";
    /// <summary>
    /// Default reopen threshold; it must stay above zero to pass validation.
    /// </summary>
    private decimal threshold = 30;
    /// <summary>
    /// The default range runs from the first of the current month to today, inclusive.
    /// </summary>
    private DateOnly fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateOnly toDate = DateOnly.FromDateTime(DateTime.Today);
    private List<LovOption> CampusOptions = [];
    private List<string> DesignationOptions = [];
    private List<string> StatusOptions = [];
    private List<LovOption> PolicyOptions = [];
    private List<(string Code, string Name)> ComponentOptions = [];
    private List<string> ActionOptions = [];

    private static ReportDefinition Report(string category, string name, string description, string icon, string hint, HashSet<ParameterKind> parameters, string[] columns) => new(category, name, description, icon, hint, parameters, columns);
    /// <summary>
    /// Duplicate kinds collapse into the set.
    /// </summary>
    private static HashSet<ParameterKind> P(params ParameterKind[] kinds) => [.. kinds];
    private static string[] Columns(params string[] columns) => columns;

    protected override async Task OnInitializedAsync()
    {
        try
        {
            // The header is dropped before the profile call, so the request relies only on the
            // client's other credentials.
            Api.DefaultRequestHeaders.Remove("x-user-id");
            var profileResponse = await Api.GetAsync("/api/v1/auth/profile");
            // On 401 IsReady stays false and the page shows the sign-in message. Other failures
            // reach the catch and show an alert.
            if (profileResponse.StatusCode == HttpStatusCode.Unauthorized) return;
            var profile = await profileResponse.Content.ReadFromJsonAsync<BelbeTro.Web.Client.Models.StaffProfile>();
            IsReady = true;
            RunBy = profile?.UserName ?? "Administrator";
            var financeAccess = profile?.FinanceAccess;

            var hasPayrollPermission = profile?.Permissions.Contains("STAFFPAYROLLRUN") == true;
            HasAccess = financeAccess?.IsAdministrator == true || hasPayrollPermission;
            if (!HasAccess) return;

            // Finance administrators and profiles with AdminLevel "S" see every campus; others see
            // only assigned ones.
            isFinanceModuleAdministrator = financeAccess?.IsFinanceAdministrator == true || profile?.AdminLevel == "S";
            // A failed campus call leaves the list empty, so only "All accessible campuses" is
            // offered.
            var campusResponse = await Api.GetAsync(isFinanceModuleAdministrator ? "/api/v1/campuses/list" : "/api/v1/campuses/list/assigned");
            CampusOptions = campusResponse.IsSuccessStatusCode ? (await campusResponse.Content.ReadFromJsonAsync<List<Campus>>() ?? []).Select(c => new LovOption(c.Id, c.Name, c.Code)).OrderBy(c => c.Name).ToList() : [];
            await LoadLovs();
        }
        catch (Exception ex)
        {
            await Js.InvokeVoidAsync("alert", "Error loading payroll reports: " + ex.Message);
        }
        // Runs even after an error, so the spinner always clears.
        isLoading = false;
    }

    private async Task LoadLovs()
    {
        var runsJson = await Api.GetStringAsync("/api/v1/payroll/runs");
        var runs = JsonSerializer.Deserialize<List<JsonElement>>(runsJson) ?? [];
        // Designation and status choices come only from existing payroll runs. Values are
        // de-duplicated ignoring case and sorted.
        DesignationOptions = runs.Select(x => GetString(x, "StaffDesignation")).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList();
        StatusOptions = runs.Select(x => GetString(x, "CurrentStatus")).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList();

        var policiesResponse = await Api.GetAsync("/api/v1/payroll/approval-policies");
        PolicyOptions = policiesResponse.IsSuccessStatusCode ? (await policiesResponse.Content.ReadFromJsonAsync<List<PayrollApprovalPolicy>>() ?? []).Select(x => new LovOption(x.Id, x.Name, x.Code)).OrderBy(x => x.Name).ToList() : [];

        var componentsResponse = await Api.GetAsync("/api/v1/staff/serviceheads");
        // Only fixed components and those typed "Taxable" or "Non Taxable" are offered.
        ComponentOptions = componentsResponse.IsSuccessStatusCode ? (await componentsResponse.Content.ReadFromJsonAsync<List<ServiceHead>>() ?? []).Where(x => x.AbsoluteOnly || x.Type == "Taxable" || x.Type == "Non Taxable").Select(x => (x.Code, x.Description)).ToList() : [];

        // A failed audit-log call leaves no action choices but does not stop the page from
        // loading.
        try
        {
            var auditJson = await Api.GetStringAsync("/api/v1/audit/logs");
            ActionOptions = (JsonSerializer.Deserialize<List<JsonElement>>(auditJson) ?? []).Where(x => GetString(x, "TableName") == "StaffPayRun").Select(x => GetString(x, "ActionName")).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase).Order().ToList();
        }
        catch { ActionOptions = []; }
    }

    /// <summary>
    /// Search matches name, description or category ignoring case. Blank text shows the whole
    /// catalog.
    /// </summary>
    private IEnumerable<ReportDefinition> FilteredReports => string.IsNullOrWhiteSpace(searchText) ? Reports : Reports.Where(r => r.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase) || r.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase) || r.Category.Contains(searchText, StringComparison.OrdinalIgnoreCase));
    private void OpenParameters(ReportDefinition report) { selectedReport = report; parameterError = null; }
    private void CloseParameters() { selectedReport = null; parameterError = null; }
    /// <summary>
    /// False when no report is selected.
    /// </summary>
    private bool Uses(ParameterKind kind) => selectedReport?.Parameters.Contains(kind) == true;

    private static string GetString(JsonElement row, string name)
    {
        if (row.ValueKind != JsonValueKind.Object) return "";
        foreach (var p in row.EnumerateObject())
        {
            // Property names match ignoring case. Non-string values come back as their raw JSON
            // text, so the number 12 becomes "12". A missing property or a non-object value gives
            // "".
            if (string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)) return p.Value.ValueKind == JsonValueKind.String ? p.Value.GetString() ?? "" : p.Value.ToString();
        }
        return "";
    }

    private static long GetLong(JsonElement row, string name)
    {
        // A missing property gives a default JsonProperty, which falls through to text parsing.
        // Numeric text such as "42" gives 42, and anything else gives 0. EnumerateObject needs the
        // row to be a JSON object.
        var raw = row.EnumerateObject().FirstOrDefault(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase));
        if (raw.Value.ValueKind == JsonValueKind.Number && raw.Value.TryGetInt64(out var number)) return number;
        return long.TryParse(GetString(row, name), out number) ? number : 0;
    }

    private async Task RunReportAsync()
    {
        if (selectedReport is null) return;
        isRunning = true;
        parameterError = null;
        try
        {
            // Validation only applies to parameters the selected report uses, and it returns
            // before any network call.
            if (Uses(ParameterKind.DateRange) && fromDate > toDate)
            {
                parameterError = "From date cannot be later than To date.";
                return;
            }
            if (Uses(ParameterKind.Threshold) && threshold <= 0)
            {
                parameterError = "Threshold must be greater than zero.";
                return;
            }

            // The option lists are reloaded before each run. A failure in that reload aborts the
            // run through the catch below.
            await LoadLovs();
            var runsJson = await Api.GetStringAsync("/api/v1/payroll/runs");
            // Campus and status filters apply to every report here. Designation and action filters
            // are applied per report on the fetched items. A campus id of 0 means all campuses,
            // and an empty status means all statuses.
            var allRuns = (JsonSerializer.Deserialize<List<JsonElement>>(runsJson) ?? []).Where(r => campusId == 0 || GetLong(r, "CampusId") == campusId).Where(r => string.IsNullOrWhiteSpace(status) || string.Equals(GetString(r, "CurrentStatus"), status, StringComparison.OrdinalIgnoreCase)).ToList();
            var parameters = new List<ReportParameter>();
            // If the selected campus is no longer in the options, its numeric id is shown instead.
            if (Uses(ParameterKind.Campus)) parameters.Add(new("Campus", campusId == 0 ? "All campuses" : CampusOptions.FirstOrDefault(c => c.Id == campusId)?.Name ?? campusId.ToString()));
            if (Uses(ParameterKind.Designation)) parameters.Add(new("Designation", string.IsNullOrWhiteSpace(designation) ? "All designations" : designation));
            if (Uses(ParameterKind.Status)) parameters.Add(new("Workflow status", string.IsNullOrWhiteSpace(status) ? "All statuses" : status));
            if (Uses(ParameterKind.Policy)) parameters.Add(new("Approval policy", policyId == 0 ? "All policies" : PolicyOptions.FirstOrDefault(p => p.Id == policyId)?.Name ?? policyId.ToString()));
            // For an unknown code the tuple default has a null Name, and the code itself is shown
            // instead.
            if (Uses(ParameterKind.Component)) parameters.Add(new("Salary component", string.IsNullOrWhiteSpace(componentCode) ? "All components" : ComponentOptions.FirstOrDefault(c => c.Code == componentCode).Name ?? componentCode));
            if (Uses(ParameterKind.Action)) parameters.Add(new("Audit action", string.IsNullOrWhiteSpace(actionName) ? "All actions" : actionName));
            if (Uses(ParameterKind.DateRange)) parameters.Add(new("Date range", $"{fromDate:dd MMM yyyy} - {toDate:dd MMM yyyy}"));
            if (Uses(ParameterKind.Threshold)) parameters.Add(new("Reopen threshold", threshold.ToString("0")));

            var rows = new List<ReportRow>();
            var source = "Reports only return rows from your campus assignments. Mixed campus or mixed status access requires elevated payroll privileges.";

            // Reports are dispatched by their literal Name, so renaming a catalog entry needs the
            // same change here.
            if (selectedReport.Name is "Payroll Register")
            {
                foreach (var run in allRuns)
                {
                    foreach (var item in (await GetListAsync("/api/v1/payroll/run-items/" + GetString(run, "StaffPayRunId"))).Where(i => string.IsNullOrWhiteSpace(designation) || string.Equals(GetString(i, "StaffDesignation"), designation, StringComparison.OrdinalIgnoreCase)))
                    {
                        var gross = GetDecimal(item, "Gross");
                        // Register deductions are FED plus EmployeeDeductions, and net is gross
                        // minus both. For example, 100,000 gross with 5,000 FED and 3,000
                        // deductions gives 92,000 net.
                        var deductions = GetDecimal(item, "FED") + GetDecimal(item, "EmployeeDeductions");
                        rows.Add(Row([GetString(item, "StaffNo"), GetString(item, "StaffName"), GetString(item, "StaffDesignation"), GetString(run, "CampusName"), Money(gross), Money(deductions), Money(gross - deductions), GetString(item, "Status")]));
                    }
                }
            }
            else if (selectedReport.Name is "Payroll Summary")
            {
                rows = allRuns.Select(run => Row([GetString(run, "CampusName"), GetString(run, "StaffDesignation"), GetString(run, "CurrentStatus"), GetString(run, "Staff"), Money(GetDecimal(run, "TotalPayments")), Money(GetDecimal(run, "TotalDeductions")), Money(GetDecimal(run, "NetPayable"))])).ToList();
            }
            else if (selectedReport.Name is "Payroll Status Dashboard" or "Designation Payroll Report")
            {
                rows = allRuns.Select(run => selectedReport.Name == "Payroll Status Dashboard"
                    ? Row([GetString(run, "CampusName"), GetString(run, "CurrentStatus"), GetString(run, "ProgressPercent") + "%", GetString(run, "Staff"), Money(GetDecimal(run, "NetPayable")), GetString(run, "ApprovalPolicyName"), GetString(run, "LatestWorkflowStatus")])
                    : Row([GetString(run, "CampusName"), GetString(run, "StaffDesignation"), GetString(run, "IsManagementPost"), GetString(run, "IsVisibleInStaffView"), GetString(run, "Staff"), GetString(run, "CurrentStatus")])).ToList();
            }
            else if (selectedReport.Name is "FED Return" or "Income Tax Deductions" or "EOBI" or "PESSI" or "PEC WPPF" or "PEC Pension")
            {
                foreach (var run in allRuns)
                {
                    foreach (var item in (await GetListAsync("/api/v1/payroll/run-items/" + GetString(run, "StaffPayRunId"))).Where(i => string.IsNullOrWhiteSpace(designation) || string.Equals(GetString(i, "StaffDesignation"), designation, StringComparison.OrdinalIgnoreCase)))
                    {
                        // Any report name not listed explicitly falls to the Pension amount, so a
                        // new statement report needs its own arm here.
                        decimal value = selectedReport.Name switch
                        {
                            "FED Return" => GetDecimal(item, "FED"),
                            "Income Tax Deductions" => GetTaxAmount(item),
                            "EOBI" => GetAmountAfterDescription(item, "EOBI"),
                            "PESSI" => GetAmountAfterDescription(item, "PESSI"),
                            "PEC WPPF" => GetAmountAfterDescription(item, "WPPF"),
                            _ => GetAmountAfterDescription(item, "Pension")
                        };
                        // Net comes from the item's Net field only for Income Tax Deductions.
                        // Every other statement shows gross minus FED.
                        rows.Add(Row([GetString(item, "StaffNo"), GetString(item, "StaffName"), GetString(item, "StaffDesignation"), GetString(run, "CampusName"), Money(value), Money(GetDecimal(item, "Gross")), Money(selectedReport.Name == "Income Tax Deductions" ? GetDecimal(item, "Net") : GetDecimal(item, "Gross") - GetDecimal(item, "FED")), GetString(item, "Status")]));
                    }
                }
            }
            else if (selectedReport.Name == "Approval Timeline")
            {
                foreach (var run in allRuns)
                {
                    foreach (var item in (await GetListAsync("/api/v1/payroll/run-workflow/" + GetString(run, "StaffPayRunId"))).Where(i => string.IsNullOrWhiteSpace(actionName) || string.Equals(GetString(i, "ActionName"), actionName, StringComparison.OrdinalIgnoreCase)))
                    {
                        var date = GetString(item, "ActionDate");
                        rows.Add(Row([GetString(run, "RunMonthName"), GetString(run, "CampusName"), GetString(run, "ApprovalPolicyName"), "Step " + GetString(item, "StepNo"), GetString(run, "Staff"), GetString(item, "ActionName"), DateTime.TryParse(date, out var at) ? at.ToString("dd MMM yyyy HH:mm") : date, GetString(item, "Remarks")]));
                    }
                }
                // The date filter runs after the rows are built. It re-parses the formatted "Date
                // and Time" cell at index 6, so a row whose ActionDate could not be parsed is
                // dropped. Keep the column order in sync with this index.
                rows = rows.Where(r => DateTime.TryParse(r.Cells[6].Value, out var at) && fromDate <= DateOnly.FromDateTime(at) && DateOnly.FromDateTime(at) <= toDate).ToList();
            }
            else if (selectedReport.Name == "Payroll Audit Register")
            {
                // Audit rows must be StaffPayRun entries with ModuleId 2 and MenuCatgId 35, and
                // must match the campus, the action and the inclusive date range. Rows whose
                // CreatedOn cannot be parsed are excluded before Select, so the DateTime.Parse
                // there only sees parseable values.
                rows = (await GetListAsync("/api/v1/audit/logs")).Where(row => GetString(row, "TableName") == "StaffPayRun" && (campusId == 0 || GetLong(row, "CampusId") == campusId) && GetLong(row, "ModuleId") == 2 && GetLong(row, "MenuCatgId") == 35 && (string.IsNullOrWhiteSpace(actionName) || string.Equals(GetString(row, "ActionName"), actionName, StringComparison.OrdinalIgnoreCase)) && DateTime.TryParse(GetString(row, "CreatedOn"), out var at) && fromDate <= DateOnly.FromDateTime(at) && DateOnly.FromDateTime(at) <= toDate).Select(row => Row([DateTime.Parse(GetString(row, "CreatedOn")).ToString("dd MMM yyyy HH:mm"), GetString(row, "CampusName"), GetString(row, "ActionName"), GetString(row, "StaffPayRunId"), GetString(row, "Notes"), GetString(row, "CreatedByName")])).ToList();
            }
            else if (selectedReport.Name == "Rejected and Reopened Payrolls")
            {
                foreach (var run in allRuns)
                {
                    var history = await GetListAsync("/api/v1/payroll/run-workflow/" + GetString(run, "StaffPayRunId"));
                    // Takes the latest "Rejected" workflow entry whose ActionDate falls between
                    // fromDate and toDate. Entries are ordered by the ActionDate text, not by a
                    // parsed date. If no entry qualifies, the result is a default JsonElement
                    // whose ValueKind is Undefined, and the later checks test for that.
                    var rejected = history.Where(i => GetString(i, "ActionName") == "Rejected" && ((string.IsNullOrWhiteSpace(actionName) || !IsRejectionAction(actionName)) && (DateOnly.TryParse(GetString(i, "ActionDate"), out var rejectedDate) ? fromDate <= rejectedDate && rejectedDate <= toDate : fromDate <= DateOnly.FromDateTime(DateTime.Parse(GetString(i, "ActionDate")))))).OrderByDescending(i => GetString(i, "ActionDate")).FirstOrDefault();
                    var reopenCount = history.Count(i => GetString(i, "ActionName") == "Reopened");
                    // A run is kept only if its reopen count reaches the threshold, its current
                    // status is "Rejected", or a rejection falls in the date range. With the
                    // default threshold of 30, a run with 2 reopens, status "Approved" and no
                    // rejection in range is skipped.
                    if (reopenCount < (double)threshold && GetString(run, "CurrentStatus") != "Rejected" && rejected.ValueKind == JsonValueKind.Undefined) continue;
                    var rejectionAction = rejected.ValueKind == JsonValueKind.Undefined ? "" : GetString(rejected, "ActionName");
                    // An audit-action filter keeps only runs whose chosen rejection entry has that
                    // action name. Runs with no such entry have an empty action name here.
                    if (!string.IsNullOrWhiteSpace(actionName) && !string.Equals(rejectionAction, actionName, StringComparison.OrdinalIgnoreCase)) continue;
                    rows.Add(Row([GetString(run, "RunMonthName"), GetString(run, "CampusName"), GetString(run, "ApprovalPolicyName"), GetString(run, "CurrentStatus"), reopenCount.ToString(), GetString(run, "LatestWorkflowStatus"), rejected.ValueKind == JsonValueKind.Undefined ? "" : DateTime.Parse(GetString(rejected, "ActionDate")).ToString("dd MMM yyyy HH:mm"), rejected.ValueKind == JsonValueKind.Undefined ? "" : GetString(rejected, "ActionByName"), rejected.ValueKind == JsonValueKind.Undefined ? "" : GetString(rejected, "Remarks")]));
                }
            }
            else if (selectedReport.Name == "Payroll Schedule Monitor")
            {
                // With no matching runs, the report falls back to each campus's monthly schedule.
                // It shows "No payroll run" and "0%", and lists only schedules that exist and
                // match the status filter.
                if (allRuns.Count == 0)
                {
                    await LoadFinanceWorkflowCampusesAsync();
                    // Administrators pick from the campus list already loaded. Other users
                    // re-fetch their assigned campuses.
                    var selectedCampuses = isFinanceModuleAdministrator
                        ? CampusOptions.Where(campus => campusId == 0 || campus.Id == campusId).Select(campus => new Campus { Id = campus.Id, Name = campus.Name, Code = campus.Code }).ToList()
                        : (await Api.GetFromJsonAsync<List<Campus>>("/api/v1/campuses/list/assigned") ?? [])
                            .Where(campus => campusId == 0 || campus.Id == campusId)
                            .ToList();
                    foreach (var campus in selectedCampuses)
                    {
                        var schedule = await Api.GetFromJsonAsync<PayrollMonthlySchedule>("/api/v1/payroll/schedules/" + campus.Id);
                        if (schedule?.Exists == true && (string.IsNullOrWhiteSpace(status) || WorkflowMatchesStatus(schedule, status)))
                            rows.Add(Row([campus.Name, schedule.ScheduleStatus, schedule.QueryPath, SalaryDaysText(schedule), schedule.EmailReminderDayBefore + " days before / " + schedule.EmailReminderDayOfMonth, "No payroll run", "0%"]));
                    }
                }
                else
                {
                    rows = allRuns.Select(run => Row([GetString(run, "CampusName"), GetString(run, "ScheduleStatus"), GetString(run, "QueryPath"), SalaryDaysText(GetDecimal(run, "optDayMonthSalaryStr"), GetDecimal(run, "optEarnedSalaryStr")), GetString(run, "EmailReminderDayBefore") + " days before / " + GetString(run, "EmailReminderDayOfMonth"), GetString(run, "CurrentStatus"), GetString(run, "ProgressPercent") + "%"])).ToList();
                }
            }
            else if (selectedReport.Name == "Approval Policy Report")
            {
                // Select is lazy, so each policy request starts only when the loop below
                // enumerates it. The policies therefore load one after another. A null response
                // falls back to a policy built from the list entry, with no steps.
                IEnumerable<Task<PayrollApprovalPolicy>> policies = PolicyOptions.Select(async lov => await Api.GetFromJsonAsync<PayrollApprovalPolicy>("/api/v1/payroll/approval-policies/" + lov.Id) ?? new PayrollApprovalPolicy { Id = lov.Id, Name = lov.Name, Code = lov.Code });
                List<PayrollApprovalPolicy> loadedPolicies = [];
                foreach (var policy in policies) loadedPolicies.Add(await policy);
                foreach (var policy in loadedPolicies.Where(p => policyId == 0 || p.Id == policyId))
                {
                    // Run metrics come from runs already filtered by campus and status. Step and
                    // member rows are still emitted when a policy has no matching runs.
                    var policyRuns = allRuns.Where(r => GetLong(r, "ApprovalPolicyId") == policy.Id).ToList();
                    // A policy with no steps still gets one row, so it shows in the report.
                    if (policy.Steps.Count == 0)
                    {
                        rows.Add(Row([policy.Name, policy.Code, "0", "0", "No workflow steps configured", "", policyRuns.Count.ToString(), Money(policyRuns.Sum(r => GetDecimal(r, "NetPayable")))]));
                        continue;
                    }
                    foreach (var step in policy.Steps.OrderBy(s => s.StepNo))
                    {
                        // A step with no members gets a single placeholder row, so gaps in step
                        // coverage stay visible.
                        if (step.Members.Count == 0)
                        {
                            rows.Add(Row([policy.Name, policy.Code, policy.Steps.Count.ToString(), "0", "Step " + step.StepNo + ": " + step.Name + " has no users", step.RoleName, policyRuns.Count.ToString(), Money(policyRuns.Sum(r => GetDecimal(r, "NetPayable")))]));
                            continue;
                        }
                        foreach (var member in step.Members)
                        {
                            rows.Add(Row([policy.Name, policy.Code, policy.Steps.Count.ToString(), step.Members.Count.ToString(), member.UserName, string.IsNullOrWhiteSpace(member.RoleName) ? member.UserType ?? "" : member.RoleName, policyRuns.Count.ToString(), Money(policyRuns.Sum(r => GetDecimal(r, "NetPayable")))]));
                        }
                    }
                }
                // Replaces the default access note, because member rows ignore campus and status.
                source = "Member rows are administrative configuration. Campus/status filters apply to the policy run metrics.";
            }
            else if (selectedReport.Name == "Designation and Payroll Component Report")
            {
                var staffItems = new Dictionary<string, List<JsonElement>>(StringComparer.OrdinalIgnoreCase);
                foreach (var run in allRuns)
                    foreach (var item in (await GetListAsync("/api/v1/payroll/run-items/" + GetString(run, "StaffPayRunId"))).Where(i => string.IsNullOrWhiteSpace(designation) || string.Equals(GetString(i, "StaffDesignation"), designation, StringComparison.OrdinalIgnoreCase)))
                        if (staffItems.TryGetValue(GetString(item, "StaffDesignation"), out var items)) items.Add(item); else staffItems[GetString(item, "StaffDesignation")] = [item];

                var designations = await GetRawListAsync("/api/v1/payroll/designations");
                // Components with CampusId 0 stay in every campus selection. Campus-specific
                // components are kept only when all campuses are chosen or the campus matches.
                var components = (JsonSerializer.Deserialize<List<ServiceHead>>(await Api.GetStringAsync("/api/v1/staff/serviceheads")) ?? []).Where(c => c.CampusId == 0 || campusId == 0 || c.CampusId == campusId).Where(c => string.IsNullOrWhiteSpace(componentCode) || string.Equals(c.Code, componentCode, StringComparison.OrdinalIgnoreCase)).ToList();
                var designationExport = await Api.GetAsync("/api/v1/payroll/designations/export");
                // ToDictionary throws on a duplicate DesignationId. The outer catch then turns
                // that into a report error. A failed export call leaves an empty lookup.
                var designationNames = designationExport.IsSuccessStatusCode ? (await designationExport.Content.ReadFromJsonAsync<List<PayrollDesignationExportDto>>() ?? []).ToDictionary(d => d.DesignationId, d => (d.TerminologyName, d.DisplayName)) : new Dictionary<long, (string TerminologyName, string DisplayName)>();
                foreach (var mapping in designations.Where(d => campusId == 0 || GetLong(d, "CampusId") == campusId).Where(d => string.IsNullOrWhiteSpace(designation) || designationNames.TryGetValue(GetLong(d, "PrDesignationCatgId"), out var names) && (string.Equals(names.TerminologyName, designation, StringComparison.OrdinalIgnoreCase) || string.Equals(names.DisplayName, designation, StringComparison.OrdinalIgnoreCase))))
                {
                    // When the export has no names for this category id, both names fall back to
                    // "Designation " plus the id. For example, id 14 gives "Designation 14".
                    var names = designationNames.TryGetValue(GetLong(mapping, "PrDesignationCatgId"), out var found) ? found : (DisplayName: "Designation " + GetString(mapping, "PrDesignationCatgId"), TerminologyName: "Designation " + GetString(mapping, "PrDesignationCatgId"));
                    // Staff items are grouped by the designation text on each payroll item. Only
                    // mappings whose TerminologyName equals that text, ignoring case, get a staff
                    // count.
                    var items = staffItems.TryGetValue(names.TerminologyName, out var found2) ? found2 : [];
                    // DefaultIfEmpty keeps one row per mapping even when no component matches. In
                    // that row every component column takes its null branch, which yields "No
                    // configured components".
                    foreach (var component in components.DefaultIfEmpty(null!))
                        rows.Add(Row([GetString(mapping, "CampusName"), names.TerminologyName, GetString(mapping, "IsVisible"), GetString(mapping, "IsMGMT"), items.Count.ToString(), GetString(items.FirstOrDefault(), "PayrollPeriodText"), component?.Description ?? "No configured components", component?.Code ?? "", component is null ? "" : (component.AbsoluteOnly ? "Fixed" : "Configured"), component?.Type ?? "", component?.AbsoluteOnly == true ? "Fixed" : "Configured", component?.Taxable == true ? "Taxable" : "Non-taxable", component == null ? "No component mapping" : component.Orderable ? "Reorderable" : "Standard order"]));
                }
                // Both display and terminology names count as mapped, so a staff designation
                // matching either one is not listed as unmapped.
                var mappedNames = designationNames.Values.Select(d => d.DisplayName).Union(designationNames.Values.Select(d => d.TerminologyName));
                // Unmapped designations are added only when no component is selected. They carry
                // "Not mapped" flags and empty component columns.
                foreach (var unmapped in staffItems.Where(s => !mappedNames.Contains(s.Key, StringComparer.OrdinalIgnoreCase)))
                    if (string.IsNullOrWhiteSpace(componentCode))
                        rows.Add(Row([unmapped.Value.Select(x => GetString(x, "CampusName")).FirstOrDefault("") ?? "", unmapped.Key, "Not mapped", "Not mapped", unmapped.Value.Count.ToString(), GetString(unmapped.Value.FirstOrDefault(), "PayrollPeriodText"), "Not configured", "", "", "", "", "", ""]));
                source = "Designation controls filter to the chosen mapping. Campus filtering applies to assigned staff payroll rows. Component controls filter the Component and Component Type columns; unmatched designations are shown as operational exceptions and are hidden only when a component is selected.";
            }
            else
                source = "Payroll reports are generated only from payroll runs you are authorized to view.";

            // The run time is the browser's local time.
            result = new ReportResult(selectedReport, parameters, selectedReport.Columns, rows, DateTime.Now, source);
        }
        catch (Exception ex) { parameterError = "Could not run the report: " + ex.Message; }
        finally
        {
            // Clears the running flag on every exit, including validation returns.
            isRunning = false;
        }
    }

    /// <summary>
    /// Cells are created with IsNumeric false, so the numeric cell style is never applied to them.
    /// </summary>
    private static ReportRow Row(params string[] values) => new(values.Select(v => new ReportCell(v)).ToList());
    private static string Money(decimal value) => value.ToString("N2");
    /// <summary>
    /// Text that does not parse as a decimal, or a missing field, counts as 0. Sums and differences
    /// therefore treat bad data as zero.
    /// </summary>
    private static decimal GetDecimal(JsonElement row, string name) => decimal.TryParse(GetString(row, name), out var value) ? value : 0;
    private static string SalaryDaysText(PayrollMonthlySchedule schedule) => schedule.PayrollMode == "EarnedSalary" ? "Earned salary: " + schedule.DaysAfterMonthEnd + " days after month end" : "Fixed salary: day " + schedule.FixedPayDay + " of each month";
    /// <summary>
    /// A positive fixed day wins. A value of 5 gives "day 5 of each month", and 0 falls to the
    /// earned-salary text.
    /// </summary>
    private static string SalaryDaysText(decimal fixedDay, decimal earnedDays) => fixedDay > 0 ? "Fixed salary: day " + fixedDay.ToString("0") + " of each month" : "Earned salary: " + earnedDays.ToString("0") + " days after month end";
    private async Task<List<JsonElement>> GetRawListAsync(string url)
    {
        try { return JsonSerializer.Deserialize<List<JsonElement>>(await Api.GetStringAsync(url)) ?? []; }
        catch { return []; }
    }

    /// <summary>
    /// Any request or parse failure yields an empty list. A run whose items fail to load simply
    /// contributes no rows.
    /// </summary>
    private async Task<List<JsonElement>> GetListAsync(string url)
    {
        try { return JsonSerializer.Deserialize<List<JsonElement>>(await Api.GetStringAsync(url)) ?? []; }
        catch { return []; }
    }
    private static bool IsRejectionAction(string action) => string.Equals(action, "Rejected", StringComparison.OrdinalIgnoreCase);
    private async Task ExportToExcelAsync()
    {
        if (result == null) return;
        var exportRows = new List<Dictionary<string, string>>();
        // The sheet has one header row of report, time and user, then one row per parameter, then
        // an empty separator row, then the data.
        exportRows.Add(new Dictionary<string, string> { ["Report"] = result.Definition.Name, ["Generated"] = result.RunAt.ToString("dd-MMM-yyyy hh:mm tt"), ["Run by"] = RunBy });
        foreach (var parameter in result.Parameters) exportRows.Add(new Dictionary<string, string> { [parameter.Label] = parameter.Value });
        exportRows.Add(new Dictionary<string, string>());
        // Each data row is keyed by column name. Cells beyond the column count are not exported,
        // and missing cells export as "".
        exportRows.AddRange(result.Rows.Select(row => result.Columns.Select((column, index) => new { column, value = index < row.Cells.Count ? row.Cells[index].Value : "" }).ToDictionary(p => p.column, p => p.value)));
        // Spaces in the report name become underscores in the file name, followed by a timestamp.
        await Js.InvokeVoidAsync("downloadExcelData", result.Definition.Name.Replace(" ", "_") + "_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".xlsx", exportRows);
    }

    private async Task PrintAsync()
    {
        // Guards against a second click while a PDF is still being fetched.
        if (isPageDownloading) return;
        isPageDownloading = true;
        try
        {
            var response = await Api.GetAsync("/api/v1/pages/finance-payroll-reports/generate-pdf");
            if (!response.IsSuccessStatusCode)
                throw new InvalidOperationException("BelbeTros365 could not generate the PDF. Please try again or contact support.");

            var bytes = await response.Content.ReadAsByteArrayAsync();
            // The RFC 5987 FileNameStar is preferred over FileName. Surrounding quotes are trimmed
            // before download.
            var fileName = response.Content.Headers.ContentDisposition?.FileNameStar ?? response.Content.Headers.ContentDisposition?.FileName;
            if (string.IsNullOrWhiteSpace(fileName)) fileName = $"Page_Finance-Payroll-Reports_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.pdf";
            await Js.InvokeVoidAsync("downloadFile", fileName.Trim('"'), bytes);
        }
        catch (Exception ex) { await Js.InvokeVoidAsync("alert", "Unable to generate the PDF: " + ex.Message); }
        finally { isPageDownloading = false; }
    }
}
