/*
 * Immutable payment request that lists its allocations explicitly as a read-only collection,
 * alongside payer, date, mode and total.
 */
using System;
using System.Collections.Generic;

namespace BelbeTro.Finance.Contracts;

public sealed record CreateFeePaymentRequest(
    long StudentId,
    long? PayerParentId,
    DateTime PaidOn,
    string PaymentMode,
    string? ReferenceNumber,
    decimal TotalPaid,
    string? Notes,
    IReadOnlyCollection<CreateFeePaymentAllocationRequest> Allocations);
