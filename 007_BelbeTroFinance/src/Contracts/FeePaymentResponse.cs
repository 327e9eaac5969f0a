/*
 * Immutable payment result pairing the total paid with the allocated amount.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record FeePaymentResponse(
    long PaymentId,
    string? ReceiptNumber,
    decimal TotalPaid,
    decimal AllocatedAmount);
