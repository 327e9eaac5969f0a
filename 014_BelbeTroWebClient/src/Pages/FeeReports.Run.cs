/*
 * Drives the fee report runner. On start it initializes the API client and, for an authenticated
 * user allowed on the reports route, loads one snapshot of invoices, lines, payments, structures,
 * batches and families. Every dropdown list is derived from that snapshot in memory. Picking a
 * report stores it as the selected report and resets its threshold. Running checks the parameters
 * the report declares, reloads the snapshot, then filters and shapes rows locally by the report's
 * mode and key. The result carries readable parameter labels; export passes it to a script
 * function as rows of name-value pairs, and print calls the browser's print.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Loads the fee reporting snapshot (finance/reports/data), runs the chosen report over it and
/// exports or prints the result.
/// </summary>
public partial class FeeReports
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Stays true until OnInitializedAsync ends, whether or not the snapshot loaded or the user had
    /// access.
    /// </summary>
    private bool isLoading = true;
    private string searchText = "";
    private string? status;
    private string? paymentMode;
    /// <summary>
    /// Placeholder only: OpenParameters overwrites it with the chosen report's DefaultThreshold, so
    /// a value typed for one report does not carry into the next.
    /// </summary>
    private decimal threshold = 1;
    /// <summary>
    /// The default range runs from the first day of the current month to today; on the 15th it
    /// covers days 1 through 15 inclusive.
    /// </summary>
    private DateOnly fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateOnly toDate = DateOnly.FromDateTime(DateTime.Today);
    /// <summary>
    /// Starts as EmptySnapshot, the same value a null or failed load falls back to, so the option
    /// lists and row builders always have a snapshot to read.
    /// </summary>
    private FeeReportSnapshotResponse snapshot = EmptySnapshot;

    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// Checked against the "/fees/reports" route with the session's roles and permissions; with no
    /// session both arguments are null.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/fees/reports", ApiClient.Session?.Roles, ApiClient.Session?.Permissions);
    /// <summary>
    /// Written into the first row of the Excel export; "-" when there is no session.
    /// </summary>
    private string RunBy => ApiClient.Session?.DisplayName ?? "-";

    protected override async Task OnInitializedAsync()
    {
        // Awaited first because IsReady and HasAccess both read the client's session, which the
        // checks below need settled.
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            await LoadSnapshotAsync();
        }
        isLoading = false;
        // Set even when the user lacks access and nothing was loaded.
        initialized = true;
    }

    /// <summary>
    /// A failed load keeps the empty snapshot; the message shows when a report is run.
    /// </summary>
    private async Task LoadSnapshotAsync()
    {
        try
        {
            // A null response falls back to EmptySnapshot, and success clears any earlier load
            // error so it cannot stop a later run.
            snapshot = await ApiClient.GetFeeReportSnapshotAsync() ?? EmptySnapshot;
            parameterError = null;
        }
        catch (Exception ex)
        {
            snapshot = EmptySnapshot;
            // RunReportAsync checks parameterError right after reloading, so this message both
            // surfaces the failure and ends that run.
            parameterError = "Fee reporting data could not be loaded: " + ex.Message;
        }
    }

    // ---- lists of values --------------------------------------------------

    private IEnumerable<LovOption> YearOptions => snapshot.Invoices.Select(row => new LovOption(row.AcademicYearId, row.AcademicYearName))
        .Concat(snapshot.Structures.Select(row => new LovOption(row.AcademicYearId, row.AcademicYearName))).DistinctBy(option => option.Id).OrderByDescending(option => option.Name);

    /// <summary>
    /// Campuses are gathered from invoices and structures; DistinctBy keeps the name of the first
    /// row seen for each id, invoices first.
    /// </summary>
    private IEnumerable<LovOption> CampusOptions => snapshot.Invoices.Select(row => new LovOption(row.CampusId, row.CampusName))
        .Concat(snapshot.Structures.Select(row => new LovOption(row.CampusId, row.CampusName))).DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// With a campus chosen (campusId &gt; 0) only that campus's grades are listed; only invoices
    /// supply grades, not structures.
    /// </summary>
    private IEnumerable<LovOption> GradeOptions => snapshot.Invoices.Where(row => campusId <= 0 || row.CampusId == campusId)
        .Select(row => new LovOption(row.GradeLevelId, row.GradeName)).DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// Sections follow the chosen grade and skip rows with no positive SectionId; with gradeLevelId
    /// 0 the list is empty unless some invoice row has grade 0.
    /// </summary>
    private IEnumerable<LovOption> SectionOptions => snapshot.Invoices.Where(row => row.GradeLevelId == gradeLevelId && row.SectionId is > 0)
        .Select(row => new LovOption(row.SectionId!.Value, row.SectionName)).DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// Fee heads come from invoice lines and structures, deduplicated by id with the first name
    /// kept.
    /// </summary>
    private IEnumerable<LovOption> FeeHeadOptions => snapshot.Lines.Select(row => new LovOption(row.FeeHeadId, row.FeeHeadName))
        .Concat(snapshot.Structures.Select(row => new LovOption(row.FeeHeadId, row.FeeHeadName))).DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// The source switches with the selected report: payment statuses for payment reports, invoice
    /// statuses otherwise. Blanks are dropped and the case-insensitive Distinct keeps the first
    /// spelling met.
    /// </summary>
    private IEnumerable<string> StatusOptions => (selectedReport?.Mode is ReportMode.PaymentDetail or ReportMode.PaymentSummary
            ? snapshot.Payments.Select(row => row.PaymentStatus)
            : snapshot.Invoices.Select(row => row.Status))
        .Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase).Order();

    private IEnumerable<string> PaymentModeOptions => snapshot.Payments.Select(row => row.PaymentMode)
        .Where(value => !string.IsNullOrWhiteSpace(value)).Distinct(StringComparer.OrdinalIgnoreCase).Order();

    /// <summary>
    /// Batch numbers sort descending with no deduplication, unlike the other id lists.
    /// </summary>
    private IEnumerable<LovOption> BatchOptions => snapshot.Batches.Select(row => new LovOption(row.BatchId, row.BatchNumber)).OrderByDescending(option => option.Name);

    /// <summary>
    /// Labels read "code - name"; a student in both invoices and payments keeps the invoice label
    /// because invoices come first in the Concat.
    /// </summary>
    private IEnumerable<LovOption> StudentOptions => snapshot.Invoices.Select(row => new LovOption(row.StudentId, row.StudentCode + " - " + row.StudentName))
        .Concat(snapshot.Payments.Select(row => new LovOption(row.StudentId, row.StudentCode + " - " + row.StudentName))).DistinctBy(option => option.Id).OrderBy(option => option.Name);

    private IEnumerable<LovOption> FamilyOptions => snapshot.Families.Select(row => new LovOption(row.FamilyAccountId, row.FamilyCode + " - " + row.PrimaryParentName)).OrderBy(option => option.Name);

    // ---- catalog and parameters -------------------------------------------

    private IEnumerable<ReportDefinition> FilteredReports => string.IsNullOrWhiteSpace(searchText)
        ? Reports
        : Reports.Where(report => report.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)
            || report.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase)
            || report.Category.Contains(searchText, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Only the threshold and error are reset; every other filter keeps its value from the last
    /// report.
    /// </summary>
    private void OpenParameters(ReportDefinition report)
    {
        selectedReport = report;
        threshold = report.DefaultThreshold;
        parameterError = null;
    }

    private void CloseParameters()
    {
        selectedReport = null;
        parameterError = null;
    }

    /// <summary>
    /// False whenever no report is selected, so the Matches* filters and Parameters() ignore every
    /// filter once selectedReport is cleared.
    /// </summary>
    private bool Uses(ParameterKind kind) => selectedReport is not null && selectedReport.Parameters.HasFlag(kind);

    private static string ParameterSummary(ReportDefinition report)
    {
        // Walks every ParameterKind value except None whose flag the report carries; four kinds
        // get readable names and the rest use the enum name as is.
        var names = Enum.GetValues<ParameterKind>().Where(kind => kind != ParameterKind.None && report.Parameters.HasFlag(kind))
            .Select(kind => kind switch
            {
                ParameterKind.Year => "Academic year",
                ParameterKind.FeeHead => "Fee head",
                ParameterKind.PaymentMode => "Payment mode",
                ParameterKind.DateRange => "Date range",
                _ => kind.ToString()
            })
            .ToArray();
        // A report with no flags shows "No parameters" rather than an empty string.
        return names.Length == 0 ? "No parameters" : string.Join(", ", names);
    }

    // ---- running ----------------------------------------------------------

    private async Task RunReportAsync()
    {
        // Nothing happens when the form was closed before the run.
        if (selectedReport is not { } report)
        {
            return;
        }

        // Academic year is the only id filter where zero blocks the run; elsewhere zero means all.
        if (Uses(ParameterKind.Year) && academicYearId <= 0)
        {
            parameterError = "Select an academic year.";
            return;
        }
        // Equal dates pass, so a single-day range is allowed.
        if (Uses(ParameterKind.DateRange) && fromDate > toDate)
        {
            parameterError = "From date cannot be later than To date.";
            return;
        }
        // Checked only for reports that take a threshold; the others ignore its value.
        if (Uses(ParameterKind.Threshold) && threshold <= 0)
        {
            parameterError = "Threshold must be greater than zero.";
            return;
        }

        isRunning = true;
        parameterError = null;
        try
        {
            // The snapshot is reloaded on every run so results reflect current server data; if
            // that load fails, the previous result is left untouched and the error stays shown.
            await LoadSnapshotAsync();
            if (parameterError is not null)
            {
                return;
            }

            // BuildRows and Parameters must run before selectedReport is cleared on the next line,
            // since Uses reads it; swapping the order would drop every filter and every parameter
            // label.
            result = new ReportResult(report, BuildRows(report), Parameters(), DateTime.Now,
                "Generated from the fee invoices, receipts, concessions, structures and ledgers you are authorized to view.");
            selectedReport = null;
        }
        finally
        {
            // Runs on the early return after a failed load as well, so the run indicator never
            // sticks.
            isRunning = false;
        }
    }

    /// <summary>
    /// The mode picks the row builder and the key selects a variant within it; any mode not listed
    /// falls through to the batch register.
    /// </summary>
    private IReadOnlyCollection<ReportRow> BuildRows(ReportDefinition report) => report.Mode switch
    {
        ReportMode.InvoiceDetail => InvoiceRows(report.Key),
        ReportMode.InvoiceSummary => InvoiceSummaryRows(report.Key),
        ReportMode.LineSummary => LineSummaryRows(report.Key),
        ReportMode.PaymentDetail => PaymentRows(report.Key),
        ReportMode.PaymentSummary => PaymentSummaryRows(report.Key),
        ReportMode.ConcessionDetail => ConcessionRows(),
        ReportMode.ConcessionSummary => ConcessionSummaryRows(),
        ReportMode.StructureDetail => StructureRows(),
        ReportMode.StructureSummary => StructureSummaryRows(report.Key),
        ReportMode.LedgerDetail => LedgerRows(),
        ReportMode.LedgerSummary => LedgerSummaryRows(),
        ReportMode.Family => FamilyRows(),
        _ => BatchRows()
    };

    private IReadOnlyCollection<ReportParameter> Parameters()
    {
        var parameters = new List<ReportParameter>();
        // An id of zero or less gives the "all" label; an id missing from the list shows as its
        // number, so campus 7 absent from the options prints "7".
        string Name(IEnumerable<LovOption> options, long id, string all) => id <= 0 ? all : options.FirstOrDefault(option => option.Id == id)?.Name ?? id.ToString();
        if (Uses(ParameterKind.Year)) parameters.Add(new("Academic year", Name(YearOptions, academicYearId, "All years")));
        if (Uses(ParameterKind.Campus)) parameters.Add(new("Campus", Name(CampusOptions, campusId, "All campuses")));
        if (Uses(ParameterKind.Grade)) parameters.Add(new("Grade", Name(GradeOptions, gradeLevelId, "All grades")));
        if (Uses(ParameterKind.Section)) parameters.Add(new("Section", Name(SectionOptions, sectionId, "All sections")));
        if (Uses(ParameterKind.FeeHead)) parameters.Add(new("Fee head", Name(FeeHeadOptions, feeHeadId, "All fee heads")));
        if (Uses(ParameterKind.Status)) parameters.Add(new("Status", string.IsNullOrWhiteSpace(status) ? "All statuses" : status));
        if (Uses(ParameterKind.PaymentMode)) parameters.Add(new("Payment mode", string.IsNullOrWhiteSpace(paymentMode) ? "All modes" : paymentMode));
        if (Uses(ParameterKind.Batch)) parameters.Add(new("Invoice batch", Name(BatchOptions, batchId, "All batches")));
        if (Uses(ParameterKind.Student)) parameters.Add(new("Student", Name(StudentOptions, studentId, "All students")));
        if (Uses(ParameterKind.Family)) parameters.Add(new("Family account", Name(FamilyOptions, familyId, "All families")));
        if (Uses(ParameterKind.DateRange)) parameters.Add(new("Date range", $"{fromDate:dd MMM yyyy} - {toDate:dd MMM yyyy}"));
        // Formatted with two decimals, so a threshold of 1 reads "1.00".
        if (Uses(ParameterKind.Threshold)) parameters.Add(new("Threshold", threshold.ToString("N2")));
        return parameters;
    }

    /// <summary>
    /// Compares calendar days inclusive at both ends and ignores the time, so an invoice at 23:59
    /// on toDate is kept.
    /// </summary>
    private bool InDateRange(DateTime value) => !Uses(ParameterKind.DateRange) || (DateOnly.FromDateTime(value) >= fromDate && DateOnly.FromDateTime(value) <= toDate);

    /// <summary>
    /// Each filter applies only when the running report takes it; zero ids and blank text mean all.
    /// </summary>
    private bool MatchesInvoice(FeeReportInvoiceRowResponse row) =>
        (!Uses(ParameterKind.Year) || academicYearId <= 0 || row.AcademicYearId == academicYearId)
        && (!Uses(ParameterKind.Campus) || campusId <= 0 || row.CampusId == campusId)
        && (!Uses(ParameterKind.Grade) || gradeLevelId <= 0 || row.GradeLevelId == gradeLevelId)
        && (!Uses(ParameterKind.Section) || sectionId <= 0 || row.SectionId == sectionId)
        && (!Uses(ParameterKind.Status) || string.IsNullOrWhiteSpace(status) || string.Equals(row.Status, status, StringComparison.OrdinalIgnoreCase))
        && (!Uses(ParameterKind.Batch) || batchId <= 0 || row.BatchId == batchId)
        && (!Uses(ParameterKind.Student) || studentId <= 0 || row.StudentId == studentId)
        && InDateRange(row.InvoiceDate);

    /// <summary>
    /// Lines carry no year, so the year filter looks up each line's invoice in the snapshot; a line
    /// whose invoice is absent is dropped whenever a year is chosen.
    /// </summary>
    private bool MatchesLine(FeeReportLineRowResponse row) =>
        (!Uses(ParameterKind.Year) || academicYearId <= 0 || snapshot.Invoices.Any(invoice => invoice.InvoiceId == row.InvoiceId && invoice.AcademicYearId == academicYearId))
        && (!Uses(ParameterKind.Campus) || campusId <= 0 || row.CampusId == campusId)
        && (!Uses(ParameterKind.Grade) || gradeLevelId <= 0 || row.GradeLevelId == gradeLevelId)
        && (!Uses(ParameterKind.Section) || sectionId <= 0 || row.SectionId == sectionId)
        && (!Uses(ParameterKind.FeeHead) || feeHeadId <= 0 || row.FeeHeadId == feeHeadId)
        && InDateRange(row.InvoiceDate);

    /// <summary>
    /// Payments have no year or batch filter and are dated by PaidOn.
    /// </summary>
    private bool MatchesPayment(FeeReportPaymentRowResponse row) =>
        (!Uses(ParameterKind.Campus) || campusId <= 0 || row.CampusId == campusId)
        && (!Uses(ParameterKind.Grade) || gradeLevelId <= 0 || row.GradeLevelId == gradeLevelId)
        && (!Uses(ParameterKind.Section) || sectionId <= 0 || row.SectionId == sectionId)
        && (!Uses(ParameterKind.Status) || string.IsNullOrWhiteSpace(status) || string.Equals(row.PaymentStatus, status, StringComparison.OrdinalIgnoreCase))
        && (!Uses(ParameterKind.PaymentMode) || string.IsNullOrWhiteSpace(paymentMode) || string.Equals(row.PaymentMode, paymentMode, StringComparison.OrdinalIgnoreCase))
        && (!Uses(ParameterKind.Student) || studentId <= 0 || row.StudentId == studentId)
        && InDateRange(row.PaidOn);

    /// <summary>
    /// Invoice registers by key: discounts, past-due balances (oldest due first), never-paid
    /// balances, or balances at or above the threshold; any other key lists every matching invoice.
    /// </summary>
    private IReadOnlyCollection<ReportRow> InvoiceRows(string key)
    {
        // Read once so every row compares against the same day.
        var today = DateTime.Today;
        IEnumerable<FeeReportInvoiceRowResponse> rows = snapshot.Invoices.Where(MatchesInvoice);
        // Overdue needs a due date strictly before today, so an invoice due today is not overdue.
        // Unpaid needs PaidAmount exactly 0. High-value is inclusive: with threshold 5000 a
        // balance of 5000.00 is listed. Other keys sort newest invoice date first, then by number.
        rows = key switch
        {
            "discounted-invoices" or "discount-impact" => rows.Where(row => row.DiscountAmount > 0).OrderByDescending(row => row.DiscountAmount),
            "overdue" or "aging-detail" => rows.Where(row => row.BalanceAmount > 0 && row.DueDate.Date < today).OrderBy(row => row.DueDate),
            "unpaid-invoices" => rows.Where(row => row.PaidAmount == 0 && row.BalanceAmount > 0).OrderBy(row => row.DueDate),
            "high-value-dues" => rows.Where(row => row.BalanceAmount >= threshold).OrderByDescending(row => row.BalanceAmount),
            _ => rows.OrderByDescending(row => row.InvoiceDate).ThenBy(row => row.InvoiceNumber)
        };
        // Cell order must follow the report's Columns, because ExcelRows pairs cells with column
        // names by position.
        return rows.Select(row => R(Text(row.InvoiceNumber), Text(row.StudentCode), Text(row.StudentName), Text(row.GradeName), Text(row.SectionName),
                Text(row.InvoiceDate.ToString("dd MMM yyyy")), Text(row.DueDate.ToString("dd MMM yyyy")), Money(row.TotalAmount), Money(row.DiscountAmount),
                Money(row.PaidAmount), Money(row.BalanceAmount), Text(row.Status)))
            .ToArray();
    }

    private IReadOnlyCollection<ReportRow> BatchRows()
    {
        // Batches are matched to the campus by name, looked up through CampusOptions; an id that
        // is not found gives null and applies no campus filter. The campus and batch filters here
        // apply whenever they are set, without checking Uses; only the date range follows the
        // report's parameters.
        var campusName = campusId > 0 ? CampusOptions.FirstOrDefault(option => option.Id == campusId)?.Name : null;
        return snapshot.Batches
            .Where(row => campusName is null || string.Equals(row.CampusName, campusName, StringComparison.OrdinalIgnoreCase))
            .Where(row => batchId <= 0 || row.BatchId == batchId)
            .Where(row => InDateRange(row.InvoiceDate.ToDateTime(TimeOnly.MinValue)))
            .OrderByDescending(row => row.InvoiceDate)
            .Select(row => R(Text(row.BatchNumber), Text(row.InvoiceMonth), Text(row.CampusName ?? "All campuses"), Text(row.GradeName ?? "All grades"),
                Text(row.SectionName ?? "All sections"), Text(row.InvoiceDate.ToString("dd MMM yyyy")), Text(row.DueDate.ToString("dd MMM yyyy")),
                Number(row.TotalStudents), Number(row.TotalInvoices), Money(row.TotalAmount), Text(row.Status)))
            .ToArray();
    }

    /// <summary>
    /// Bands by days past due against today: not yet due is Current, then 1-30, 31-60, 61-90 and
    /// over 90 days.
    /// </summary>
    private static (int Order, string Label) AgingBand(DateOnly dueDate)
    {
        // Days past due is today's day number minus the due date's: due 45 days ago gives 45 and
        // "31-60 days" with order 2; due today gives 0 and "Current".
        var days = DateOnly.FromDateTime(DateTime.Today).DayNumber - dueDate.DayNumber;
        return days switch
        {
            <= 0 => (0, "Current"),
            <= 30 => (1, "1-30 days"),
            <= 60 => (2, "31-60 days"),
            <= 90 => (3, "61-90 days"),
            _ => (4, "Over 90 days")
        };
    }

    private static ReportDefinition D(string key, string name, string category, string description, string hint, string icon, ReportMode mode,
        IReadOnlyCollection<string> columns, ParameterKind parameters, decimal defaultThreshold) =>
        new(key, name, category, description, hint, icon, mode, columns, parameters, defaultThreshold);

    private static ReportRow R(params ReportCell[] cells) => new(cells);
    /// <summary>
    /// Blank text shows as "-"; the second argument marks a cell as text (false) or numeric (true).
    /// </summary>
    private static ReportCell Text(string? value) => new(string.IsNullOrWhiteSpace(value) ? "-" : value, false);
    /// <summary>
    /// No decimals, so 12.6 shows as "13".
    /// </summary>
    private static ReportCell Number(decimal value) => new(value.ToString("N0"), true);
    private static ReportCell Money(decimal value) => new(value.ToString("N2"), true);
    /// <summary>
    /// One decimal plus a percent sign: 12.34 becomes "12.3%".
    /// </summary>
    private static ReportCell Percent(decimal value) => new(value.ToString("N1") + "%", true);

    // ---- export and print -------------------------------------------------

    /// <summary>
    /// The sheet opens with one row of report, time and user, then one row per parameter, an empty
    /// separator row, and one row per result row keyed by column name.
    /// </summary>
    private static List<Dictionary<string, string>> ExcelRows(ReportResult result, string runBy)
    {
        // Generated time uses a 12-hour clock with an AM/PM marker.
        var rows = new List<Dictionary<string, string>>
        {
            new() { ["Report"] = result.Definition.Name, ["Generated"] = result.RunAt.ToString("dd-MMM-yyyy hh:mm tt"), ["Run by"] = runBy }
        };
        // Each parameter gets its own one-entry row keyed by its label.
        rows.AddRange(result.Parameters.Select(parameter => new Dictionary<string, string> { [parameter.Label] = parameter.Value }));
        // An empty dictionary serves as the blank separator row.
        rows.Add([]);
        // Columns pair with cells by position, and a missing cell becomes "". DistinctBy keeps the
        // first of any duplicated column name so ToDictionary does not throw.
        rows.AddRange(result.Rows.Select(row => result.Definition.Columns
            .Select((column, index) => (column, value: row.Cells.ElementAtOrDefault(index)?.Value ?? ""))
            .DistinctBy(pair => pair.column)
            .ToDictionary(pair => pair.column, pair => pair.value)));
        return rows;
    }

    private async Task ExportToExcelAsync()
    {
        // Nothing to export before a report has run.
        if (result is null)
        {
            return;
        }

        // The file name is the report key plus the run time, for example
        // "<key>_<yyyyMMdd_HHmmss>.xlsx"; the rows go to the page's downloadExcelData function.
        await Js.InvokeVoidAsync("downloadExcelData", result.Definition.Key + "_" + result.RunAt.ToString("yyyyMMdd_HHmmss") + ".xlsx", ExcelRows(result, RunBy));
    }

    /// <summary>
    /// JS interop resolves "print" against window, so this opens the browser's print dialog for the
    /// page.
    /// </summary>
    private async Task PrintAsync() => await Js.InvokeVoidAsync("print");
}
