/*
 * Request data for creating one fee invoice for a student and billing month.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record CreateFeeInvoiceRequest(
    long StudentId,
    string InvoiceMonth,
    decimal TotalAmount,
    string FeeHead,
    long? CampusId = null,
    long? SectionId = null);
