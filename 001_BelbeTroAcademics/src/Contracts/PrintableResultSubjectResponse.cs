/*
 * Holds one subject row of a result card; AttendancePercent may be null here, unlike on the card.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record PrintableResultSubjectResponse(
    long SubjectId,
    string SubjectName,
    decimal MaximumMarks,
    decimal ObtainedMarks,
    decimal Percentage,
    string GradeName,
    int SubjectPosition,
    decimal? AttendancePercent,
    string TeacherRemarks);
