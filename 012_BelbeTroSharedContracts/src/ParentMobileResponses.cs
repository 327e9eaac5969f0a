/*
 * Immutable response shapes for a parent's mobile view of a student: a summary card, and a fee
 * listing that nests one card per invoice.
 */
using System.Collections.Generic;

namespace BelbeTro.Shared.Contracts;

public sealed record MobileParentChildCardResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string CampusName,
    string GradeName,
    string SectionName,
    string AttendanceToday,
    decimal OutstandingFees,
    int OpenInvoiceCount);

/// <summary>
/// Carries the same student identity fields as the child card, plus the invoice cards.
/// </summary>
public sealed record MobileParentFeesResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string CampusName,
    string GradeName,
    string SectionName,
    decimal OutstandingTotal,
    int OpenInvoiceCount,
    IReadOnlyCollection<MobileParentFeeInvoiceCardResponse> Invoices);

/// <summary>
/// DueDate is nullable, so an invoice may have no due date.
/// </summary>
public sealed record MobileParentFeeInvoiceCardResponse(
    long InvoiceId,
    string InvoiceNumber,
    DateOnly InvoiceDate,
    DateOnly? DueDate,
    string Status,
    decimal TotalAmount,
    decimal PaidAmount,
    decimal OutstandingAmount,
    string BatchNumber,
    string InvoiceMonth);
