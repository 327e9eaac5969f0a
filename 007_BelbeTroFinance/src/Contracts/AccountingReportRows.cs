/*
 * Records for the accounting report rows: journal lines with their entry, account and optional
 * student, student ledger entries, finance audit events, posting profiles, and source documents
 * with their posting state. Each record is flat, so parent fields such as journal, campus and
 * account are repeated on every row.
 */
namespace BelbeTro.Finance.Contracts;

/// <summary>
/// One row per journal line. The entry's header fields repeat on each line that shares a
/// JournalEntryId. The line's amount is split into DebitAmount and CreditAmount, and the student
/// columns are all nullable.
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

/// <summary>
/// SectionId is nullable but SectionName is not. JournalEntryId is null for a ledger entry with no
/// linked journal.
/// </summary>
public sealed record AccountingReportStudentLedgerRowResponse(
    long StudentLedgerEntryId,
    long StudentId,
    string StudentCode,
    string StudentName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string SectionName,
    DateTime EntryDate,
    string EntryType,
    string ReferenceType,
    long? ReferenceId,
    string ReferenceNumber,
    string Description,
    decimal DebitAmount,
    decimal CreditAmount,
    long? JournalEntryId);

/// <summary>
/// DetailsJson is kept as text and serialized as a plain JSON string, not as a nested object.
/// </summary>
public sealed record AccountingReportAuditRowResponse(
    long FinanceAuditEventId,
    string EntityType,
    long EntityId,
    string ActionName,
    long PerformedByUserId,
    string PerformedBy,
    long? CampusId,
    string CampusName,
    DateTime OccurredAt,
    string DetailsJson);
public sealed record AccountingReportPostingProfileRowResponse(
    long PostingProfileId,
    string ProfileKey,
    long? CampusId,
    string CampusName,
    long AccountId,
    string AccountCode,
    string AccountName,
    string AccountType,
    bool IsActive,
    DateTime UpdatedAt,
    string UpdatedBy);
/// <summary>
/// PostingStatus is a separate column from SourceStatus. PostedJournalEntryId is nullable.
/// </summary>
public sealed record AccountingReportSourceControlRowResponse(
    string SourceType,
    long SourceId,
    string SourceNumber,
    DateTime SourceDate,
    long? CampusId,
    string CampusName,
    decimal Amount,
    string SourceStatus,
    long? PostedJournalEntryId,
    string PostingStatus);
