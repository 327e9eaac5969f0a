/*
 * Loads one accounting snapshot of journal lines, student ledger entries, periods, accounts,
 * posting profiles, source controls and audit events, builds the dialog's dropdowns from it and
 * turns a catalog entry into formatted rows. OpenParameters selects a report and seeds the
 * threshold, and RunReportAsync validates the dialog, reloads the snapshot and dispatches on Mode
 * to one row builder. The resulting ReportResult feeds the Excel export and printing. The filter
 * fields are shared by all reports, but each filter is applied only when the selected report's
 * parameter flags include it.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Loads the accounting reporting snapshot (finance/accounting/reports/data), runs the chosen
/// report over it and exports or prints the result.
/// </summary>
public partial class AccountingReports
{
    [Inject] private BelbeTroApiClient ApiClient { get; set; } = default!;
    /// <summary>
    /// Used only for the Excel download and the print call at the end of this file.
    /// </summary>
    [Inject] private IJSRuntime Js { get; set; } = default!;

    /// <summary>
    /// Starts true so the page shows its loading state until OnInitializedAsync finishes, including
    /// when the user is not signed in.
    /// </summary>
    private bool isLoading = true;
    /// <summary>
    /// Matched case-insensitively against each report's name, description and category to narrow
    /// the catalog.
    /// </summary>
    private string searchText = "";
    /// <summary>
    /// These text filters treat null or blank as "all" through Same, so clearing a dropdown removes
    /// the filter.
    /// </summary>
    private string? accountType;
    private string? sourceType;
    private string? status;
    private string? entryType;
    private string? entityType;
    private string? actionName;
    private string? postingStatus;
    /// <summary>
    /// Overwritten with the report's DefaultThreshold each time a dialog opens; read as an amount
    /// by the high-value reports and, truncated to int, as a row count by the top-N reports.
    /// </summary>
    private decimal threshold = 1;
    /// <summary>
    /// Defaults to the first day of the current month through today, both taken from local time.
    /// </summary>
    private DateOnly fromDate = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    private DateOnly toDate = DateOnly.FromDateTime(DateTime.Today);
    /// <summary>
    /// Starts as EmptySnapshot and is always replaced whole, never set to null.
    /// </summary>
    private AccountingReportSnapshotResponse snapshot = EmptySnapshot;

    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// Checks this page's route against the session's roles and permissions; with no session an
    /// empty role list is passed.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/finance/accounting/reports", ApiClient.Session?.Roles ?? [], ApiClient.Session?.Permissions);
    /// <summary>
    /// Written into the Excel header row; "-" when no session is present.
    /// </summary>
    private string RunBy => ApiClient.Session?.DisplayName ?? "-";

    protected override async Task OnInitializedAsync()
    {
        // Runs first so IsReady and HasAccess read the session restored here.
        await ApiClient.InitializeAsync();
        if (IsReady && HasAccess)
        {
            // Loaded only for signed-in users with access; otherwise the page keeps the empty
            // snapshot.
            await LoadSnapshotAsync();
        }
        // Cleared whatever the outcome, since LoadSnapshotAsync catches its own exceptions.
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
            // A null response falls back to EmptySnapshot, so every reader can enumerate snapshot
            // without null checks.
            snapshot = await ApiClient.GetAccountingReportSnapshotAsync() ?? EmptySnapshot;
            // Clearing the error on success is what lets RunReportAsync tell afterwards whether
            // this reload worked.
            parameterError = null;
        }
        catch (Exception ex)
        {
            // The previous snapshot is discarded rather than kept, so after a failed reload every
            // dropdown and report is empty.
            snapshot = EmptySnapshot;
            parameterError = "Accounting reporting data could not be loaded: " + ex.Message;
        }
    }

    // ---- lists of values --------------------------------------------------

    private IEnumerable<LovOption> CampusOptions => snapshot.JournalLines.Where(row => row.CampusId is > 0).Select(row => new LovOption(row.CampusId!.Value, row.CampusName ?? ""))
        .Concat(snapshot.StudentLedger.Select(row => new LovOption(row.CampusId, row.CampusName)))
        .Concat(snapshot.SourceControls.Where(row => row.CampusId is > 0).Select(row => new LovOption(row.CampusId!.Value, row.CampusName)))
        .DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// Newest period first, by start date.
    /// </summary>
    private IEnumerable<AccountingPeriodResponse> PeriodOptions => snapshot.Periods.OrderByDescending(period => period.StartDate);

    /// <summary>
    /// Labels begin with the account code and sorting is by label, so accounts list in code order.
    /// </summary>
    private IEnumerable<LovOption> AccountOptions => snapshot.Accounts.Select(row => new LovOption(row.AccountId, row.AccountCode + " - " + row.AccountName)).OrderBy(option => option.Name);

    /// <summary>
    /// Each of these string lists goes through Distinct below, so null, blank and case variants
    /// never appear as choices.
    /// </summary>
    private IEnumerable<string> AccountTypeOptions => Distinct(snapshot.Accounts.Select(row => row.AccountType));

    /// <summary>
    /// Merges source types from journal lines and from source controls, so a type found in only one
    /// of them still appears.
    /// </summary>
    private IEnumerable<string> SourceTypeOptions => Distinct(snapshot.JournalLines.Select(row => row.SourceType).Concat(snapshot.SourceControls.Select(row => row.SourceType)));

    private IEnumerable<string> JournalStatusOptions => Distinct(snapshot.JournalLines.Select(row => row.Status));

    /// <summary>
    /// Ledger rows come first, so when a student appears in both lists DistinctBy keeps the
    /// ledger's label.
    /// </summary>
    private IEnumerable<LovOption> StudentOptions => snapshot.StudentLedger.Select(row => new LovOption(row.StudentId, row.StudentCode + " - " + row.StudentName))
        .Concat(snapshot.JournalLines.Where(row => row.StudentId is > 0).Select(row => new LovOption(row.StudentId!.Value, row.StudentCode + " - " + row.StudentName)))
        .DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// Narrowed to the selected campus when campusId is positive; zero or below lists grades from
    /// every campus.
    /// </summary>
    private IEnumerable<LovOption> GradeOptions => snapshot.StudentLedger.Where(row => campusId <= 0 || row.CampusId == campusId)
        .Select(row => new LovOption(row.GradeLevelId, row.GradeName)).DistinctBy(option => option.Id).OrderBy(option => option.Name);

    /// <summary>
    /// Lists only sections of the currently chosen grade and skips rows without a section, so the
    /// choices change with gradeLevelId.
    /// </summary>
    private IEnumerable<LovOption> SectionOptions => snapshot.StudentLedger.Where(row => row.GradeLevelId == gradeLevelId && row.SectionId is > 0)
        .Select(row => new LovOption(row.SectionId!.Value, row.SectionName)).DistinctBy(option => option.Id).OrderBy(option => option.Name);

    private IEnumerable<string> EntryTypeOptions => Distinct(snapshot.StudentLedger.Select(row => row.EntryType));

    private IEnumerable<string> EntityTypeOptions => Distinct(snapshot.AuditEvents.Select(row => row.EntityType));

    private IEnumerable<string> ActionOptions => Distinct(snapshot.AuditEvents.Select(row => row.ActionName));

    private IEnumerable<string> PostingStatusOptions => Distinct(snapshot.SourceControls.Select(row => row.PostingStatus));

    /// <summary>
    /// Drops null and blank values, merges case variants keeping the first spelling seen, then
    /// sorts with the default string comparer; "Posted", "posted" and "" give just "Posted".
    /// </summary>
    private static IEnumerable<string> Distinct(IEnumerable<string?> values) =>
        values.Where(value => !string.IsNullOrWhiteSpace(value)).Select(value => value!).Distinct(StringComparer.OrdinalIgnoreCase).Order();

    /// <summary>
    /// Choosing a period sets the date range to its start and end; "Custom date range" (0) keeps
    /// the dates as they are.
    /// </summary>
    private void ApplyPeriod()
    {
        // Only the dates change here: filtering reads fromDate and toDate, while periodId itself
        // only feeds the parameter list shown with the result.
        if (snapshot.Periods.FirstOrDefault(period => period.AccountingPeriodId == periodId) is { } period)
        {
            fromDate = period.StartDate;
            toDate = period.EndDate;
        }
    }

    // ---- catalog and parameters -------------------------------------------

    private IEnumerable<ReportDefinition> FilteredReports => string.IsNullOrWhiteSpace(searchText)
        ? Reports
        : Reports.Where(report => report.Name.Contains(searchText, StringComparison.OrdinalIgnoreCase)
            || report.Description.Contains(searchText, StringComparison.OrdinalIgnoreCase)
            || report.Category.Contains(searchText, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Resetting threshold means a value typed for one report never carries into another, whereas
    /// campus, dates and the other filters do carry over between reports.
    /// </summary>
    private void OpenParameters(ReportDefinition report)
    {
        selectedReport = report;
        threshold = report.DefaultThreshold;
        parameterError = null;
    }

    /// <summary>
    /// Also clears any pending error so the next dialog opens clean.
    /// </summary>
    private void CloseParameters()
    {
        selectedReport = null;
        parameterError = null;
    }

    /// <summary>
    /// False whenever no report is selected, which is why RunReportAsync builds rows and parameters
    /// before clearing selectedReport.
    /// </summary>
    private bool Uses(ParameterKind kind) => selectedReport is not null && selectedReport.Parameters.HasFlag(kind);

    /// <summary>
    /// Walks the ParameterKind values in declaration order and skips None, because HasFlag with a
    /// zero value is true for every report; kinds without a custom label use their enum name, such
    /// as Campus or Threshold.
    /// </summary>
    private static string ParameterSummary(ReportDefinition report)
    {
        var names = Enum.GetValues<ParameterKind>().Where(kind => kind != ParameterKind.None && report.Parameters.HasFlag(kind))
            .Select(kind => kind switch
            {
                ParameterKind.AccountType => "Account type",
                ParameterKind.SourceType => "Source type",
                ParameterKind.EntryType => "Entry type",
                ParameterKind.EntityType => "Entity",
                ParameterKind.PostingStatus => "Posting status",
                ParameterKind.DateRange => "Date range",
                _ => kind.ToString()
            })
            .ToArray();
        // A report whose flags hold no other kind reads "No parameters".
        return names.Length == 0 ? "No parameters" : string.Join(", ", names);
    }

    // ---- running ----------------------------------------------------------

    private async Task RunReportAsync()
    {
        // Nothing to run when the dialog is closed.
        if (selectedReport is not { } report)
        {
            return;
        }

        // Validation happens before any network call; the error shows in the dialog, which stays
        // open.
        if (Uses(ParameterKind.DateRange) && fromDate > toDate)
        {
            parameterError = "From date cannot be later than To date.";
            return;
        }
        // Zero or less is refused, since top-N reports would otherwise take no rows and high-value
        // filters would keep everything.
        if (Uses(ParameterKind.Threshold) && threshold <= 0)
        {
            parameterError = "Threshold must be greater than zero.";
            return;
        }

        isRunning = true;
        parameterError = null;
        try
        {
            // Reloads on every run so results reflect current data rather than what loaded with
            // the page.
            await LoadSnapshotAsync();
            // parameterError was cleared just above and LoadSnapshotAsync sets it only on failure,
            // so a value here means this reload failed; the dialog stays open with the message and
            // result keeps its earlier value.
            if (parameterError is not null)
            {
                return;
            }

            // BuildRows and Parameters run while selectedReport is still set, since Uses returns
            // false once it is cleared; the run time is local time.
            result = new ReportResult(report, BuildRows(report), Parameters(), DateTime.Now,
                "Generated from the journals, student ledgers, periods, posting profiles, source controls and audit events you are authorized to view.");
            // Clearing the selection closes the dialog only after a successful run.
            selectedReport = null;
        }
        finally
        {
            // Reset in finally so an exception from a row builder cannot leave the page stuck in
            // the running state.
            isRunning = false;
        }
    }

    /// <summary>
    /// Mode picks the builder; builders shared by several reports also get the key to choose their
    /// subset and ordering.
    /// </summary>
    private IReadOnlyCollection<ReportRow> BuildRows(ReportDefinition report) => report.Mode switch
    {
        ReportMode.Balance => BalanceRows(report.Key),
        ReportMode.AccountType => AccountTypeRows(),
        ReportMode.Dormant => DormantRows(),
        ReportMode.JournalRegister => JournalRegisterRows(report.Key),
        ReportMode.JournalLine => JournalLineRows(report.Key),
        ReportMode.JournalSummary => JournalSummaryRows(report.Key),
        ReportMode.DuplicateSource => DuplicateSourceRows(),
        ReportMode.StudentLedger => StudentLedgerRows(),
        ReportMode.StudentBalance => StudentBalanceRows(report.Key),
        ReportMode.StudentControl => StudentControlRows(),
        ReportMode.LedgerSummary => LedgerSummaryRows(),
        ReportMode.SourceSummary => SourceSummaryRows(report.Key),
        ReportMode.SourceDetail => SourceDetailRows(report.Key),
        ReportMode.Period => PeriodRows(),
        ReportMode.Profile => ProfileRows(),
        _ => AuditRows()
    };

    /// <summary>
    /// Records the effective value of each parameter the report uses, in a fixed order unrelated to
    /// the dialog layout.
    /// </summary>
    private IReadOnlyCollection<ReportParameter> Parameters()
    {
        var parameters = new List<ReportParameter>();
        // Ids of zero or below print the "all" label; an id missing from the current options
        // prints as the raw number.
        string Name(IEnumerable<LovOption> options, long id, string all) => id <= 0 ? all : options.FirstOrDefault(option => option.Id == id)?.Name ?? id.ToString();
        string Value(string? value, string all) => string.IsNullOrWhiteSpace(value) ? all : value;
        if (Uses(ParameterKind.Campus)) parameters.Add(new("Campus", Name(CampusOptions, campusId, "All campuses")));
        // The period label comes from PeriodName; 0 prints "Custom date range".
        if (Uses(ParameterKind.Period)) parameters.Add(new("Accounting period", Name(PeriodOptions.Select(period => new LovOption(period.AccountingPeriodId, period.PeriodName)), periodId, "Custom date range")));
        if (Uses(ParameterKind.Account)) parameters.Add(new("Account", Name(AccountOptions, accountId, "All accounts")));
        if (Uses(ParameterKind.AccountType)) parameters.Add(new("Account type", Value(accountType, "All account types")));
        if (Uses(ParameterKind.SourceType)) parameters.Add(new("Source type", Value(sourceType, "All source types")));
        if (Uses(ParameterKind.Status)) parameters.Add(new("Journal status", Value(status, "All statuses")));
        if (Uses(ParameterKind.Student)) parameters.Add(new("Student", Name(StudentOptions, studentId, "All students")));
        if (Uses(ParameterKind.Grade)) parameters.Add(new("Grade", Name(GradeOptions, gradeLevelId, "All grades")));
        if (Uses(ParameterKind.Section)) parameters.Add(new("Section", Name(SectionOptions, sectionId, "All sections")));
        if (Uses(ParameterKind.EntryType)) parameters.Add(new("Ledger entry type", Value(entryType, "All entry types")));
        if (Uses(ParameterKind.EntityType)) parameters.Add(new("Audit entity", Value(entityType, "All entities")));
        if (Uses(ParameterKind.Action)) parameters.Add(new("Audit action", Value(actionName, "All actions")));
        if (Uses(ParameterKind.PostingStatus)) parameters.Add(new("Posting status", Value(postingStatus, "All posting states")));
        // Dates print as day, short month and year, for example "01 Mar 2024 - 31 Mar 2024".
        if (Uses(ParameterKind.DateRange)) parameters.Add(new("Date range", $"{fromDate:dd MMM yyyy} - {toDate:dd MMM yyyy}"));
        // Printed with two decimals even for top-N counts, so a count of 10 shows as "10.00".
        if (Uses(ParameterKind.Threshold)) parameters.Add(new("Threshold / top N", threshold.ToString("N2")));
        return parameters;
    }

    /// <summary>
    /// Compares calendar dates only, so any time on toDate is included: an entry at 23:59 on the
    /// last day passes a range ending that day.
    /// </summary>
    private bool InDate(DateTime value) => !Uses(ParameterKind.DateRange) || (DateOnly.FromDateTime(value) >= fromDate && DateOnly.FromDateTime(value) <= toDate);

    /// <summary>
    /// A blank filter matches every value; otherwise the comparison ignores case.
    /// </summary>
    private static bool Same(string? value, string? filter) => string.IsNullOrWhiteSpace(filter) || string.Equals(value, filter, StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// When the report uses campus and one is chosen, rows with a null campus fail the equality and
    /// are excluded.
    /// </summary>
    private bool InCampus(long? rowCampusId) => !Uses(ParameterKind.Campus) || campusId <= 0 || rowCampusId == campusId;

    /// <summary>
    /// Each filter applies only when the running report takes it; zero ids and blank text mean all.
    /// </summary>
    private bool MatchesLine(AccountingReportJournalRowResponse row) =>
        InCampus(row.CampusId)
        && (!Uses(ParameterKind.SourceType) || Same(row.SourceType, sourceType))
        && (!Uses(ParameterKind.Status) || Same(row.Status, status))
        && (!Uses(ParameterKind.Account) || accountId <= 0 || row.AccountId == accountId)
        && (!Uses(ParameterKind.AccountType) || Same(row.AccountType, accountType))
        && (!Uses(ParameterKind.Student) || studentId <= 0 || row.StudentId == studentId)
        && InDate(row.JournalDate);

    /// <summary>
    /// Same pattern as MatchesLine for ledger entries; grade and section filters apply only when
    /// the report takes them.
    /// </summary>
    private bool MatchesLedger(AccountingReportStudentLedgerRowResponse row) =>
        InCampus(row.CampusId)
        && (!Uses(ParameterKind.Student) || studentId <= 0 || row.StudentId == studentId)
        && (!Uses(ParameterKind.Grade) || gradeLevelId <= 0 || row.GradeLevelId == gradeLevelId)
        && (!Uses(ParameterKind.Section) || sectionId <= 0 || row.SectionId == sectionId)
        && (!Uses(ParameterKind.EntryType) || Same(row.EntryType, entryType))
        && InDate(row.EntryDate);

    /// <summary>
    /// Source controls can be narrowed only by campus, source type, posting status and dates.
    /// </summary>
    private bool MatchesSource(AccountingReportSourceControlRowResponse row) =>
        InCampus(row.CampusId)
        && (!Uses(ParameterKind.SourceType) || Same(row.SourceType, sourceType))
        && (!Uses(ParameterKind.PostingStatus) || Same(row.PostingStatus, postingStatus))
        && InDate(row.SourceDate);

    /// <summary>
    /// Debit-normal accounts (assets, expenses) balance as debit less credit; the rest the other way.
    /// </summary>
    private static decimal NormalBalance(string normalBalance, decimal debit, decimal credit) =>
        normalBalance.StartsWith("D", StringComparison.OrdinalIgnoreCase) ? debit - credit : credit - debit;

    /// <summary>
    /// Case-insensitive match against any of the listed type names.
    /// </summary>
    private static bool IsType(string value, params string[] types) => types.Any(type => string.Equals(value, type, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// One row per account with movement: statements keep their account types, top-N reports rank
    /// by absolute balance. Share is each account's part of the absolute balances in scope.
    /// </summary>
    private IReadOnlyCollection<ReportRow> BalanceRows(string key)
    {
        // Groups filtered lines by account and takes code, name, type and normal side from the
        // first line of each group.
        var accounts = snapshot.JournalLines.Where(MatchesLine)
            .GroupBy(row => row.AccountId)
            .Select(group =>
            {
                var first = group.First();
                var debit = group.Sum(row => row.DebitAmount);
                var credit = group.Sum(row => row.CreditAmount);
                // A debit-normal account with 5,000 debit and 1,200 credit gives 3,800; a
                // credit-normal one with the same lines gives -3,800.
                return new { first.AccountCode, first.AccountName, first.AccountType, first.NormalBalance, Debit = debit, Credit = credit, Balance = NormalBalance(first.NormalBalance, debit, credit) };
            })
            .Where(row => key switch
            {
                "balance-sheet" => IsType(row.AccountType, "Asset", "Liability", "Equity"),
                "income-statement" or "revenue-expense" => IsType(row.AccountType, "Revenue", "Expense"),
                "revenue-statement" => IsType(row.AccountType, "Revenue"),
                "expense-statement" => IsType(row.AccountType, "Expense"),
                _ => true
            })
            .ToArray();
        // Summed before any top-N cut, so ranked shares need not add up to 100; Math.Max avoids
        // dividing by zero when nothing is left. Balances 300 and -100 give a total of 400 and
        // shares of 75.0% and 25.0%.
        var total = Math.Max(1, accounts.Sum(row => Math.Abs(row.Balance)));
        // The (int) cast truncates, so a threshold of 10.9 keeps ten accounts; revenue-expense
        // lists revenue accounts first, each group by account code.
        var ordered = key switch
        {
            "top-accounts" or "account-concentration" => accounts.OrderByDescending(row => Math.Abs(row.Balance)).Take((int)threshold),
            "revenue-expense" => accounts.OrderBy(row => IsType(row.AccountType, "Revenue") ? 0 : 1).ThenBy(row => row.AccountCode),
            _ => accounts.OrderBy(row => row.AccountCode)
        };
        // Emits the eight cells in BalanceColumns order; the share uses the absolute balance.
        return ordered.Select(row => R(Text(row.AccountCode), Text(row.AccountName), Text(row.AccountType), Text(row.NormalBalance),
            Money(row.Debit), Money(row.Credit), Money(row.Balance), Percent(Math.Abs(row.Balance) * 100 / total))).ToArray();
    }

    /// <summary>
    /// Counts distinct accounts and journals per type; net is debit less credit whatever the
    /// accounts' normal side.
    /// </summary>
    private IReadOnlyCollection<ReportRow> AccountTypeRows() => snapshot.JournalLines.Where(MatchesLine)
        .GroupBy(row => row.AccountType)
        .OrderBy(group => group.Key)
        .Select(group => R(Text(group.Key), Number(group.Select(row => row.AccountId).Distinct().Count()), Number(group.Select(row => row.JournalEntryId).Distinct().Count()),
            Money(group.Sum(row => row.DebitAmount)), Money(group.Sum(row => row.CreditAmount)), Money(group.Sum(row => row.DebitAmount - row.CreditAmount))))
        .ToArray();

    private IReadOnlyCollection<ReportRow> DormantRows()
    {
        // Holds every account with at least one line passing the current filters, so an account
        // moved only at another campus or outside the dates still counts as dormant.
        var moved = snapshot.JournalLines.Where(MatchesLine).Select(row => row.AccountId).ToHashSet();
        // Lists from the whole chart, inactive accounts included, with the type filter applied
        // again here since chart rows do not pass through MatchesLine.
        return snapshot.Accounts.Where(row => !moved.Contains(row.AccountId) && (!Uses(ParameterKind.AccountType) || Same(row.AccountType, accountType)))
            .OrderBy(row => row.AccountCode)
            .Select(row => R(Text(row.AccountCode), Text(row.AccountName), Text(row.AccountType), Text(row.NormalBalance),
                Text(row.IsControlAccount ? "Yes" : "No"), Text(row.AllowDirectPosting ? "Yes" : "No"), Text(row.IsActive ? "Active" : "Inactive")))
            .ToArray();
    }

    /// <summary>
    /// One row per journal entry, newest first; unbalanced-journals keeps entries whose debit and
    /// credit differ by more than one cent.
    /// </summary>
    private IReadOnlyCollection<ReportRow> JournalRegisterRows(string key)
    {
        // Header fields come from each entry's first filtered line; counts and totals cover only
        // the lines that passed the filters.
        var entries = snapshot.JournalLines.Where(MatchesLine).GroupBy(row => row.JournalEntryId)
            .Select(group => new { First = group.First(), Lines = group.Count(), Debit = group.Sum(row => row.DebitAmount), Credit = group.Sum(row => row.CreditAmount) });
        // Debit 1,000.00 against credit 999.99 differs by exactly .01 and is not listed, while
        // 999.98 is.
        if (key == "unbalanced-journals") entries = entries.Where(row => Math.Abs(row.Debit - row.Credit) > .01m);
        // Newest date first, with higher entry ids first within a date.
        return entries.OrderByDescending(row => row.First.JournalDate).ThenByDescending(row => row.First.JournalEntryId)
            .Select(row => R(Text(row.First.JournalNumber), Text(row.First.JournalDate.ToString("dd MMM yyyy")), Text(row.First.SourceType),
                Text(row.First.SourceId?.ToString()), Text(row.First.CampusName ?? "Global"), Number(row.Lines), Money(row.Debit), Money(row.Credit),
                Money(row.Debit - row.Credit), Text(row.First.Status)))
            .ToArray();
    }

    /// <summary>
    /// Line registers by key: cash and bank books keep the accounts of the cash or bank posting
    /// profiles, student-journal lines with a student, high-value-journals lines of entries whose
    /// debit reaches the threshold, reversal-register reversals and the journals they reverse.
    /// </summary>
    private IReadOnlyCollection<ReportRow> JournalLineRows(string key)
    {
        // Materialized once, since several branches below enumerate it.
        var lines = snapshot.JournalLines.Where(MatchesLine).ToArray();
        // Takes only active profiles, and the suffix match ignores case, so keys ending in ".cash"
        // also count.
        HashSet<long> ProfileAccounts(string suffix) => snapshot.PostingProfiles
            .Where(row => row.IsActive && row.ProfileKey.EndsWith(suffix, StringComparison.OrdinalIgnoreCase)).Select(row => row.AccountId).ToHashSet();
        // High-value sums debit over each entry's filtered lines, not the whole entry;
        // reversal-register checks the unfiltered snapshot, so an original stays listed even when
        // its reversal falls outside the filters.
        IEnumerable<AccountingReportJournalRowResponse> rows = key switch
        {
            "cash-book" => lines.Where(row => ProfileAccounts(".Cash").Contains(row.AccountId)),
            "bank-book" => lines.Where(row => ProfileAccounts(".Bank").Contains(row.AccountId)),
            "student-journal" => lines.Where(row => row.StudentId is not null),
            "high-value-journals" => lines.GroupBy(row => row.JournalEntryId).Where(group => group.Sum(row => row.DebitAmount) >= threshold).SelectMany(group => group),
            "reversal-register" => lines.Where(row => row.ReversalOfJournalEntryId is not null
                || snapshot.JournalLines.Any(other => other.ReversalOfJournalEntryId == row.JournalEntryId)),
            _ => lines
        };
        // Newest date first, then entry and line ids ascending so each journal's lines stay
        // together in order.
        return rows.OrderByDescending(row => row.JournalDate).ThenBy(row => row.JournalEntryId).ThenBy(row => row.JournalLineId)
            .Select(row => R(Text(row.JournalNumber), Text(row.JournalDate.ToString("dd MMM yyyy")), Text(row.SourceType), Text(row.AccountCode),
                Text(row.AccountName), Text(row.StudentId is null ? null : row.StudentCode + " - " + row.StudentName), Money(row.DebitAmount), Money(row.CreditAmount),
                Text(row.Status), Text(row.LineDescription ?? row.Description)))
            .ToArray();
    }

    /// <summary>
    /// Groups lines by day or month (in date order), or by source, campus or status.
    /// </summary>
    private IReadOnlyCollection<ReportRow> JournalSummaryRows(string key)
    {
        var lines = snapshot.JournalLines.Where(MatchesLine);
        // Date groups use yyyy-MM-dd or yyyy-MM text as keys so string order is date order; the
        // readable labels are formatted separately below.
        var groups = key switch
        {
            "daily-book" => lines.GroupBy(row => row.JournalDate.ToString("yyyy-MM-dd")).OrderBy(group => group.Key),
            "monthly-movement" => lines.GroupBy(row => row.JournalDate.ToString("yyyy-MM")).OrderBy(group => group.Key),
            "source-volume" => lines.GroupBy(row => row.SourceType).OrderBy(group => group.Key),
            "campus-journals" => lines.GroupBy(row => row.CampusName ?? "Global").OrderBy(group => group.Key),
            _ => lines.GroupBy(row => row.Status).OrderBy(group => group.Key)
        };
        // Sources counts distinct source type and id pairs; Reversals counts distinct entries that
        // reverse another journal.
        return groups.Select(group => R(
            Text(key switch
            {
                "daily-book" => group.First().JournalDate.ToString("dd MMM yyyy"),
                "monthly-movement" => group.First().JournalDate.ToString("MMM yyyy"),
                _ => group.Key
            }),
            Number(group.Select(row => row.JournalEntryId).Distinct().Count()),
            Number(group.Count()),
            Money(group.Sum(row => row.DebitAmount)),
            Money(group.Sum(row => row.CreditAmount)),
            Number(group.Where(row => row.SourceId is not null).Select(row => (row.SourceType, row.SourceId)).Distinct().Count()),
            Number(group.Where(row => row.ReversalOfJournalEntryId is not null).Select(row => row.JournalEntryId).Distinct().Count())
        )).ToArray();
    }

    /// <summary>
    /// A source counts as duplicated once its lines span more than one distinct journal entry, so a
    /// posting and its reversal also show up here.
    /// </summary>
    private IReadOnlyCollection<ReportRow> DuplicateSourceRows() => snapshot.JournalLines.Where(row => row.SourceId is not null && MatchesLine(row))
        .GroupBy(row => (row.SourceType, SourceId: row.SourceId!.Value))
        .Where(group => group.Select(row => row.JournalEntryId).Distinct().Count() > 1)
        .OrderBy(group => group.Key.SourceType).ThenBy(group => group.Key.SourceId)
        .Select(group => R(Text(group.Key.SourceType), Text(group.Key.SourceId.ToString()), Number(group.Select(row => row.JournalEntryId).Distinct().Count()),
            Text(string.Join(", ", group.Select(row => row.JournalNumber).Distinct())), Money(group.Sum(row => row.DebitAmount)), Money(group.Sum(row => row.CreditAmount)),
            Text(string.Join(", ", group.Select(row => row.Status).Distinct()))))
        .ToArray();

    /// <summary>
    /// Entries by student and date; the running balance (debit less credit) restarts per student.
    /// </summary>
    private IReadOnlyCollection<ReportRow> StudentLedgerRows()
    {
        var rows = new List<ReportRow>();
        // Students are ordered by the code on their first filtered entry.
        foreach (var student in snapshot.StudentLedger.Where(MatchesLedger).GroupBy(row => row.StudentId).OrderBy(group => group.First().StudentCode))
        {
            // Restarts at zero for each student.
            var balance = 0m;
            foreach (var row in student.OrderBy(row => row.EntryDate).ThenBy(row => row.StudentLedgerEntryId))
            {
                // A charge of 500 followed by a payment of 200 gives running balances of 500 and
                // 300.
                balance += row.DebitAmount - row.CreditAmount;
                rows.Add(R(Text(row.EntryDate.ToString("dd MMM yyyy")), Text(row.StudentCode), Text(row.StudentName), Text(row.GradeName), Text(row.EntryType),
                    Text(row.ReferenceNumber), Text(row.Description), Money(row.DebitAmount), Money(row.CreditAmount), Money(balance)));
            }
        }
        return rows;
    }

    /// <summary>
    /// One row per student, balance being debit less credit: credit balances are below zero,
    /// high balances at or above the threshold, exposure ranks the top N by absolute balance.
    /// </summary>
    private IReadOnlyCollection<ReportRow> StudentBalanceRows(string key)
    {
        // Name, campus, grade and section come from each student's first filtered entry.
        var students = snapshot.StudentLedger.Where(MatchesLedger).GroupBy(row => row.StudentId)
            .Select(group => new { First = group.First(), Entries = group.Count(), Debit = group.Sum(row => row.DebitAmount), Credit = group.Sum(row => row.CreditAmount) })
            .Select(row => new { row.First, row.Entries, row.Debit, row.Credit, Balance = row.Debit - row.Credit });
        // Credit balances list the most negative first; high balances keep values at or above the
        // threshold, so 10,000 passes a 10,000 threshold; exposure keeps the top (int)threshold by
        // absolute balance.
        students = key switch
        {
            "student-credit-balances" => students.Where(row => row.Balance < 0).OrderBy(row => row.Balance),
            "high-student-balances" => students.Where(row => row.Balance >= threshold).OrderByDescending(row => row.Balance),
            "student-balance-analysis" => students.OrderByDescending(row => Math.Abs(row.Balance)).Take((int)threshold),
            _ => students.OrderBy(row => row.First.GradeName).ThenBy(row => row.First.StudentName)
        };
        // Emits the nine cells in StudentBalanceColumns order.
        return students.Select(row => R(Text(row.First.StudentCode), Text(row.First.StudentName), Text(row.First.CampusName), Text(row.First.GradeName),
            Text(row.First.SectionName), Number(row.Entries), Money(row.Debit), Money(row.Credit), Money(row.Balance))).ToArray();
    }

    /// <summary>
    /// Student-linked GL lines against student ledger entries; variance is the GL net less the
    /// ledger net, so a fully posted ledger shows zero.
    /// </summary>
    private IReadOnlyCollection<ReportRow> StudentControlRows()
    {
        // Only journal lines carrying a student take part, keyed by that student.
        var gl = snapshot.JournalLines.Where(row => row.StudentId is not null && MatchesLine(row)).ToLookup(row => row.StudentId!.Value);
        var ledger = snapshot.StudentLedger.Where(MatchesLedger).ToLookup(row => row.StudentId);
        // The union lists students found on either side, so one missing entirely from the ledger
        // or the GL still shows its full amount as variance.
        return gl.Select(group => group.Key).Union(ledger.Select(group => group.Key))
            .Select(id =>
            {
                // Ledger names are preferred; First cannot fail because every id came from at
                // least one lookup, and a missing key yields an empty sequence.
                var name = ledger[id].Select(row => (StudentCode: row.StudentCode, StudentName: row.StudentName)).Concat(gl[id].Select(row => (StudentCode: row.StudentCode ?? "", StudentName: row.StudentName ?? ""))).First();
                decimal glDebit = gl[id].Sum(row => row.DebitAmount), glCredit = gl[id].Sum(row => row.CreditAmount);
                decimal ledgerDebit = ledger[id].Sum(row => row.DebitAmount), ledgerCredit = ledger[id].Sum(row => row.CreditAmount);
                // GL debit 1,000 and credit 400 (net 600) against a ledger net of 500 give a
                // variance of 100.
                return (name.StudentCode, name.StudentName, glDebit, glCredit, ledgerDebit, ledgerCredit, Variance: (glDebit - glCredit) - (ledgerDebit - ledgerCredit));
            })
            .OrderByDescending(row => Math.Abs(row.Variance)).ThenBy(row => row.StudentCode)
            .Select(row => R(Text(row.StudentCode), Text(row.StudentName), Money(row.glDebit), Money(row.glCredit), Money(row.ledgerDebit), Money(row.ledgerCredit), Money(row.Variance)))
            .ToArray();
    }

    /// <summary>
    /// Net is debit less credit for each entry type; Students counts distinct student ids in the
    /// group.
    /// </summary>
    private IReadOnlyCollection<ReportRow> LedgerSummaryRows() => snapshot.StudentLedger.Where(MatchesLedger)
        .GroupBy(row => row.EntryType)
        .OrderBy(group => group.Key)
        .Select(group => R(Text(group.Key), Number(group.Count()), Number(group.Select(row => row.StudentId).Distinct().Count()),
            Money(group.Sum(row => row.DebitAmount)), Money(group.Sum(row => row.CreditAmount)), Money(group.Sum(row => row.DebitAmount - row.CreditAmount))))
        .ToArray();

    /// <summary>
    /// Sources by type and posting state, by type, or by month and type; a source counts as posted
    /// once it references a journal.
    /// </summary>
    private IReadOnlyCollection<ReportRow> SourceSummaryRows(string key)
    {
        var sources = snapshot.SourceControls.Where(MatchesSource);
        // Monthly keys start with yyyy-MM, so groups sort by month and then by source type.
        var groups = key switch
        {
            "posting-status-flow" => sources.GroupBy(row => row.SourceType + " / " + row.PostingStatus).OrderBy(group => group.Key),
            "source-monthly-trend" => sources.GroupBy(row => row.SourceDate.ToString("yyyy-MM") + " " + row.SourceType).OrderBy(group => group.Key),
            _ => sources.GroupBy(row => row.SourceType).OrderBy(group => group.Key)
        };
        return groups.Select(group =>
        {
            // Posted means the source references a journal, whatever its PostingStatus text says.
            var posted = group.Where(row => row.PostedJournalEntryId is not null).ToArray();
            var label = key == "source-monthly-trend" ? group.First().SourceDate.ToString("MMM yyyy") + " " + group.First().SourceType : group.Key;
            // Groups are never empty, so the division is safe; 3 of 4 sources posted gives 75.0%.
            return R(Text(label), Number(group.Count()), Money(group.Sum(row => row.Amount)), Number(posted.Length), Number(group.Count() - posted.Length),
                Money(posted.Sum(row => row.Amount)), Percent(posted.Length * 100m / group.Count()));
        }).ToArray();
    }

    private IReadOnlyCollection<ReportRow> SourceDetailRows(string key)
    {
        var sources = snapshot.SourceControls.Where(MatchesSource);
        // Unposted sources list oldest first; high-value keeps unposted amounts at or above the
        // threshold, largest first.
        sources = key switch
        {
            "unposted-sources" => sources.Where(row => row.PostedJournalEntryId is null).OrderBy(row => row.SourceDate),
            "high-value-unposted" => sources.Where(row => row.PostedJournalEntryId is null && row.Amount >= threshold).OrderByDescending(row => row.Amount),
            _ => sources.OrderByDescending(row => row.SourceDate)
        };
        // Built from the whole snapshot, not the filtered lines, so a source can show its journal
        // number even when that journal is outside the filters.
        var journals = snapshot.JournalLines.GroupBy(row => row.JournalEntryId).ToDictionary(group => group.Key, group => group.First().JournalNumber);
        return sources.Select(row => R(Text(row.SourceType), Text(row.SourceNumber), Text(row.SourceDate.ToString("dd MMM yyyy")), Text(row.CampusName),
            Money(row.Amount), Text(row.SourceStatus), Text(row.PostingStatus),
            Text(row.PostedJournalEntryId is { } id ? journals.GetValueOrDefault(id, id.ToString()) : null))).ToArray();
    }

    private IReadOnlyCollection<ReportRow> PeriodRows()
    {
        // Applies only the campus filter; dates come from each period instead of the dialog.
        var lines = snapshot.JournalLines.Where(row => InCampus(row.CampusId)).ToArray();
        // Counts distinct journals whose date falls between the period's start and end, both
        // inclusive.
        return snapshot.Periods.OrderByDescending(period => period.StartDate)
            .Select(period => R(Text(period.PeriodName), Text(period.StartDate.ToString("dd MMM yyyy")), Text(period.EndDate.ToString("dd MMM yyyy")), Text(period.Status),
                Number(lines.Where(row => DateOnly.FromDateTime(row.JournalDate) >= period.StartDate && DateOnly.FromDateTime(row.JournalDate) <= period.EndDate)
                    .Select(row => row.JournalEntryId).Distinct().Count()),
                Text(period.ClosedAt?.ToString("dd MMM yyyy hh:mm tt")), Text(period.ClosedBy)))
            .ToArray();
    }

    /// <summary>
    /// A campus keeps its own profiles and the global ones.
    /// </summary>
    private IReadOnlyCollection<ReportRow> ProfileRows() => snapshot.PostingProfiles
        .Where(row => (campusId <= 0 || row.CampusId is null || row.CampusId == campusId) && (!Uses(ParameterKind.AccountType) || Same(row.AccountType, accountType)))
        .OrderBy(row => row.ProfileKey).ThenBy(row => row.CampusId is null ? 0 : 1)
        .Select(row => R(Text(row.ProfileKey), Text(row.CampusId is null ? "Global" : row.CampusName), Text(row.AccountCode), Text(row.AccountName), Text(row.AccountType),
            Text(row.IsActive ? "Active" : "Inactive"), Text(row.UpdatedAt.ToString("dd MMM yyyy")), Text(row.UpdatedBy)))
        .ToArray();

    /// <summary>
    /// Entity and action filters apply directly, with blank meaning all; campus and dates go
    /// through the usual checks.
    /// </summary>
    private IReadOnlyCollection<ReportRow> AuditRows() => snapshot.AuditEvents
        .Where(row => InCampus(row.CampusId) && Same(row.EntityType, entityType) && Same(row.ActionName, actionName) && InDate(row.OccurredAt))
        .OrderByDescending(row => row.OccurredAt)
        .Select(row => R(Text(row.OccurredAt.ToString("dd MMM yyyy hh:mm tt")), Text(row.EntityType), Text(row.EntityId.ToString()), Text(row.ActionName),
            Text(row.PerformedBy), Text(row.CampusName), Text(AuditDetails(row.DetailsJson))))
        .ToArray();

    /// <summary>
    /// A JSON object reads as "name: value" pairs; anything else is shown as sent. The expense
    /// reports show their audit details the same way.
    /// </summary>
    internal static string AuditDetails(string? json)
    {
        // Null or blank details print as "-".
        if (string.IsNullOrWhiteSpace(json))
        {
            return "-";
        }
        try
        {
            // JsonDocument rents pooled memory, so the using returns it once the text is built.
            using var document = JsonDocument.Parse(json);
            // Each property prints as name and value text, so {"amount":50,"status":"Paid"} reads
            // "amount: 50; status: Paid"; nested values keep their raw JSON.
            return document.RootElement.ValueKind == JsonValueKind.Object
                ? string.Join("; ", document.RootElement.EnumerateObject().Select(property => $"{property.Name}: {property.Value}"))
                : json;
        }
        catch (JsonException)
        {
            // Text that is not valid JSON is shown exactly as sent.
            return json;
        }
    }

    private static ReportRow R(params ReportCell[] cells) => new(cells);
    /// <summary>
    /// Blank text prints as "-"; the second argument is false for text cells and true for numeric
    /// cells.
    /// </summary>
    private static ReportCell Text(string? value) => new(string.IsNullOrWhiteSpace(value) ? "-" : value, false);
    /// <summary>
    /// No decimals, with group separators from the current culture.
    /// </summary>
    private static ReportCell Number(decimal value) => new(value.ToString("N0"), true);
    private static ReportCell Money(decimal value) => new(value.ToString("N2"), true);
    /// <summary>
    /// One decimal plus a percent sign, so 33.333 prints "33.3%".
    /// </summary>
    private static ReportCell Percent(decimal value) => new(value.ToString("N1") + "%", true);

    // ---- export and print -------------------------------------------------

    /// <summary>
    /// The sheet opens with one row of report, time and user, then one row per parameter, an empty
    /// separator row, and one row per result row keyed by column name.
    /// </summary>
    private static List<Dictionary<string, string>> ExcelRows(ReportResult result, string runBy)
    {
        // Header row with the report name, the run time on a 12-hour clock and the user who ran
        // it.
        var rows = new List<Dictionary<string, string>>
        {
            new() { ["Report"] = result.Definition.Name, ["Generated"] = result.RunAt.ToString("dd-MMM-yyyy hh:mm tt"), ["Run by"] = runBy }
        };
        // One single-entry row per parameter, keyed by its label.
        rows.AddRange(result.Parameters.Select(parameter => new Dictionary<string, string> { [parameter.Label] = parameter.Value }));
        // An empty dictionary gives the blank separator row.
        rows.Add([]);
        // Keyed by column header; a row with fewer cells gets empty strings, and DistinctBy keeps
        // the first of any repeated header so ToDictionary cannot throw.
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

        // The file name is the report key, an underscore and the run time as yyyyMMdd_HHmmss in
        // 24-hour form, with an .xlsx extension.
        await Js.InvokeVoidAsync("downloadExcelData", result.Definition.Key + "_" + result.RunAt.ToString("yyyyMMdd_HHmmss") + ".xlsx", ExcelRows(result, RunBy));
    }

    /// <summary>
    /// Calls the browser's print function through JS interop.
    /// </summary>
    private async Task PrintAsync() => await Js.InvokeVoidAsync("print");
}
