/*
 * Defines the fixed catalog of accounting reports that the run logic reads. Each entry records a
 * key, display text, an icon, the row-building mode, its column headers, the parameter flags the
 * dialog offers and a default threshold. Column arrays and parameter combinations are shared, so
 * every report of one mode prints the same headers. BuildRows switches on Mode and several
 * builders then switch on Key, so keys and modes here must be changed together with those
 * switches. D is a positional shorthand for the record constructor.
 */
namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// The accounting report catalog: each definition names its row builder (Mode), its column set
/// and the parameters its dialog shows.
/// </summary>
public partial class AccountingReports
{
    /// <summary>
    /// Each value selects one row builder in BuildRows; modes shared by several reports rely on the
    /// report key inside that builder to pick filters and ordering.
    /// </summary>
    private enum ReportMode
    {
        /// <summary>
        /// Per-account debit, credit and normal-side balance; several catalog entries share this
        /// mode and BalanceRows tells them apart by key for account-type narrowing, ordering and
        /// top-N ranking.
        /// </summary>
        Balance,
        /// <summary>
        /// One row per account type, where net movement is plain debit less credit, not the
        /// normal-side balance.
        /// </summary>
        AccountType,
        /// <summary>
        /// Lists chart accounts absent from the filtered journal lines, so dormancy is judged
        /// against the chosen campus, dates and account type rather than all history.
        /// </summary>
        Dormant,
        /// <summary>
        /// One row per journal entry; the unbalanced-journals key narrows it to entries whose debit
        /// and credit totals differ.
        /// </summary>
        JournalRegister,
        /// <summary>
        /// One row per journal line; the key selects cash, bank, student, high-value or reversal
        /// subsets, and any other key keeps every filtered line.
        /// </summary>
        JournalLine,
        /// <summary>
        /// Journal lines grouped by day, month, source, campus or status depending on key, with
        /// status as the fallback grouping.
        /// </summary>
        JournalSummary,
        /// <summary>
        /// Source identifiers whose journal lines belong to more than one distinct journal entry.
        /// </summary>
        DuplicateSource,
        /// <summary>
        /// Student ledger entries in date order with a running balance that restarts for each
        /// student.
        /// </summary>
        StudentLedger,
        /// <summary>
        /// One row per student; the key chooses all students, credit balances, balances at or above
        /// the threshold, or a top-N ranking.
        /// </summary>
        StudentBalance,
        /// <summary>
        /// Compares student-linked journal lines with student ledger entries per student and ranks
        /// rows by absolute variance.
        /// </summary>
        StudentControl,
        /// <summary>
        /// Student ledger entries grouped by entry type, with the number of distinct students in
        /// each group.
        /// </summary>
        LedgerSummary,
        /// <summary>
        /// Source controls grouped by type, by type and posting state, or by month and type, with
        /// completion worked out from journal references.
        /// </summary>
        SourceSummary,
        /// <summary>
        /// One row per source control; the key picks all sources, unposted ones, or unposted ones
        /// at or above the threshold.
        /// </summary>
        SourceDetail,
        /// <summary>
        /// Every accounting period with the count of distinct journals dated inside it; only the
        /// campus filter applies.
        /// </summary>
        Period,
        /// <summary>
        /// Posting profiles, where a chosen campus keeps its own rows plus the global ones.
        /// </summary>
        Profile,
        /// <summary>
        /// Audit events filtered by campus, entity, action and dates; it is also the discard arm of
        /// BuildRows, so any mode without its own arm produces audit rows.
        /// </summary>
        Audit
    }

    /// <summary>
    /// DefaultThreshold is an amount, or a row count for the top-N reports; reports without the
    /// Threshold parameter carry 1.
    /// </summary>
    private sealed partial record ReportDefinition(
        string Key,
        string Name,
        string Category,
        string Description,
        string Hint,
        string Icon,
        ReportMode Mode,
        IReadOnlyCollection<string> Columns,
        ParameterKind Parameters,
        decimal DefaultThreshold);

    /// <summary>
    /// Declared const because ParameterKind is an enum, so, unlike the column arrays, these
    /// combinations do not depend on static initializer order.
    /// </summary>
    private const ParameterKind PeriodRange = ParameterKind.Campus | ParameterKind.Period | ParameterKind.DateRange;
    /// <summary>
    /// Extends the period filters with source type and posting status; the source-control reports
    /// use it, and high-value-unposted adds Threshold on top.
    /// </summary>
    private const ParameterKind SourceScope = ParameterKind.Campus | ParameterKind.Period | ParameterKind.SourceType | ParameterKind.PostingStatus | ParameterKind.DateRange;

    /// <summary>
    /// Each array's order must match the cell order of its row builder: ExcelRows pairs headers
    /// with cells by index, so inserting a header without a matching cell shifts every later value
    /// into the wrong column.
    /// </summary>
    private static readonly string[] BalanceColumns = ["Account", "Account Name", "Type", "Normal Balance", "Debit", "Credit", "Balance", "Share %"];
    /// <summary>
    /// Accounts and Journals are distinct counts within each account type.
    /// </summary>
    private static readonly string[] AccountTypeColumns = ["Account Type", "Accounts", "Journals", "Debit", "Credit", "Net Movement"];
    /// <summary>
    /// The last three columns show Yes/No flags and Active/Inactive, taken from the chart account
    /// row.
    /// </summary>
    private static readonly string[] DormantColumns = ["Account", "Account Name", "Type", "Normal Balance", "Control Account", "Direct Posting", "State"];
    /// <summary>
    /// Variance is debit less credit for the journal; unbalanced-journals keeps only rows where it
    /// exceeds one cent either way.
    /// </summary>
    private static readonly string[] JournalRegisterColumns = ["Journal", "Date", "Source", "Source ID", "Campus", "Lines", "Debit", "Credit", "Variance", "Status"];
    /// <summary>
    /// Student shows code and name only when the line carries a student id, otherwise "-".
    /// </summary>
    private static readonly string[] JournalLineColumns = ["Journal", "Date", "Source", "Account", "Account Name", "Student", "Debit", "Credit", "Status", "Description"];
    /// <summary>
    /// Group holds a day, month, source, campus or status label depending on the key; Sources
    /// counts distinct source type and id pairs.
    /// </summary>
    private static readonly string[] JournalSummaryColumns = ["Group", "Journals", "Lines", "Debit", "Credit", "Sources", "Reversals"];
    /// <summary>
    /// Journal Numbers and Statuses are comma-joined distinct values from all lines of the
    /// duplicated source.
    /// </summary>
    private static readonly string[] DuplicateSourceColumns = ["Source Type", "Source ID", "Journals", "Journal Numbers", "Debit", "Credit", "Statuses"];
    /// <summary>
    /// Running Balance accumulates debit less credit within one student and starts again at zero
    /// for the next.
    /// </summary>
    private static readonly string[] StudentLedgerColumns = ["Date", "Student", "Student Name", "Grade", "Entry Type", "Reference", "Description", "Debit", "Credit", "Running Balance"];
    /// <summary>
    /// Balance is debit less credit, so a student with more credits than charges shows a negative
    /// value.
    /// </summary>
    private static readonly string[] StudentBalanceColumns = ["Student", "Student Name", "Campus", "Grade", "Section", "Entries", "Debit", "Credit", "Balance"];
    /// <summary>
    /// GL columns come from student-linked journal lines, Ledger columns from student ledger
    /// entries; Variance is the GL net less the ledger net.
    /// </summary>
    private static readonly string[] StudentControlColumns = ["Student", "Student Name", "GL Debit", "GL Credit", "Ledger Debit", "Ledger Credit", "Variance"];
    /// <summary>
    /// Net is debit less credit summed over all entries of the type.
    /// </summary>
    private static readonly string[] LedgerSummaryColumns = ["Entry Type", "Entries", "Students", "Debit", "Credit", "Net"];
    /// <summary>
    /// Posted counts sources that reference a journal; Completion % is posted count times 100 over
    /// the group's source count.
    /// </summary>
    private static readonly string[] SourceSummaryColumns = ["Group", "Sources", "Amount", "Posted", "Unposted", "Posted Amount", "Completion %"];
    /// <summary>
    /// Journal shows the posted journal's number, or its id when the snapshot has no lines for that
    /// journal, or "-" when unposted.
    /// </summary>
    private static readonly string[] SourceDetailColumns = ["Source Type", "Source Number", "Date", "Campus", "Amount", "Source Status", "Posting Status", "Journal"];
    /// <summary>
    /// Closed At and Closed By print "-" while a period has no closing data, since blank text
    /// renders as a dash.
    /// </summary>
    private static readonly string[] PeriodColumns = ["Period", "Start", "End", "Status", "Journals", "Closed At", "Closed By"];
    /// <summary>
    /// Scope reads "Global" for profiles without a campus, otherwise the campus name.
    /// </summary>
    private static readonly string[] ProfileColumns = ["Profile Key", "Scope", "Account", "Account Name", "Type", "State", "Updated", "Updated By"];
    /// <summary>
    /// Details is the event's JSON turned into "name: value" pairs by AuditDetails.
    /// </summary>
    private static readonly string[] AuditColumns = ["Occurred At", "Entity", "Entity ID", "Action", "Performed By", "Campus", "Details"];

    /// <summary>
    /// The column arrays above must stay declared before this list, since static initializers run
    /// in textual order. Keys match the report preview catalog.
    /// </summary>
    private static readonly IReadOnlyList<ReportDefinition> Reports = new ReadOnlyItems<ReportDefinition>(new[]
    {
        D("trial-balance", "Trial Balance", "Financial statements", "Debit, credit, and normal-balance position for every transacting account.", "Debit and credit totals should agree for a balanced ledger.", "bi-calculator", ReportMode.Balance, BalanceColumns, PeriodRange | ParameterKind.AccountType, 1),
        D("balance-sheet", "Balance Sheet Account Schedule", "Financial statements", "Asset, liability, and equity account balances for the selected period.", "Select a closed period for a stable position.", "bi-bank", ReportMode.Balance, BalanceColumns, PeriodRange, 1),
        D("income-statement", "Income Statement Account Schedule", "Financial statements", "Revenue and expense account balances for the selected period.", "Use a full period to compare revenue with expenditure.", "bi-graph-up-arrow", ReportMode.Balance, BalanceColumns, PeriodRange, 1),
        D("revenue-statement", "Revenue Account Statement", "Financial statements", "Revenue account movement and contribution to recorded income.", "Share shows each account's part of total revenue.", "bi-cash-coin", ReportMode.Balance, BalanceColumns, PeriodRange, 1),
        D("expense-statement", "Expense Account Statement", "Financial statements", "Expense account movement and contribution to recorded expenditure.", "Share shows each account's part of total expenditure.", "bi-wallet2", ReportMode.Balance, BalanceColumns, PeriodRange, 1),
        D("revenue-expense", "Revenue and Expense Comparison", "Financial statements", "Detailed revenue and expense account balances in one schedule.", "Revenue accounts are listed before expense accounts.", "bi-arrow-left-right", ReportMode.Balance, BalanceColumns, PeriodRange, 1),
        D("journal-register", "General Journal Register", "Journals and books", "Journal-level register with source, line count, debit, credit, variance, and state.", "Filter by source or status for a focused register.", "bi-journal-text", ReportMode.JournalRegister, JournalRegisterColumns, JournalScope, 1),
        D("journal-lines", "Detailed Journal Lines", "Journals and books", "Account-by-account debit and credit lines with source and student context.", "Choose an account to review its postings.", "bi-list-columns", ReportMode.JournalLine, JournalLineColumns, JournalScope | ParameterKind.Account, 1),
        D("daily-book", "Daily Journal Book", "Journals and books", "Daily journal volume, line count, debit, credit, and source coverage.", "Use for daily close review.", "bi-calendar-day", ReportMode.JournalSummary, JournalSummaryColumns, JournalScope, 1),
        D("cash-book", "Cash Book", "Journals and books", "Journal lines posted to configured cash accounts.", "Cash accounts come from the cash posting profiles.", "bi-cash-stack", ReportMode.JournalLine, JournalLineColumns, JournalScope, 1),
        D("bank-book", "Bank Book", "Journals and books", "Journal lines posted to configured bank accounts.", "Bank accounts come from the bank posting profiles.", "bi-bank2", ReportMode.JournalLine, JournalLineColumns, JournalScope, 1),
        D("student-journal", "Student-linked Journal Register", "Journals and books", "Journal lines carrying a student accounting dimension.", "Select a student to follow their postings.", "bi-person-vcard", ReportMode.JournalLine, JournalLineColumns, JournalScope | ParameterKind.Student, 1),
        D("high-value-journals", "High-value Journal Register", "Journals and books", "Journal lines belonging to entries above the selected debit threshold.", "Set the threshold to the school's review limit.", "bi-currency-exchange", ReportMode.JournalLine, JournalLineColumns, JournalScope | ParameterKind.Threshold, 100_000),
        D("account-ledger", "General Ledger by Account", "Ledgers and balances", "Debit, credit, and normal balance summarized by account.", "Choose an account or account type to narrow the ledger.", "bi-journal-bookmark", ReportMode.Balance, BalanceColumns, PeriodRange | ParameterKind.Account | ParameterKind.AccountType, 1),
        D("account-type-movement", "Account Type Movement", "Ledgers and balances", "Movements summarized across asset, liability, equity, revenue, and expense accounts.", "Net movement follows each line's debit less credit.", "bi-diagram-3", ReportMode.AccountType, AccountTypeColumns, PeriodRange, 1),
        D("top-accounts", "Largest Account Balances", "Ledgers and balances", "Accounts ranked by absolute normal-balance movement.", "Top N limits the ranking.", "bi-sort-down", ReportMode.Balance, BalanceColumns, PeriodRange | ParameterKind.AccountType | ParameterKind.Threshold, 10),
        D("dormant-accounts", "Dormant Account Register", "Ledgers and balances", "Chart accounts with no journal movement in the selected period.", "Review dormant accounts before deactivating them.", "bi-moon", ReportMode.Dormant, DormantColumns, PeriodRange | ParameterKind.AccountType, 1),
        D("student-ledger", "Student Accounting Ledger", "Ledgers and balances", "Chronological student charges, credits, references, and running balance.", "Select a student for a statement-style ledger.", "bi-person-lines-fill", ReportMode.StudentLedger, StudentLedgerColumns, LedgerScope, 1),
        D("student-balance", "Student Balance Summary", "Ledgers and balances", "Student-level charges, credits, and outstanding accounting balance.", "Filter by grade and section for class follow-up.", "bi-people", ReportMode.StudentBalance, StudentBalanceColumns, LedgerScope, 1),
        D("student-credit-balances", "Student Credit Balance Register", "Ledgers and balances", "Students whose ledger credits exceed charges in the selected period.", "Credit balances may need refunds or allocation.", "bi-arrow-return-left", ReportMode.StudentBalance, StudentBalanceColumns, LedgerScope, 1),
        D("high-student-balances", "High Student Balance Register", "Ledgers and balances", "Student ledger balances at or above the selected threshold.", "Set the threshold to the school's follow-up limit.", "bi-exclamation-triangle", ReportMode.StudentBalance, StudentBalanceColumns, LedgerScope | ParameterKind.Threshold, 10_000),
        D("ledger-entry-summary", "Student Ledger Entry Summary", "Ledgers and balances", "Ledger debit, credit, and net movement grouped by entry type.", "Compare charges, payments, and reversals.", "bi-collection", ReportMode.LedgerSummary, LedgerSummaryColumns, LedgerScope, 1),
        D("posting-status-flow", "Source Posting Status Flow", "Flow and workflow", "Operational sources grouped by transaction type and posting state.", "Unposted groups show the posting backlog.", "bi-signpost-split", ReportMode.SourceSummary, SourceSummaryColumns, SourceScope, 1),
        D("source-posting-summary", "Source-to-Journal Posting Summary", "Flow and workflow", "Invoice, receipt, and expense posting counts, amounts, and completion rates.", "Completion below 100% means sources await posting.", "bi-check2-square", ReportMode.SourceSummary, SourceSummaryColumns, SourceScope, 1),
        D("unposted-sources", "Unposted Source Exceptions", "Flow and workflow", "Operational transactions that do not yet reference a posted journal.", "A zero-row result means every scoped source is posted.", "bi-exclamation-diamond", ReportMode.SourceDetail, SourceDetailColumns, SourceScope, 1),
        D("high-value-unposted", "High-value Unposted Sources", "Flow and workflow", "Unposted operational transactions above the selected amount.", "Post material sources before period close.", "bi-exclamation-octagon", ReportMode.SourceDetail, SourceDetailColumns, SourceScope | ParameterKind.Threshold, 10_000),
        D("journal-status-flow", "Journal Status Flow", "Flow and workflow", "Journal volume, lines, values, and reversals by status.", "Reversed journals stay visible with their originals.", "bi-arrow-repeat", ReportMode.JournalSummary, JournalSummaryColumns, JournalScope, 1),
        D("reversal-register", "Journal Reversal Flow", "Flow and workflow", "Original and reversal journal lines with source and account detail.", "Each reversal is listed beside the journal it reverses.", "bi-arrow-counterclockwise", ReportMode.JournalLine, JournalLineColumns, JournalScope, 1),
        D("period-status", "Accounting Period Status", "Flow and workflow", "Open, closed, and locked periods with closure metadata.", "Journal counts show activity inside each period.", "bi-calendar3", ReportMode.Period, PeriodColumns, ParameterKind.Campus, 1),
        D("unbalanced-journals", "Unbalanced Journal Exceptions", "Controls and reconciliation", "Journal entries where total debit and credit do not agree.", "A zero-row result confirms every journal balances.", "bi-exclamation-circle", ReportMode.JournalRegister, JournalRegisterColumns, JournalScope, 1),
        D("duplicate-source", "Duplicate Source Posting Review", "Controls and reconciliation", "Operational source identifiers linked to more than one journal.", "Confirm reversals before treating a match as a duplicate.", "bi-copy", ReportMode.DuplicateSource, DuplicateSourceColumns, JournalScope, 1),
        D("posting-profile", "Posting Profile Configuration", "Controls and reconciliation", "Operational profile keys mapped to accounts by global or campus scope.", "Campus profiles take precedence over global ones.", "bi-sliders", ReportMode.Profile, ProfileColumns, ParameterKind.Campus | ParameterKind.AccountType, 1),
        D("source-control", "Source Posting Control Register", "Controls and reconciliation", "Source transactions with amount, state, and posted journal reference.", "Filter by posting status to isolate exceptions.", "bi-clipboard-check", ReportMode.SourceDetail, SourceDetailColumns, SourceScope, 1),
        D("debit-credit-control", "Debit Credit Control by Account", "Controls and reconciliation", "Account-level debit, credit, and normal-balance movement.", "Use with the trial balance for control review.", "bi-layout-split", ReportMode.Balance, BalanceColumns, PeriodRange | ParameterKind.AccountType, 1),
        D("student-gl-control", "Student Ledger to GL Control", "Controls and reconciliation", "Student-linked journal lines for comparison with student ledger entries.", "Variance is the GL net less the ledger net per student.", "bi-intersect", ReportMode.StudentControl, StudentControlColumns, ParameterKind.Campus | ParameterKind.Student | ParameterKind.Period | ParameterKind.DateRange, 1),
        D("audit-trail", "Finance Audit Trail", "Controls and reconciliation", "Finance entity changes with action, actor, timestamp, campus, and details.", "Filter by entity or action for a focused review.", "bi-shield-check", ReportMode.Audit, AuditColumns, ParameterKind.Campus | ParameterKind.EntityType | ParameterKind.Action | ParameterKind.DateRange, 1),
        D("monthly-movement", "Monthly Accounting Movement", "Analysis and trends", "Monthly journal, account, debit, credit, and source movement.", "Use a wider date range to compare months.", "bi-bar-chart-line", ReportMode.JournalSummary, JournalSummaryColumns, JournalScope, 1),
        D("source-monthly-trend", "Source Posting Trend", "Analysis and trends", "Monthly source amount and posting completion by transaction type.", "Use a wider date range to reveal posting trends.", "bi-graph-up", ReportMode.SourceSummary, SourceSummaryColumns, SourceScope, 1),
        D("source-volume", "Journal Source Analysis", "Analysis and trends", "Journal values and reversal counts grouped by source type.", "Compare automatic postings with manual journals.", "bi-pie-chart", ReportMode.JournalSummary, JournalSummaryColumns, JournalScope, 1),
        D("campus-journals", "Campus Accounting Analysis", "Analysis and trends", "Journal volume, lines, values, sources, and reversals by campus.", "Run with all campuses to compare them.", "bi-buildings", ReportMode.JournalSummary, JournalSummaryColumns, JournalScope, 1),
        D("account-concentration", "Account Balance Concentration", "Analysis and trends", "Largest account balances ranked by absolute movement.", "Share shows concentration across the ranked accounts.", "bi-pie-chart-fill", ReportMode.Balance, BalanceColumns, PeriodRange | ParameterKind.AccountType | ParameterKind.Threshold, 10),
        D("student-balance-analysis", "Student Balance Exposure", "Analysis and trends", "Student balances ranked by accounting exposure.", "Top N limits the ranking.", "bi-person-exclamation", ReportMode.StudentBalance, StudentBalanceColumns, LedgerScope | ParameterKind.Threshold, 20)
    });

    /// <summary>
    /// One empty collection per constructor argument, so every list-of-values property and row
    /// builder can enumerate the snapshot before anything loads or after a failed load, with no
    /// null checks.
    /// </summary>
    private static readonly AccountingReportSnapshotResponse EmptySnapshot = new([], [], [], [], [], [], []);

    /// <summary>
    /// Forwards every argument unchanged. For example, top-accounts passes 10, which OpenParameters
    /// copies into threshold, so BalanceRows keeps the ten largest absolute balances unless the
    /// user changes it.
    /// </summary>
    private static ReportDefinition D(string key, string name, string category, string description, string hint, string icon, ReportMode mode,
        IReadOnlyCollection<string> columns, ParameterKind parameters, decimal defaultThreshold) =>
        new(key, name, category, description, hint, icon, mode, columns, parameters, defaultThreshold);
}
