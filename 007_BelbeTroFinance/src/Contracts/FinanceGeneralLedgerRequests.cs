/*
 * Declares immutable positional records that carry chart-of-account entries and journal lines for
 * the finance general ledger.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record ChartOfAccountResponse(
    long AccountId,
    string AccountCode,
    string AccountName,
    string AccountType,
    string NormalBalance,
    string? ParentAccountCode,
    bool IsControlAccount,
    bool AllowDirectPosting,
    bool IsActive);

/// <summary>
/// Holds the same fields as ChartOfAccountResponse except AccountId, so the caller does not supply
/// an account identifier.
/// </summary>
public sealed record SaveChartOfAccountRequest(
    string AccountCode,
    string AccountName,
    string AccountType,
    string NormalBalance,
    string? ParentAccountCode,
    bool IsControlAccount,
    bool AllowDirectPosting,
    bool IsActive);

/// <summary>
/// Debit and credit are kept as separate amounts, and the student fields are nullable.
/// </summary>
public sealed record JournalLineResponse(
    long JournalLineId,
    string AccountCode,
    string AccountName,
    long? StudentId,
    string? StudentName,
    decimal DebitAmount,
    decimal CreditAmount,
    string? Description);
