namespace BelbeTro.Web.Client.Features.Academics.Models;

public sealed record AcademicYearResponse(
    long AcademicYearId,
    string YearName,
    DateTime StartDate,
    DateTime EndDate,
    bool IsCurrent);

/// <summary>
/// Dates are DateOnly here, unlike the response's DateTime, so no time is sent.
/// </summary>
public sealed record CreateAcademicYearRequest(
    string YearName,
    DateOnly StartDate,
    DateOnly EndDate,
    bool IsCurrent);
