/*
 * Immutable flat row describing one fee invoice, with its student, campus, grade and monetary
 * totals.
 */
namespace BelbeTro.Finance.Contracts;

/// <summary>
/// Batch, section, their names and parent are nullable, so a row may lack them.
/// </summary>
public sealed record FeeInvoiceGridRowResponse(
    long InvoiceId,
    string InvoiceNumber,
    long StudentId,
    string StudentName,
    long? BatchId,
    string? BatchNumber,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long? ParentId,
    decimal TotalAmount,
    decimal PaidAmount,
    decimal OutstandingAmount,
    string Status,
    DateOnly DueDate);
