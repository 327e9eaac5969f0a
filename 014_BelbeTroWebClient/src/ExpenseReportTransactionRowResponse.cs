namespace BelbeTro.Web.Client;

/// <summary>
/// One row of the expense report: the expense itself plus the journal entry
/// it was posted to, if any.
/// </summary>
public sealed record ExpenseReportTransactionRowResponse(
    long   ExpenseId,
    DateTime ExpenseDate,
    long   ExpenseCategoryId,
    string? CategoryName,
    long   CampusId,
    string CampusName,
    string? VendorName,
    decimal Amount,
    string? PaymentMode,
    string? ReferenceNumber,
    string? Description,
    long?  CreatedByStaffId,
    string? CreatedBy,
    long?  PostedJournalEntryId,
    string? JournalNumber,
    DateTime? PostedOn,
    string? JournalStatus,
    decimal JournalDebit,
    decimal JournalCredit);
