/*
 * Response for free-period matching on one campus, with an optional academic year, the working
 * days, and read-only collections of periods, teachers, section gaps and matches.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record FreePeriodMatchingResponse(
    long CampusId,
    string CampusName,
    long? AcademicYearId,
    string? AcademicYearName,
    IReadOnlyCollection<int> WorkingDays,
    IReadOnlyCollection<TeacherPeriodCrossoverPeriodResponse> Periods,
    IReadOnlyCollection<FreePeriodTeacherResponse> Teachers,
    IReadOnlyCollection<FreePeriodSectionGapResponse> Gaps,
    IReadOnlyCollection<FreePeriodMatchResponse> Matches);
