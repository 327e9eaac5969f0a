/*
 * Immutable response records carry one fee invoice for the parent-facing mobile side, a header
 * with amounts and status, plus its fee lines.
 */
using System;
using System.Collections.Generic;

namespace BelbeTro.Shared.Contracts;

/// <summary>
/// Status is free text, and DueDate and the student and notes fields may be null.
/// </summary>
public sealed record MobileParentFeeInvoiceDetailResponse(
    long InvoiceId,
    string InvoiceNumber,
    long StudentId,
    string? StudentCode,
    string? StudentName,
    DateOnly InvoiceDate,
    DateOnly? DueDate,
    string Status,
    decimal TotalAmount,
    decimal DiscountAmount,
    decimal PaidAmount,
    decimal OutstandingAmount,
    string? Notes,
    IReadOnlyCollection<MobileParentFeeLineResponse> Lines);

/// <summary>
/// Each line carries its own discount and net amount beside quantity and unit amount.
/// </summary>
public sealed record MobileParentFeeLineResponse(
    long InvoiceLineId,
    string FeeHeadName,
    string? Description,
    decimal Quantity,
    decimal UnitAmount,
    decimal DiscountAmount,
    decimal NetAmount);
