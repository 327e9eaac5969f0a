/*
 * Immutable payment request carrying an oldest-first flag and an invoice limit instead of explicit
 * allocations.
 */
using System;

namespace BelbeTro.Finance.Contracts;

public sealed record CreateAutoFeePaymentRequest(
    long StudentId,
    long? PayerParentId,
    DateTime PaidOn,
    string PaymentMode,
    string? ReferenceNumber,
    decimal TotalPaid,
    string? Notes,
    bool AllocateOldestFirst,
    int MaxInvoicesToAllocate);
