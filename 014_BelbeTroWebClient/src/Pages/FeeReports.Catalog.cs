/*
 * Holds the fixed catalog of fee reports kept on the FeeReports class. It is made of a
 * ReportDefinition record, the column header arrays, and a static list of 42 report entries spread
 * over nine categories. Each entry pairs a distinct key and display text with a ReportMode, one of
 * the header arrays, a set of ParameterKind filters joined with bitwise OR, and a default
 * threshold. Several entries share the same mode, columns and filters and differ only in key and
 * text, so any difference in their output has to be chosen by key. An empty
 * FeeReportSnapshotResponse is also kept as one static value.
 */
using System.Text.Json;
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Pages;

public partial class FeeReports
{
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
    /// Twelve headers for invoice-level rows, passed by seven detail entries: invoice-register,
    /// discounted-invoices, overdue, unpaid-invoices, aging-detail, high-value-dues and
    /// discount-impact. The same array goes to each of them, so adding, removing or reordering a
    /// header here changes all seven reports at once.
    /// </summary>
    private static readonly string[] InvoiceColumns = ["Invoice", "Student Code", "Student", "Grade", "Section", "Invoice Date", "Due Date", "Gross", "Discount", "Paid", "Balance", "Status"];
    /// <summary>
    /// Eight headers, one more than most summary sets, because rows carry both Grade and Section.
    /// Used by class-billing, outstanding-summary and collection-efficiency, all in InvoiceSummary
    /// mode; the first two also have identical filters.
    /// </summary>
    private static readonly string[] InvoiceSummaryColumns = ["Grade", "Section", "Students", "Invoices", "Billed", "Paid", "Outstanding", "Collection %"];
    /// <summary>
    /// Seven headers led by Status, used only by status-summary. InvoiceSummary mode is shared by
    /// four different header sets (this one, InvoiceSummaryColumns, AgingColumns and
    /// MonthlyColumns), so the mode alone does not decide which columns a summary shows.
    /// </summary>
    private static readonly string[] StatusColumns = ["Status", "Invoices", "Students", "Billed", "Paid", "Outstanding", "Collection %"];
    /// <summary>
    /// Used only by aging-summary, whose description names the bands current, 30, 60, 90 and over
    /// 90 days. The first column holds the band label, and Share % takes the place of the
    /// Collection % found in the other invoice summaries.
    /// </summary>
    private static readonly string[] AgingColumns = ["Aging Band", "Invoices", "Students", "Billed", "Paid", "Outstanding", "Share %"];
    /// <summary>
    /// Used only by monthly-billing. Unlike the other invoice summary sets it has a Discount column
    /// and no collection percentage.
    /// </summary>
    private static readonly string[] MonthlyColumns = ["Month", "Invoices", "Students", "Billed", "Discount", "Paid", "Outstanding"];
    /// <summary>
    /// Shared by fee-head-billing, category-analysis and fee-mix, which also have the same mode and
    /// the same filters. The first header reads Fee Head / Category because both fee-head-billing
    /// and category-analysis use it. Lines is counted separately from Invoices, since one invoice
    /// can hold several lines.
    /// </summary>
    private static readonly string[] LineSummaryColumns = ["Fee Head / Category", "Invoices", "Lines", "Gross", "Discount", "Net", "Share %"];
    /// <summary>
    /// Eleven receipt-level headers passed by six PaymentDetail entries: receipt-register,
    /// large-payments, allocation-flow, unallocated, reversed and receipt-sequence. Paid, Allocated
    /// and Unallocated sit side by side. Received By is the receiver detail that the reversed and
    /// receipt-register descriptions mention.
    /// </summary>
    private static readonly string[] PaymentColumns = ["Receipt", "Student Code", "Student", "Paid On", "Mode", "Reference", "Paid", "Allocated", "Unallocated", "Status", "Received By"];
    /// <summary>
    /// Shared by mode-summary, collector-summary and collection-reconciliation, which are identical
    /// in mode, columns and filters. Their combined first and last headers cover both a mode and a
    /// collector grouping, and both a share and an allocation percentage.
    /// </summary>
    private static readonly string[] PaymentSummaryColumns = ["Mode / Collector", "Receipts", "Students", "Paid", "Allocated", "Unallocated", "Share / Allocation %"];
    /// <summary>
    /// One row per date, used by daily-collection and collection-trend, which again match in mode,
    /// columns and filters. Modes is the only column of this kind among the header sets.
    /// </summary>
    private static readonly string[] DailyColumns = ["Date", "Receipts", "Students", "Paid", "Allocated", "Unallocated", "Modes"];
    /// <summary>
    /// Nine headers for concession-register and concession-approval. Value Type sits beside Value
    /// because a value may be a fixed amount or a percentage, as the concession-summary hint says.
    /// </summary>
    private static readonly string[] ConcessionColumns = ["Student Code", "Student", "Grade", "Fee Head", "Type", "Value Type", "Value", "Approved By", "State"];
    /// <summary>
    /// Used only by concession-summary. Rows carry both Type and Value Type, so fixed-amount and
    /// percentage values fall into separate rows. The hint on that entry warns against reading them
    /// as one total.
    /// </summary>
    private static readonly string[] ConcessionSummaryColumns = ["Type", "Value Type", "Records", "Students", "Value", "Active", "Share %"];
    /// <summary>
    /// Eleven headers for structure-register and effective-structure, both StructureDetail with the
    /// same filters. Effective From, Effective To and State are the fields the effective-structure
    /// hint asks to check for expired or overlapping settings.
    /// </summary>
    private static readonly string[] StructureColumns = ["Code", "Fee Head", "Category", "Campus", "Grade", "Section", "Frequency", "Amount", "Effective From", "Effective To", "State"];
    /// <summary>
    /// Shared by structure-category and frequency-analysis, which differ only in key and text; its
    /// first header covers both the category and the frequency grouping. Average Amount and Active
    /// are the values the structure-category hint points to.
    /// </summary>
    private static readonly string[] StructureSummaryColumns = ["Category / Frequency", "Structures", "Fee Heads", "Grades", "Total Amount", "Average Amount", "Active"];
    /// <summary>
    /// Used only by student-ledger. Debit and Credit are kept as separate columns, followed by Net.
    /// </summary>
    private static readonly string[] LedgerColumns = ["Student Code", "Student", "Date", "Entry Type", "Reference", "Description", "Debit", "Credit", "Net"];
    /// <summary>
    /// Six headers, the shortest set, used by ledger-control and ledger-reconciliation. Both are
    /// LedgerSummary entries filtered only by Campus and Grade.
    /// </summary>
    private static readonly string[] LedgerSummaryColumns = ["Entry Type", "Entries", "Students", "Debit", "Credit", "Net"];
    /// <summary>
    /// Shared by family-account, family-outstanding and family-exposure. These three take only the
    /// Family filter and have the same mode and columns, so their different purposes (one
    /// household, a ranking by outstanding amount, credit exposure) can differ only by key.
    /// </summary>
    private static readonly string[] FamilyColumns = ["Family Code", "Primary Parent", "Students", "Credit Limit", "Opening", "Invoiced", "Paid", "Outstanding", "Current Balance", "State"];
    /// <summary>
    /// Used by billing-flow and batch-control, both in Batch mode with the Campus, Batch and
    /// DateRange filters.
    /// </summary>
    private static readonly string[] BatchColumns = ["Batch", "Month", "Campus", "Grade", "Section", "Invoice Date", "Due Date", "Students", "Invoices", "Amount", "Status"];

    /// <summary>
    /// Entries of one category sit together, in nine runs: billing (6), collections (5), workflow
    /// (5), dues (6), concessions (3), structures (4), ledgers (4), controls (4) and analysis (5).
    /// Each call passes ten values in the order of ReportDefinition's parameters, with a Bootstrap
    /// Icons class as the icon. Filters are joined with bitwise OR, so each ParameterKind value
    /// needs its own bit. Only large-payments and high-value-dues include Threshold, and only they
    /// default to 10000; every other entry passes 1. All keys are distinct, and a new entry must
    /// keep them so.
    /// </summary>
    private static readonly IReadOnlyList<ReportDefinition> Reports =
    [
        D("invoice-register", "Fee Invoice Register", "Billing and invoicing", "Complete student invoice register with billed, paid, discount, and balance values.", "Use class, status, batch, student, and date filters for a focused register.", "bi-receipt", ReportMode.InvoiceDetail, InvoiceColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Status | ParameterKind.Batch | ParameterKind.Student | ParameterKind.DateRange, 1),
        D("monthly-billing", "Monthly Billing Summary", "Billing and invoicing", "Monthly invoice, student, discount, collection, and outstanding totals.", "Use this to compare billed demand across months.", "bi-calendar3", ReportMode.InvoiceSummary, MonthlyColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.DateRange, 1),
        D("class-billing", "Class-wise Billing Summary", "Billing and invoicing", "Billed demand and collection performance by grade and section.", "Compare collection percentages across classes.", "bi-building", ReportMode.InvoiceSummary, InvoiceSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Status, 1),
        D("fee-head-billing", "Fee Head Billing Analysis", "Billing and invoicing", "Gross, discount, and net billing grouped by fee head.", "Select a fee head to inspect one charge category.", "bi-tags", ReportMode.LineSummary, LineSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.FeeHead | ParameterKind.DateRange, 1),
        D("category-analysis", "Fee Category Billing Analysis", "Billing and invoicing", "Billing contribution grouped by configured fee category.", "Share percentage shows the category contribution to net demand.", "bi-pie-chart", ReportMode.LineSummary, LineSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.FeeHead | ParameterKind.DateRange, 1),
        D("discounted-invoices", "Discounted Invoice Register", "Billing and invoicing", "Invoices containing a billing discount before payment.", "Review discounts separately from approved concession setup.", "bi-percent", ReportMode.InvoiceDetail, InvoiceColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Student | ParameterKind.DateRange, 1),
        D("daily-collection", "Daily Fee Collection", "Collections and receipts", "Daily receipt, student, paid, allocation, and mode totals.", "Set a date range for the cashier closing period.", "bi-cash-coin", ReportMode.PaymentSummary, DailyColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.PaymentMode | ParameterKind.DateRange, 1),
        D("receipt-register", "Fee Receipt Register", "Collections and receipts", "Receipt-level collection register with allocation and receiver details.", "Filter by payment mode, status, or student.", "bi-journal-check", ReportMode.PaymentDetail, PaymentColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Status | ParameterKind.PaymentMode | ParameterKind.Student | ParameterKind.DateRange, 1),
        D("mode-summary", "Payment Mode Summary", "Collections and receipts", "Collection and allocation totals by cash, bank, card, or configured mode.", "Use this for payment-channel reconciliation.", "bi-credit-card", ReportMode.PaymentSummary, PaymentSummaryColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.PaymentMode | ParameterKind.DateRange, 1),
        D("collector-summary", "Cashier Collection Summary", "Collections and receipts", "Receipt volume and allocation performance by receiving staff member.", "Unassigned receivers indicate a control gap.", "bi-person-badge", ReportMode.PaymentSummary, PaymentSummaryColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.PaymentMode | ParameterKind.DateRange, 1),
        D("large-payments", "High-value Payment Register", "Collections and receipts", "Payments at or above a selected monetary threshold.", "Set the threshold to the review or approval limit.", "bi-currency-exchange", ReportMode.PaymentDetail, PaymentColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.PaymentMode | ParameterKind.DateRange | ParameterKind.Threshold, 10000),
        D("billing-flow", "Invoice Batch Flow", "Flow and workflow", "Monthly invoice batches from generation through their current workflow state.", "Compare batch control totals with invoice registers.", "bi-diagram-3", ReportMode.Batch, BatchColumns, ParameterKind.Campus | ParameterKind.Batch | ParameterKind.DateRange, 1),
        D("status-summary", "Invoice Status Flow", "Flow and workflow", "Invoice counts, amounts, balances, and collection rates by workflow state.", "Use status filtering to isolate one queue.", "bi-signpost-split", ReportMode.InvoiceSummary, StatusColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Status, 1),
        D("allocation-flow", "Payment Allocation Flow", "Flow and workflow", "Receipt-level paid, allocated, and unallocated amounts.", "Unallocated values require follow-up against student invoices.", "bi-bezier2", ReportMode.PaymentDetail, PaymentColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Status | ParameterKind.PaymentMode | ParameterKind.DateRange, 1),
        D("unallocated", "Unallocated Payment Exceptions", "Flow and workflow", "Payments retaining an amount not applied to an invoice.", "A zero-row report means all scoped receipts are fully allocated.", "bi-exclamation-diamond", ReportMode.PaymentDetail, PaymentColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.PaymentMode | ParameterKind.Student | ParameterKind.DateRange, 1),
        D("reversed", "Reversed Payment Audit", "Flow and workflow", "Reversed receipts with original collection and receiver details.", "Review reversals with their reason in the source payment record.", "bi-arrow-counterclockwise", ReportMode.PaymentDetail, PaymentColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.PaymentMode | ParameterKind.DateRange, 1),
        D("outstanding-summary", "Outstanding Fee Summary", "Dues and arrears", "Outstanding demand and collection performance by class.", "Use this as the management dues overview.", "bi-wallet2", ReportMode.InvoiceSummary, InvoiceSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Status, 1),
        D("overdue", "Overdue Student Register", "Dues and arrears", "Past-due student invoices that still carry a balance.", "Sort is oldest due date first for follow-up.", "bi-calendar-x", ReportMode.InvoiceDetail, InvoiceColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Student, 1),
        D("unpaid-invoices", "Fully Unpaid Invoice Register", "Dues and arrears", "Invoices with no payment and a remaining balance.", "Distinguish never-paid accounts from part-paid accounts.", "bi-receipt-cutoff", ReportMode.InvoiceDetail, InvoiceColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Student | ParameterKind.DateRange, 1),
        D("aging-summary", "Receivables Aging Summary", "Dues and arrears", "Outstanding balances grouped into current, 30, 60, 90, and over-90-day bands.", "Run regularly to monitor deterioration in receivables.", "bi-hourglass-split", ReportMode.InvoiceSummary, AgingColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section, 1),
        D("aging-detail", "Receivables Aging Detail", "Dues and arrears", "Invoice-level past-due detail for collection action.", "Use student LOV for an account-specific aging statement.", "bi-clock-history", ReportMode.InvoiceDetail, InvoiceColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Student, 1),
        D("high-value-dues", "High-value Defaulter Register", "Dues and arrears", "Outstanding invoices at or above the selected amount.", "Threshold is the minimum outstanding balance.", "bi-person-exclamation", ReportMode.InvoiceDetail, InvoiceColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Student | ParameterKind.Threshold, 10000),
        D("concession-register", "Student Concession Register", "Concessions and discounts", "Student concessions with fee head, value type, approver, and active state.", "Use fee-head and class LOVs for an auditable register.", "bi-person-check", ReportMode.ConcessionDetail, ConcessionColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.FeeHead, 1),
        D("concession-summary", "Concession Type Summary", "Concessions and discounts", "Concession records and values grouped by type and value method.", "Separate fixed amounts from percentages when interpreting totals.", "bi-bar-chart", ReportMode.ConcessionSummary, ConcessionSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.FeeHead, 1),
        D("concession-approval", "Concession Approval Review", "Concessions and discounts", "Concessions with approving staff and activation state.", "Missing approvers indicate records requiring control review.", "bi-shield-check", ReportMode.ConcessionDetail, ConcessionColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.FeeHead, 1),
        D("structure-register", "Fee Structure Register", "Fee structures", "Configured fee heads, amounts, frequencies, classes, and effective periods.", "Use before billing to verify the active configuration.", "bi-table", ReportMode.StructureDetail, StructureColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.FeeHead, 1),
        D("structure-category", "Fee Structure by Category", "Fee structures", "Structure counts and amounts grouped by fee category.", "Review the average amount and active structure count.", "bi-collection", ReportMode.StructureSummary, StructureSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.FeeHead, 1),
        D("frequency-analysis", "Fee Frequency Analysis", "Fee structures", "Configured amounts summarized by monthly, annual, or other frequency.", "Use this to validate recurring and one-time fee design.", "bi-arrow-repeat", ReportMode.StructureSummary, StructureSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.FeeHead, 1),
        D("effective-structure", "Effective Fee Structure Control", "Fee structures", "Effective-from, effective-to, and active status for every structure.", "Check expired or overlapping settings before a billing run.", "bi-calendar-check", ReportMode.StructureDetail, StructureColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.FeeHead, 1),
        D("student-ledger", "Student Fee Ledger", "Student and family ledgers", "Chronological debit and credit entries with source references.", "Select a student and date range for an account statement.", "bi-journal-text", ReportMode.LedgerDetail, LedgerColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Student | ParameterKind.DateRange, 1),
        D("ledger-control", "Ledger Entry Control Summary", "Student and family ledgers", "Ledger debits, credits, and net movement by entry type.", "Compare ledger movement with invoice and payment totals.", "bi-journal-richtext", ReportMode.LedgerSummary, LedgerSummaryColumns, ParameterKind.Campus | ParameterKind.Grade, 1),
        D("family-account", "Family Account Summary", "Student and family ledgers", "Family-level student count, credit limit, billed, paid, and outstanding values.", "Use the family LOV for one household account.", "bi-people", ReportMode.Family, FamilyColumns, ParameterKind.Family, 1),
        D("family-outstanding", "Family Outstanding Analysis", "Student and family ledgers", "Family accounts ranked by outstanding amount.", "Use this for consolidated sibling-account follow-up.", "bi-house-exclamation", ReportMode.Family, FamilyColumns, ParameterKind.Family, 1),
        D("batch-control", "Billing Batch Control Totals", "Controls and reconciliation", "Generated batch student, invoice, and monetary control totals.", "Reconcile these totals before releasing invoice batches.", "bi-check2-square", ReportMode.Batch, BatchColumns, ParameterKind.Campus | ParameterKind.Batch | ParameterKind.DateRange, 1),
        D("collection-reconciliation", "Collection Allocation Reconciliation", "Controls and reconciliation", "Paid amounts compared with invoice allocations and unapplied balances.", "Allocation percentage below 100% requires review.", "bi-arrow-left-right", ReportMode.PaymentSummary, PaymentSummaryColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.PaymentMode | ParameterKind.DateRange, 1),
        D("ledger-reconciliation", "Ledger Debit Credit Reconciliation", "Controls and reconciliation", "Ledger debit and credit movement by transaction type.", "Investigate unexpected net movement against source documents.", "bi-calculator", ReportMode.LedgerSummary, LedgerSummaryColumns, ParameterKind.Campus | ParameterKind.Grade, 1),
        D("receipt-sequence", "Receipt Control Register", "Controls and reconciliation", "Chronological receipt register for sequence and reference review.", "Review missing references and reversed states.", "bi-list-ol", ReportMode.PaymentDetail, PaymentColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Status | ParameterKind.PaymentMode | ParameterKind.DateRange, 1),
        D("collection-trend", "Collection Trend Analysis", "Analysis and trends", "Daily collection, allocation, student, and payment-mode trends.", "Use a wider date range to expose seasonal collection patterns.", "bi-graph-up", ReportMode.PaymentSummary, DailyColumns, ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.PaymentMode | ParameterKind.DateRange, 1),
        D("collection-efficiency", "Class Collection Efficiency", "Analysis and trends", "Billed, paid, outstanding, and collection percentage by class.", "Low collection percentages identify follow-up priorities.", "bi-speedometer2", ReportMode.InvoiceSummary, InvoiceSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section, 1),
        D("fee-mix", "Fee Revenue Mix Analysis", "Analysis and trends", "Net billed contribution and share by fee head.", "Share percentage reveals concentration in fee demand.", "bi-pie-chart-fill", ReportMode.LineSummary, LineSummaryColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.FeeHead | ParameterKind.DateRange, 1),
        D("discount-impact", "Discount and Concession Impact", "Analysis and trends", "Discounted invoices for analysis of gross-to-net demand impact.", "Compare invoice discounts with the concession register.", "bi-graph-down-arrow", ReportMode.InvoiceDetail, InvoiceColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Student | ParameterKind.DateRange, 1),
        D("family-exposure", "Family Credit Exposure", "Analysis and trends", "Family credit limits, current balances, and outstanding exposure.", "Review households whose outstanding values exceed policy limits.", "bi-bank", ReportMode.Family, FamilyColumns, ParameterKind.Family, 1)
    ];

    /// <summary>
    /// One static FeeReportSnapshotResponse whose eight positional arguments are all empty
    /// collection expressions. A single instance serves every reader of this field, so no caller
    /// should change what it holds.
    /// </summary>
    private static readonly FeeReportSnapshotResponse EmptySnapshot = new([], [], [], [], [], [], [], []);
}
