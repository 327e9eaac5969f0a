/*
 * Sealed positional records that carry fee invoicing results out of the finance code: totals from
 * a bulk generation run, campus, grade and section choices for billing, preview counts and a batch
 * summary.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record BulkFeeInvoiceGenerationResponse(
    long BatchId,
    string BatchNumber,
    string Status,
    int InvoicesCreated,
    int InvoiceLinesCreated,
    decimal TotalAmountBilled);

public sealed record FeeBillingEnrollmentOptionResponse(
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string SectionName);

public sealed record FeeBillingPreviewResponse(
    int EnrolledStudents,
    int BillableStudents,
    int InvoicesToGenerate);

/// <summary>
/// Invoice month and the campus, grade and section names are nullable, so a batch summary can be
/// returned without them.
/// </summary>
public sealed record FeeInvoiceBatchResponse(
    long BatchId,
    string BatchNumber,
    string Status,
    int TotalInvoices,
    decimal TotalAmount,
    int TotalStudents,
    string? InvoiceMonth,
    string? CampusName,
    string? GradeName,
    string? SectionName,
    DateOnly InvoiceDate,
    DateOnly DueDate,
    DateTime CreatedAt);
