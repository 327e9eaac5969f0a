/*
 * Immutable invoice status result; the payment and journal entry ids may be null.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record FeeInvoiceStatusResponse(
    long InvoiceId,
    string InvoiceNumber,
    string Status,
    decimal PaidAmount,
    decimal OutstandingAmount,
    long? PaymentId,
    long? JournalEntryId);
