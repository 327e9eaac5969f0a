/*
 * Immutable input for recording an expense; date, category and amount are non-nullable, while the
 * other fields may be null.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record CreateExpenseTransactionRequest(
    DateOnly ExpenseDate,
    long ExpenseCategoryId,
    long? CampusId,
    string? VendorName,
    decimal Amount,
    string? PaymentMode,
    string? ReferenceNumber,
    string? Description,
    long? CreatedByStaffId);
