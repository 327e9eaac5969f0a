/*
 * Immutable request holding one flag that turns a school on or off.
 */
using System;

namespace BelbeTro.Identity.Customers;

public sealed record SetSchoolEnabledRequest(
    Boolean Enabled);
