/*
 * Immutable grade-scheme summary carrying its year, optional campus, and counts of bands and
 * terms.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record ExamGradeSchemeResponse(
    long GradeSchemeId,
    long AcademicYearId,
    string AcademicYearName,
    long? CampusId,
    string CampusName,
    string SchemeName,
    int BandCount,
    int TermCount)
{
}
