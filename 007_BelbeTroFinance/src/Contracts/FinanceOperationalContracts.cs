/*
 * Immutable request and response records for accounting periods, a report snapshot and approval
 * policy stages; they hold data and contain no validation or logic.
 */
namespace BelbeTro.Finance.Contracts;

/// <summary>
/// DateOnly carries no time of day, so a period's bounds are whole calendar dates.
/// </summary>
public sealed record CreateAccountingPeriodRequest(string PeriodName, DateOnly StartDate, DateOnly EndDate);

public sealed record SetAccountingPeriodStatusRequest(string Status, string Reason);

/// <summary>
/// One response bundles seven read-only collections, so a single call returns every report section.
/// </summary>
public sealed record AccountingReportSnapshotResponse(
    IReadOnlyCollection<ChartOfAccountResponse> Accounts,
    IReadOnlyCollection<AccountingReportJournalRowResponse> JournalLines,
    IReadOnlyCollection<AccountingReportStudentLedgerRowResponse> StudentLedger,
    IReadOnlyCollection<AccountingPeriodResponse> Periods,
    IReadOnlyCollection<AccountingReportAuditRowResponse> AuditEvents,
    IReadOnlyCollection<AccountingReportPostingProfileRowResponse> PostingProfiles,
    IReadOnlyCollection<AccountingReportSourceControlRowResponse> SourceControls);

public sealed record SaveApprovalPolicyStageRequest(
    int SequenceNumber,
    string StageName,
    string CompletionMode,
    int MinimumApprovals,
    IReadOnlyCollection<string> RequiredPermissionKeys);
