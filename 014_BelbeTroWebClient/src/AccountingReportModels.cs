namespace BelbeTro.Web.Client;

/// <summary>
/// One row per student ledger entry; a null SectionId, ReferenceId or JournalEntryId means that
/// link is absent.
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
/// DetailsJson stays unparsed JSON text, and a null CampusId means the event has no campus.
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
