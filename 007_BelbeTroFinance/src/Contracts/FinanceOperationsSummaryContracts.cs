/*
 * Immutable records carry finance summary data: student dues, a fee-collection query over a date
 * range with optional campus and payment-mode values, and its result with per-mode totals and
 * nested daily rows.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record FeeStudentDueSummaryResponse(
    long StudentId,
    string StudentName,
    string? CampusName,
    string? GradeName,
    string? SectionName,
    decimal TotalInvoiced,
    decimal TotalPaid,
    decimal OutstandingAmount,
    DateOnly? OldestDueDate,
    int OpenInvoiceCount);

public sealed record FeeCollectionSummaryRequest(
    DateOnly FromDate,
    DateOnly ToDate,
    long? CampusId,
    string? PaymentMode);

public sealed record FeeCollectionDailyRowResponse(
    DateOnly CollectionDate,
    decimal TotalCollected,
    int ReceiptCount);

/// <summary>
/// Cash, bank transfer, cheque and online each get their own total beside TotalCollected.
/// </summary>
public sealed record FeeCollectionSummaryResponse(
    decimal TotalCollected,
    int ReceiptCount,
    decimal CashTotal,
    decimal BankTransferTotal,
    decimal ChequeTotal,
    decimal OnlineTotal,
    IReadOnlyCollection<FeeCollectionDailyRowResponse> DailyRows);

public sealed record CreateExpenseCategoryRequest(
    string CategoryName,
    bool IsActive);
