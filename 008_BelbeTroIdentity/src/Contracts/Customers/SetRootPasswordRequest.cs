/*
 * Immutable root-password request where MustChangePassword defaults to true if a caller omits it.
 */
using System;

namespace BelbeTro.Identity.Customers;

public sealed record SetRootPasswordRequest(
    String  Password,
    Boolean MustChangePassword = true);
