/*
 * Immutable request with status, payment mode and effective date; reference and notes nullable.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record SetFeeInvoiceStatusRequest(
    string Status,
    string PaymentMode,
    DateTime EffectiveOn,
    string? ReferenceNumber,
    string? Notes);
