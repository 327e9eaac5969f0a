using System;

namespace BelbeTro.Web.Client;
/// <summary>
/// PostedJournalEntryId may be null, and PostingStatus is kept separate from SourceStatus.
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
