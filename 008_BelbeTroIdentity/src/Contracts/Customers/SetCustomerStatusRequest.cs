/*
 * Immutable request holding a single customer status as a plain string.
 */
using System;

namespace BelbeTro.Identity.Customers;

public sealed record SetCustomerStatusRequest(
    String CustomerStatus);
