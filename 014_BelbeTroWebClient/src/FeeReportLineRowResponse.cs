using System;

namespace BelbeTro.Web.Client;

/// <summary>
/// Record, so equality compares every property value; only the section fields may be null.
/// </summary>
public sealed record FeeReportLineRowResponse(
    long InvoiceLineId,
    long InvoiceId,
    string InvoiceNumber,
    long FeeHeadId,
    string FeeHeadCode,
    string FeeHeadName,
    string Category,
    string Description,
    decimal Quantity,
    decimal UnitAmount,
    decimal DiscountAmount,
    decimal NetAmount,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    DateTime InvoiceDate);
