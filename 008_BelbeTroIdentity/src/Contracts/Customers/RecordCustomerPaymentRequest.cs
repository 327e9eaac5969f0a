/*
 * Immutable request describing one customer payment, where method, reference and notes may be
 * null.
 */
using System;

namespace BelbeTro.Identity.Customers;

public sealed record RecordCustomerPaymentRequest(
    Decimal  Amount,
    String   Currency,
    DateTime PaidAt,
    String?  Method,
    String?  Reference,
    String?  Notes,
    Boolean  ApplyToOutstanding);
