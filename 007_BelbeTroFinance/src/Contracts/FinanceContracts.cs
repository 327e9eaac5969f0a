/*
 * Defines immutable response shapes for finance data: a dashboard summary, a single expense
 * record, and an expense report snapshot that groups seven read-only row collections.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record FinanceDashboardResponse(
    int AccessibleCampuses,
    decimal OutstandingReceivables,
    decimal CurrentMonthExpenses,
    int PendingApprovals,
    int ApprovedThisMonth);

/// <summary>
/// PostedJournalEntryId is nullable, so an expense can be represented without any journal entry id.
/// </summary>
public sealed record ExpenseRecordResponse(
    long ExpenseId,
    DateOnly ExpenseDate,
    long CampusId,
    string CampusName,
    string CategoryName,
    string VendorName,
    decimal Amount,
    string PaymentMode,
    string ReferenceNumber,
    string Description,
    long? PostedJournalEntryId);

/// <summary>
/// Record equality compares these collection references, not their contents.
/// </summary>
public sealed record ExpenseReportSnapshotResponse(
    IReadOnlyCollection<ExpenseReportCategoryRowResponse> Categories,
    IReadOnlyCollection<ExpenseReportTransactionRowResponse> Transactions,
    IReadOnlyCollection<ExpenseReportApprovalRowResponse> Approvals,
    IReadOnlyCollection<ExpenseReportDecisionRowResponse> Decisions,
    IReadOnlyCollection<ExpenseReportJournalRowResponse> JournalLines,
    IReadOnlyCollection<ExpenseReportPolicyRowResponse> Policies,
    IReadOnlyCollection<ExpenseReportAuditRowResponse> AuditEvents);
