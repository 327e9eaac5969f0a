using System;
#pragma warning disable CS1591

namespace BelbeTro.Web.Client;

/// <summary>
/// InvoiceMonth and CreatedAt default to null, so constructors may omit them; optional parameters
/// must stay after all required ones.
/// </summary>
public sealed record FeeReportInvoiceRowResponse(
    long InvoiceId,
    string InvoiceNumber,
    long StudentId,
    string StudentCode,
    string StudentName,
    long AcademicYearId,
    string AcademicYearName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string SectionName,
    DateTime InvoiceDate,
    DateTime DueDate,
    string Status,
    decimal TotalAmount,
    decimal DiscountAmount,
    decimal PaidAmount,
    decimal BalanceAmount,
    long? BatchId,
    string? BatchNumber,
    string? InvoiceMonth = null,
    DateTime? CreatedAt = null);
