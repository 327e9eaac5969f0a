/*
 * Carries campus id, payroll month and optional notes for creating a payroll run.
 */
using System;

namespace BelbeTro.Finance.Contracts;

public sealed record CreatePayrollRunRequest(
    long CampusId,
    DateOnly PayrollMonth,
    string? Notes);
