using System.Collections.Generic;

namespace BelbeTro.Web.Client;
/// <summary>
/// One read-only collection per report section. A section missing from the JSON arrives as null,
/// not as an empty collection.
/// </summary>
public sealed record AccountingReportSnapshotResponse(
    IReadOnlyCollection<ChartOfAccountResponse> Accounts,
    IReadOnlyCollection<AccountingReportJournalRowResponse> JournalLines,
    IReadOnlyCollection<AccountingReportStudentLedgerRowResponse> StudentLedger,
    IReadOnlyCollection<AccountingPeriodResponse> Periods,
    IReadOnlyCollection<AccountingReportAuditRowResponse> AuditEvents,
    IReadOnlyCollection<AccountingReportPostingProfileRowResponse> PostingProfiles,
    IReadOnlyCollection<AccountingReportSourceControlRowResponse> SourceControls);
