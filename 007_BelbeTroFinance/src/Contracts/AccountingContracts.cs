namespace BelbeTro.Finance.Contracts;

/// <summary>
/// One accounting period; ClosedAt and ClosedBy are null while the period is open.
/// </summary>
public sealed record AccountingPeriodResponse(
    long AccountingPeriodId,
    string PeriodName,
    DateOnly StartDate,
    DateOnly EndDate,
    string Status,
    DateTime? ClosedAt,
    string? ClosedBy);

/// <summary>
/// One account of the trial balance; Balance is signed by the account's normal balance.
/// </summary>
public sealed record TrialBalanceAccountResponse(
    string AccountCode,
    string AccountName,
    string AccountType,
    decimal DebitTotal,
    decimal CreditTotal,
    decimal Balance);

public sealed record TrialBalanceResponse(
    DateOnly FromDate,
    DateOnly ToDate,
    decimal TotalDebits,
    decimal TotalCredits,
    IReadOnlyCollection<TrialBalanceAccountResponse> Accounts);

/// <summary>
/// A journal header with its totals and lines; ReversalOfJournalEntryId is set on a reversal.
/// </summary>
public sealed record JournalEntryResponse(
    long JournalEntryId,
    string JournalNumber,
    DateOnly JournalDate,
    string SourceType,
    long? SourceId,
    string Description,
    string Status,
    decimal TotalDebit,
    decimal TotalCredit,
    long? ReversalOfJournalEntryId,
    IReadOnlyCollection<JournalLineResponse> Lines);

public sealed record ReverseJournalEntryRequest(string Reason);

public sealed record JournalReversalResponse(
    long JournalEntryId,
    long ReversalJournalEntryId,
    string ReversalJournalNumber);

public sealed record StudentLookupResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string CampusName,
    string GradeName,
    string? SectionName);

public sealed record StudentLedgerEntryResponse(
    long StudentLedgerEntryId,
    DateOnly EntryDate,
    string EntryType,
    string ReferenceType,
    long? ReferenceId,
    string ReferenceNumber,
    string Description,
    decimal DebitAmount,
    decimal CreditAmount,
    decimal RunningBalance,
    long JournalEntryId);

/// <summary>
/// ClosingBalance is the running balance of the last entry in the range.
/// </summary>
public sealed record StudentLedgerResponse(
    long StudentId,
    string StudentName,
    decimal TotalDebit,
    decimal TotalCredit,
    decimal ClosingBalance,
    IReadOnlyCollection<StudentLedgerEntryResponse> Entries);

/// <summary>
/// A null CampusId marks the global profile for its key.
/// </summary>
public sealed record PostingProfileResponse(
    long PostingProfileId,
    string ProfileKey,
    long? CampusId,
    string? CampusName,
    long AccountId,
    string AccountCode,
    string AccountName,
    bool IsActive,
    DateTime UpdatedAt);

public sealed record SavePostingProfileRequest(
    string ProfileKey,
    long? CampusId,
    long AccountId,
    bool IsActive);
