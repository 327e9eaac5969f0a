/*
 * Immutable billing update in which package code and next due date may be null.
 */
using System;

namespace BelbeTro.Identity.Customers;

public sealed record SaveCustomerBillingRequest(
    String?   PackageCode,
    Decimal   OutstandingBalance,
    DateTime? NextDueDate);
