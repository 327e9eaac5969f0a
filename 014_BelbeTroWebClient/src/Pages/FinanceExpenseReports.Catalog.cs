/*
 * Holds the fixed catalog of expense reports for the FinanceExpenseReports page: fifteen
 * column-header arrays, forty-six report definitions and one empty snapshot. ReportDefinition
 * stores each report's key, title, group, texts, icon, mode, column headers, allowed filters and
 * default threshold in readonly fields set by its constructor. All of this is built once, when the
 * class's static fields initialize. Static initializers run in textual order, so the column arrays
 * must stay above Reports, which reads them. If Reports were moved above them, every definition
 * would capture null column sets.
 */
namespace BelbeTro.Web.Client.Pages;

public partial class FinanceExpenseReports
{
    private sealed partial record ReportDefinition
    {
        /// <summary>
        /// Explicit private readonly fields back the record. Because the record has an ordinary
        /// constructor rather than a positional parameter list, C# generates no properties or
        /// Deconstruct from the parameters. The synthesized record Equals and GetHashCode still
        /// compare every instance field, including the six here.
        /// </summary>
        private readonly string key; private readonly string name; private readonly string category; private readonly string description; private readonly string hint; private readonly string icon;
        /// <summary>
        /// The columns field keeps the reference it is given. Two definitions whose column lists
        /// have the same content but live in different arrays therefore compare unequal. Catalog
        /// entries pass the shared static arrays, so entries that share an array also share the
        /// reference.
        /// </summary>
        private readonly ReportMode mode; private readonly IReadOnlyCollection<string> columns; private readonly ParameterKind parameters; private readonly decimal defaultThreshold;
        /// <summary>
        /// Parameter names are PascalCase and differ from the camelCase fields only by case. Each
        /// parameter is copied into its same-named field, and nothing is validated: nulls, empty
        /// strings and a zero or negative threshold are all accepted as given.
        /// </summary>
        public ReportDefinition(string Key, string Name, string Category, string Description, string Hint, string Icon, ReportMode Mode, IReadOnlyCollection<string> Columns, ParameterKind Parameters, decimal DefaultThreshold)
        {
            // Text values are assigned as given; no trimming or defaulting happens here.
            key = Key; name = Name; category = Category; description = Description; hint = Hint; icon = Icon;
            // The column collection is not copied. A later change to the array behind it shows up
            // in this definition and in every other definition that was given the same array.
            mode = Mode; columns = Columns; parameters = Parameters; defaultThreshold = DefaultThreshold;
        }
        /// <summary>
        /// An init accessor may assign a readonly field, so a with expression can replace the key.
        /// It first copies every field from the source definition, then overwrites only this one.
        /// </summary>
        public string Key { get => key; init => key = value; }
        /// <summary>
        /// Same pattern as Key: read returns the field, and init replaces it only during
        /// construction or in a with expression.
        /// </summary>
        public string Name { get => name; init => name = value; }
        /// <summary>
        /// The group label under which the catalog lists this report; entries with the same value
        /// sit next to each other in Reports.
        /// </summary>
        public string Category { get => category; init => category = value; }
    }
    /// <summary>
    /// Nine headers shared by the eleven row-per-expense reports, from expense-register through
    /// top-spend. Because arrays stay mutable, changing an entry here changes the header in all
    /// eleven.
    /// </summary>
    private static readonly string[] TransactionColumns = ["Date", "Expense", "Category", "Campus", "Vendor", "Amount", "Payment Mode", "Reference", "Posting State"];
    /// <summary>
    /// Eight headers used by the eight reports in the "Summaries and analysis" group, each of which
    /// has ReportMode.Summary.
    /// </summary>
    private static readonly string[] SummaryColumns = ["Group", "Transactions", "Total", "Average", "Minimum", "Maximum", "Posted", "Share %"];
    /// <summary>
    /// Ten headers used by the six ReportMode.Approval entries, from approval-register to
    /// multi-stage.
    /// </summary>
    private static readonly string[] ApprovalColumns = ["Request", "Submitted", "Campus", "Category", "Vendor", "Amount", "Policy", "Current Stage", "Status", "Days"];
    /// <summary>
    /// Eight headers used by the three ReportMode.ApprovalSummary entries: stage-progress,
    /// approval-status-flow and policy-utilization.
    /// </summary>
    private static readonly string[] ApprovalSummaryColumns = ["Group", "Requests", "Amount", "Average", "Pending", "Approved", "Rejected / Returned", "Average Days"];
    /// <summary>
    /// Nine headers used only by decision-register.
    /// </summary>
    private static readonly string[] DecisionColumns = ["Request", "Stage", "Decision", "Decided By", "Permission", "Decided At", "Amount", "Vendor", "Remarks"];
    /// <summary>
    /// Eight headers used only by approver-activity. That entry has ReportMode.Decision like
    /// decision-register, so the column set is chosen per entry and not derived from the mode.
    /// </summary>
    private static readonly string[] ApproverColumns = ["Approver", "Decisions", "Approved", "Rejected", "Returned", "Request Amount", "Permissions", "Last Decision"];
    /// <summary>
    /// Eleven headers, the widest set, used only by journal-lines, the one entry with
    /// ReportMode.Journal.
    /// </summary>
    private static readonly string[] JournalColumns = ["Journal", "Date", "Expense ID", "Account", "Account Name", "Type", "Debit", "Credit", "Status", "Campus", "Description"];
    /// <summary>
    /// Ten headers shared by five ReportMode.JournalSummary entries: posting-flow,
    /// journal-reconciliation, unbalanced-journals, multi-line-journals and posting-lag.
    /// </summary>
    private static readonly string[] ReconciliationColumns = ["Journal", "Date", "Expense", "Category", "Expense Amount", "Lines", "Debit", "Credit", "Variance", "Posting Days"];
    /// <summary>
    /// Eight headers used only by gl-impact, the one JournalSummary entry that does not take
    /// ReconciliationColumns.
    /// </summary>
    private static readonly string[] AccountImpactColumns = ["Account", "Account Name", "Type", "Journals", "Debit", "Credit", "Net", "Debit Share %"];
    /// <summary>
    /// Eight headers used only by policy-register. policy-utilization takes ApprovalSummaryColumns
    /// instead.
    /// </summary>
    private static readonly string[] PolicyColumns = ["Policy", "Scope", "Minimum", "Maximum", "Stages", "State", "Requests", "Request Amount"];
    /// <summary>
    /// Seven headers used only by category-account.
    /// </summary>
    private static readonly string[] CategoryColumns = ["Category", "Account", "Account Name", "State", "Transactions", "Expense Amount", "Posting Readiness"];
    /// <summary>
    /// Seven headers used only by audit-trail, the one entry that accepts ParameterKind.Action.
    /// </summary>
    private static readonly string[] AuditColumns = ["Occurred At", "Request", "Action", "Performed By", "Campus", "Details", "Event ID"];
    /// <summary>
    /// Seven headers used only by duplicate-expenses.
    /// </summary>
    private static readonly string[] DuplicateColumns = ["Date", "Vendor", "Amount", "Duplicates", "Expense IDs", "Created By", "Control Note"];
    /// <summary>
    /// Seven headers used only by data-quality.
    /// </summary>
    private static readonly string[] QualityColumns = ["Expense", "Date", "Category", "Campus", "Amount", "Missing Fields", "Created By"];
    /// <summary>
    /// Eight headers shared by the four ReportMode.Trend entries, vendor-concentration included.
    /// </summary>
    private static readonly string[] TrendColumns = ["Month", "Dimension", "Transactions", "Total", "Average", "Vendors", "Posted", "Posting %"];
    /// <summary>
    /// Each entry passes ten arguments in the same order as the ReportDefinition constructor: key,
    /// title, group, description, hint, Bootstrap icon class, mode, columns, allowed filters, and
    /// default threshold. The forty-six keys are all distinct. Filters are ParameterKind values
    /// joined with bitwise OR. For example, Campus|Policy on policy-register is the only set
    /// without DateRange. campus-summary and campus-trend leave out Campus. Eight entries include
    /// Threshold, and all the rest pass 1. Per their own hints, the threshold means different
    /// things: an amount (high-value, 10_000), days (approval-sla, 3), a line count
    /// (multi-line-journals, 3) or Top N (top-spend, 15).
    /// </summary>
    private static readonly IReadOnlyList<ReportDefinition> Reports = new ReadOnlyItems<ReportDefinition>(new[]
    {
        D("expense-register","Expense Transaction Register","Expense registers","Complete expense register with category, campus, vendor, amount, payment mode, reference, and posting state.","Use LOV filters to prepare an auditable operational register.","bi-receipt",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.DateRange,1),
        D("category-register","Expense Register by Category","Expense registers","Expense-level activity focused on one or all configured categories.","Select a category to inspect its source documents and posting state.","bi-tags",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("vendor-register","Expense Register by Vendor","Expense registers","Vendor-specific expense transactions and payment references.","Choose a vendor from the data-driven list of values.","bi-building",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("payment-register","Expense Register by Payment Mode","Expense registers","Expense detail grouped through cash, bank, and configured payment channels.","Use this as the source register for payment-channel reconciliation.","bi-credit-card",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("high-value","High-value Expense Register","Expense registers","Expenses at or above the selected review threshold.","Set the threshold to the school's approval or audit limit.","bi-currency-exchange",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange|ParameterKind.Threshold,10_000),
        D("missing-reference","Missing Reference Register","Expense registers","Expenses without a payment or source reference number.","Follow up missing references before period close.","bi-link-45deg",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.DateRange,1),
        D("missing-vendor","Unspecified Vendor Register","Expense registers","Expenses recorded without a vendor name.","A named vendor improves audit traceability and concentration analysis.","bi-person-x",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.DateRange,1),
        D("unposted","Unposted Expense Register","Expense registers","Expense transactions without a linked accounting journal.","A zero-row result means all scoped approved expenses are posted.","bi-exclamation-diamond",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("daily-summary","Daily Expense Summary","Summaries and analysis","Daily transaction count, spend, average, range, and posting completion.","Use for cashier or finance daily close.","bi-calendar-day",ReportMode.Summary,SummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("monthly-summary","Monthly Expense Summary","Summaries and analysis","Monthly expense totals and posting coverage.","Use a wider date range to compare monthly movement.","bi-calendar3",ReportMode.Summary,SummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("category-summary","Expense Category Analysis","Summaries and analysis","Spend, transaction range, posting count, and contribution by category.","Share percentage identifies categories driving expenditure.","bi-pie-chart",ReportMode.Summary,SummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.DateRange,1),
        D("campus-summary","Campus Expense Comparison","Summaries and analysis","Expense volume, averages, range, and share across campuses.","Run with all campuses to compare operational spend.","bi-buildings",ReportMode.Summary,SummaryColumns,ParameterKind.Category|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("vendor-summary","Vendor Spend Summary","Summaries and analysis","Vendor transaction volume, total, average, range, and spend contribution.","Threshold is the minimum vendor spend included.","bi-shop",ReportMode.Summary,SummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange|ParameterKind.Threshold,1),
        D("payment-mix","Payment Mode Mix","Summaries and analysis","Expense distribution and contribution by payment channel.","Review cash concentration separately from bank-backed payments.","bi-credit-card-2-front",ReportMode.Summary,SummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("staff-summary","Expense Creator Summary","Summaries and analysis","Expense volume and value by creating staff member.","Unassigned creators indicate a source-control gap.","bi-person-badge",ReportMode.Summary,SummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.DateRange,1),
        D("posting-status","Expense Posting Status Summary","Summaries and analysis","Expense counts and amounts grouped by accounting posting state.","Use this as the management view of the posting queue.","bi-signpost-split",ReportMode.Summary,SummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Status|ParameterKind.DateRange,1),
        D("approval-register","Expense Approval Register","Approval flow","All expense approval requests with policy, stage, status, amount, and elapsed days.","Filter by policy or status for a focused workflow register.","bi-list-check",ReportMode.Approval,ApprovalColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("pending-approvals","Pending Expense Approvals","Approval flow","Requests still waiting at an approval stage.","Use elapsed days to prioritize the oldest requests.","bi-hourglass-split",ReportMode.Approval,ApprovalColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("approved-approvals","Approved Expense Requests","Approval flow","Completed approved requests and their turnaround.","Compare completed approvals with posted expenses.","bi-check2-circle",ReportMode.Approval,ApprovalColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("rejected-returned","Rejected and Returned Expenses","Approval flow","Requests rejected or returned for correction.","Decision remarks explain the control outcome.","bi-arrow-return-left",ReportMode.Approval,ApprovalColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("approval-sla","Approval SLA Exceptions","Approval flow","Requests whose elapsed approval time meets or exceeds the selected days.","Threshold is the maximum acceptable workflow age in days.","bi-stopwatch",ReportMode.Approval,ApprovalColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange|ParameterKind.Threshold,3),
        D("multi-stage","Multi-stage Expense Approvals","Approval flow","Requests routed through more than one approval stage.","Review stage progression for higher-value requests.","bi-diagram-3",ReportMode.Approval,ApprovalColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("stage-progress","Approval Stage Progress","Approval flow","Request value and outcomes grouped by the current or completed stage.","This flow report shows where work is accumulating.","bi-bezier2",ReportMode.ApprovalSummary,ApprovalSummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("approval-status-flow","Expense Approval Status Flow","Approval flow","Counts and amounts across pending, approved, rejected, and returned states.","Use this to monitor workflow conversion and exceptions.","bi-arrow-repeat",ReportMode.ApprovalSummary,ApprovalSummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("decision-register","Approval Decision Register","Approval flow","Stage-level decisions with approver, permission, amount, date, and remarks.","Decision and date filters support audit sampling.","bi-person-check",ReportMode.Decision,DecisionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("approver-activity","Expense Approver Activity","Approval flow","Decision volume, outcomes, covered value, and permissions by approver.","Use to review workload and segregation of duties.","bi-people",ReportMode.Decision,ApproverColumns,ParameterKind.Campus|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("policy-utilization","Approval Policy Utilization","Approval flow","Request counts, values, outcomes, and turnaround by policy.","Confirm active policies cover real expense volumes.","bi-sliders",ReportMode.ApprovalSummary,ApprovalSummaryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Status|ParameterKind.Policy|ParameterKind.DateRange,1),
        D("posting-flow","Expense-to-Journal Posting Flow","Posting and reconciliation","Expense source values reconciled to linked accounting journals.","Variance should be zero and posting delay should remain low.","bi-arrow-left-right",ReportMode.JournalSummary,ReconciliationColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Account|ParameterKind.DateRange,1),
        D("journal-reconciliation","Expense Journal Reconciliation","Posting and reconciliation","Journal debit-credit totals compared with each expense source amount.","Investigate any source, debit, credit, or variance mismatch.","bi-balance-scale",ReportMode.JournalSummary,ReconciliationColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Account|ParameterKind.DateRange,1),
        D("journal-lines","Expense Journal Line Register","Posting and reconciliation","Account-level debit and credit lines for expense-sourced journals.","Choose a GL account to inspect its expense postings.","bi-list-columns",ReportMode.Journal,JournalColumns,ParameterKind.Campus|ParameterKind.Account|ParameterKind.DateRange,1),
        D("gl-impact","GL Account Expense Impact","Posting and reconciliation","Expense journal count, debit, credit, net, and contribution by account.","Use this to explain the expense impact on the general ledger.","bi-journal-richtext",ReportMode.JournalSummary,AccountImpactColumns,ParameterKind.Campus|ParameterKind.Account|ParameterKind.DateRange,1),
        D("unbalanced-journals","Unbalanced Expense Journal Exceptions","Posting and reconciliation","Expense journals where debit and credit totals do not agree.","A zero-row result is the expected control outcome.","bi-exclamation-triangle",ReportMode.JournalSummary,ReconciliationColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Account|ParameterKind.DateRange,1),
        D("multi-line-journals","Multi-line Expense Journal Review","Posting and reconciliation","Expense journals at or above a selected line-count threshold.","Use this to review split allocations and unusual complexity.","bi-node-plus",ReportMode.JournalSummary,ReconciliationColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.Account|ParameterKind.DateRange|ParameterKind.Threshold,3),
        D("posting-lag","Expense Posting Delay Exceptions","Posting and reconciliation","Expense journals posted at or beyond the selected elapsed days.","Threshold is the maximum acceptable posting delay.","bi-clock-history",ReportMode.JournalSummary,ReconciliationColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange|ParameterKind.Threshold,1),
        D("category-account","Category to Account Mapping","Posting and reconciliation","Expense category account mappings with active state and posting readiness.","Categories without an account cannot post automatically.","bi-diagram-2",ReportMode.Category,CategoryColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.DateRange,1),
        D("duplicate-expenses","Possible Duplicate Expenses","Controls and compliance","Same-date, same-vendor, same-amount groups requiring review.","Confirm supporting documents before treating a match as a duplicate.","bi-copy",ReportMode.Duplicate,DuplicateColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("data-quality","Expense Data Quality Exceptions","Controls and compliance","Expenses missing vendor, reference, or description fields.","Resolve missing source details before audit or period close.","bi-clipboard2-pulse",ReportMode.Quality,QualityColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.DateRange,1),
        D("audit-trail","Expense Workflow Audit Trail","Controls and compliance","Submitted and decision events with actor, time, campus, and payload detail.","Filter by action for a focused accountability review.","bi-shield-check",ReportMode.Audit,AuditColumns,ParameterKind.Campus|ParameterKind.Action|ParameterKind.DateRange,1),
        D("high-cash","High-value Cash Expense Review","Controls and compliance","Cash expenses at or above the selected control threshold.","Use the school's cash-payment approval limit.","bi-cash-stack",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.DateRange|ParameterKind.Threshold,10_000),
        D("policy-register","Expense Approval Policy Register","Controls and compliance","Policy scope, value bands, stages, state, and actual utilization.","Check for gaps, overlaps, inactive policies, and unused bands.","bi-shield-lock",ReportMode.Policy,PolicyColumns,ParameterKind.Campus|ParameterKind.Policy,1),
        D("posting-queue","Outstanding Expense Posting Queue","Controls and compliance","Approved expense transactions not yet linked to a journal.","A zero-row result confirms the posting queue is clear.","bi-inboxes",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("category-trend","Expense Category Trend","Management trends","Monthly count, spend, average, vendor coverage, and posting rate by category.","Use a wider period to reveal category seasonality.","bi-graph-up",ReportMode.Trend,TrendColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.DateRange,1),
        D("campus-trend","Campus Expense Trend","Management trends","Monthly expense movement and posting rate by campus.","Compare campus cost movement over a consistent period.","bi-bar-chart-steps",ReportMode.Trend,TrendColumns,ParameterKind.Category|ParameterKind.DateRange,1),
        D("expense-growth","Overall Expense Movement","Management trends","Monthly expense volume, spend, averages, vendor count, and posting rate.","Use this as the executive expenditure trend.","bi-activity",ReportMode.Trend,TrendColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.PaymentMode|ParameterKind.DateRange,1),
        D("vendor-concentration","Vendor Concentration Analysis","Management trends","Top vendors ranked by spend with category, campus, and total-spend concentration.","Top N highlights concentration and dependency risk.","bi-pie-chart-fill",ReportMode.Trend,TrendColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange|ParameterKind.Threshold,10),
        D("top-spend","Largest Expense Transactions","Management trends","Top N individual expenses ranked by amount.","Use this for management review of material transactions.","bi-sort-down",ReportMode.Transaction,TransactionColumns,ParameterKind.Campus|ParameterKind.Category|ParameterKind.Vendor|ParameterKind.PaymentMode|ParameterKind.DateRange|ParameterKind.Threshold,15)
    });
    /// <summary>
    /// One shared instance whose seven constructor arguments are all empty collection expressions.
    /// Because the field is static readonly, every use refers to this same object rather than a
    /// fresh one.
    /// </summary>
    private static readonly ExpenseReportSnapshotResponse EmptySnapshot = new([], [], [], [], [], [], []);
}
