/*
 * Immutable invoice summary with its identifiers, student, total and outstanding amounts, and
 * status as text.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record FeeInvoiceResponse(
    long InvoiceId,
    string InvoiceNumber,
    long StudentId,
    decimal TotalAmount,
    decimal OutstandingAmount,
    string Status);
