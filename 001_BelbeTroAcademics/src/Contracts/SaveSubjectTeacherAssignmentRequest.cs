/*
 * Request linking a staff member to a subject for one section, from a start date to an optional
 * end date.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record SaveSubjectTeacherAssignmentRequest(
    long AcademicYearId,
    long CampusId,
    long GradeLevelId,
    long SectionId,
    long SubjectId,
    long StaffId,
    DateOnly FromDate,
    DateOnly? ToDate);
