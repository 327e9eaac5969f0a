/*
 * Immutable record reporting a student's opening, current and credit balances as decimals.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record FeeLedgerResponse(
    long StudentId,
    decimal OpeningBalance,
    decimal CurrentBalance,
    decimal CreditBalance);
