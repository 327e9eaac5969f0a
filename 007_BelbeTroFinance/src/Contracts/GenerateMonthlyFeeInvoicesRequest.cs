/*
 * Immutable request with an academic year, a month string, invoice and due dates, and optional
 * campus, grade, section and route ids.
 */
using System;

namespace BelbeTro.Finance.Contracts;

public sealed record GenerateMonthlyFeeInvoicesRequest(
    long AcademicYearId,
    string InvoiceMonth,
    DateOnly InvoiceDate,
    DateOnly DueDate,
    long? CampusId,
    long? GradeLevelId,
    long? SectionId,
    long? RouteId,
    bool IncludeTransportFeeHeads,
    long? CreatedByStaffId);
