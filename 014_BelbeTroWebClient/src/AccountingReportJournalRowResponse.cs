namespace BelbeTro.Web.Client;

/// <summary>
/// Each row pairs one journal line with its entry's header fields, so header values repeat across
/// rows sharing JournalEntryId.
/// </summary>
public sealed record AccountingReportJournalRowResponse(
    long JournalEntryId,
    string JournalNumber,
    DateTime JournalDate,
    string SourceType,
    long? SourceId,
    long? CampusId,
    string? CampusName,
    string? Description,
    string Status,
    long? ReversalOfJournalEntryId,
    DateTime? PostedOn,
    string? CreatedBy,
    long JournalLineId,
    long AccountId,
    string AccountCode,
    string AccountName,
    string AccountType,
    string NormalBalance,
    long? StudentId,
    string? StudentCode,
    string? StudentName,
    decimal DebitAmount,
    decimal CreditAmount,
    string? LineDescription);
