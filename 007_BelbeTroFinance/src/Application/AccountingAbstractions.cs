/*
 * Declares the accounting contract twice, once as a service interface and once as a repository
 * interface, with the same signatures in both. The members cover charts of accounts, trial
 * balances, journal listing and reversal, student lookup and ledgers, accounting periods and
 * report snapshots. Requests and responses are records from the Contracts namespace, so both
 * layers exchange the same types. Every member is asynchronous and takes a CancellationToken as
 * its last argument.
 */
using BelbeTro.Finance.Contracts;

namespace BelbeTro.Finance.Application;

public interface IAccountingService
{
    /// <summary>
    /// Reads accounts; the includeInactive flag decides whether inactive accounts are part of the
    /// request.
    /// </summary>
    Task<IReadOnlyCollection<ChartOfAccountResponse>> GetChartOfAccountsAsync(bool includeInactive, CancellationToken cancellationToken);
    Task<ChartOfAccountResponse> CreateChartOfAccountAsync(SaveChartOfAccountRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Create and update share SaveChartOfAccountRequest, and update adds the account id to select
    /// its target.
    /// </summary>
    Task<ChartOfAccountResponse> UpdateChartOfAccountAsync(long accountId, SaveChartOfAccountRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike the ledger and journal queries, the trial balance needs both range dates; neither one
    /// is nullable.
    /// </summary>
    Task<TrialBalanceResponse> GetTrialBalanceAsync(DateOnly fromDate, DateOnly toDate, CancellationToken cancellationToken);
    /// <summary>
    /// The nullable dates and source type are optional filters, and take sets a count. The caller's
    /// user id and super-admin flag come with every call, so results can depend on who asks.
    /// </summary>
    Task<IReadOnlyCollection<JournalEntryResponse>> GetJournalEntriesAsync(
        DateOnly? fromDate,
        DateOnly? toDate,
        string? sourceType,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    /// <summary>
    /// Reversal returns its own response type, not a JournalEntryResponse.
    /// </summary>
    Task<JournalReversalResponse> ReverseJournalEntryAsync(
        long journalEntryId,
        ReverseJournalEntryRequest request,
        CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentLookupResponse>> SearchStudentsAsync(string? search, int take, CancellationToken cancellationToken);
    /// <summary>
    /// The date range is optional at both ends, so a ledger can be asked for with no range at all.
    /// </summary>
    Task<StudentLedgerResponse> GetStudentLedgerAsync(long studentId, DateOnly? fromDate, DateOnly? toDate, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<AccountingPeriodResponse>> GetAccountingPeriodsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// A null campusId is allowed, which lets a caller make the request without naming a campus.
    /// </summary>
    Task<AccountingReportSnapshotResponse> GetAccountingReportSnapshotAsync(long? campusId, CancellationToken cancellationToken);
    /// <summary>
    /// Period creation and status changes take the acting user id, unlike the chart-of-account
    /// writes.
    /// </summary>
    Task<AccountingPeriodResponse> CreateAccountingPeriodAsync(CreateAccountingPeriodRequest request, long userId, CancellationToken cancellationToken);
    Task<AccountingPeriodResponse> SetAccountingPeriodStatusAsync(
        long accountingPeriodId,
        SetAccountingPeriodStatusRequest request,
        long userId,
        CancellationToken cancellationToken);
}

/// <summary>
/// Repeats each IAccountingService signature exactly, including the user id and super-admin
/// arguments on the journal query.
/// </summary>
public interface IAccountingRepository
{
    Task<IReadOnlyCollection<ChartOfAccountResponse>> GetChartOfAccountsAsync(bool includeInactive, CancellationToken cancellationToken);
    Task<ChartOfAccountResponse> CreateChartOfAccountAsync(SaveChartOfAccountRequest request, CancellationToken cancellationToken);
    Task<ChartOfAccountResponse> UpdateChartOfAccountAsync(long accountId, SaveChartOfAccountRequest request, CancellationToken cancellationToken);
    Task<TrialBalanceResponse> GetTrialBalanceAsync(DateOnly fromDate, DateOnly toDate, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<JournalEntryResponse>> GetJournalEntriesAsync(
        DateOnly? fromDate,
        DateOnly? toDate,
        string? sourceType,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<JournalReversalResponse> ReverseJournalEntryAsync(
        long journalEntryId,
        ReverseJournalEntryRequest request,
        CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudentLookupResponse>> SearchStudentsAsync(string? search, int take, CancellationToken cancellationToken);
    Task<StudentLedgerResponse> GetStudentLedgerAsync(long studentId, DateOnly? fromDate, DateOnly? toDate, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<AccountingPeriodResponse>> GetAccountingPeriodsAsync(CancellationToken cancellationToken);
    Task<AccountingReportSnapshotResponse> GetAccountingReportSnapshotAsync(long? campusId, CancellationToken cancellationToken);
    Task<AccountingPeriodResponse> CreateAccountingPeriodAsync(CreateAccountingPeriodRequest request, long userId, CancellationToken cancellationToken);
    Task<AccountingPeriodResponse> SetAccountingPeriodStatusAsync(
        long accountingPeriodId,
        SetAccountingPeriodStatusRequest request,
        long userId,
        CancellationToken cancellationToken);
}
