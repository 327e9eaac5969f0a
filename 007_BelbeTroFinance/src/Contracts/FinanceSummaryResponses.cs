/*
 * Immutable positional records carry finance data: a fee report snapshot bundling invoice, line,
 * payment, concession, structure, ledger, family and batch rows, plus campus and expense category
 * options, an expense approval submission and an approval decision.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record FeeReportSnapshotResponse(
    IReadOnlyCollection<FeeReportInvoiceRowResponse> Invoices,
    IReadOnlyCollection<FeeReportLineRowResponse> Lines,
    IReadOnlyCollection<FeeReportPaymentRowResponse> Payments,
    IReadOnlyCollection<FeeReportConcessionRowResponse> Concessions,
    IReadOnlyCollection<FeeReportStructureRowResponse> Structures,
    IReadOnlyCollection<FeeReportLedgerRowResponse> Ledger,
    IReadOnlyCollection<FeeReportFamilyRowResponse> Families,
    IReadOnlyCollection<FeeInvoiceBatchResponse> Batches);

public sealed record FinanceCampusAccessResponse(long CampusId, string CampusName);

public sealed record ExpenseCategoryOptionResponse(long ExpenseCategoryId, string CategoryName);

/// <summary>
/// CreatedByStaffId is the only nullable member, so a submission may leave the staff member unset.
/// </summary>
public sealed record SubmitExpenseApprovalRequest(
    DateOnly ExpenseDate,
    long ExpenseCategoryId,
    long CampusId,
    string VendorName,
    decimal Amount,
    string PaymentMode,
    string ReferenceNumber,
    string Description,
    long? CreatedByStaffId);

/// <summary>
/// Decision is a plain string, so this record accepts any value.
/// </summary>
public sealed record ApprovalDecisionRequest(string Decision, string Remarks);
