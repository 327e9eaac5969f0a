/*
 * Immutable positional record carrying an invoice's written-off amount, status and journal entry
 * id.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record FeeInvoiceBadDebtResponse(
    long InvoiceId,
    string InvoiceNumber,
    decimal WrittenOffAmount,
    string Status,
    long JournalEntryId);
