/*
 * Immutable record holding the reason text for writing off a fee invoice.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record WriteOffFeeInvoiceRequest(
    string Reason);
