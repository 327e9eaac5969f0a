/*
 * Request data for applying part of a payment to an invoice or to one of its lines.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record CreateFeePaymentAllocationRequest(long InvoiceId, long? InvoiceLineId, decimal AmountApplied);
