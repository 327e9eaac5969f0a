/*
 * Request data defining a fee head's amount and frequency for a year, campus and grade, optionally
 * a section or route, within effective dates.
 */
namespace BelbeTro.Finance.Contracts;

public sealed record CreateFeeStructureRequest(
    long AcademicYearId,
    long CampusId,
    long GradeLevelId,
    long? SectionId,
    long? RouteId,
    string FeeHeadCode,
    string FeeHeadName,
    string Category,
    decimal Amount,
    string Frequency,
    DateOnly EffectiveFrom,
    DateOnly? EffectiveTo,
    bool IsActive);
