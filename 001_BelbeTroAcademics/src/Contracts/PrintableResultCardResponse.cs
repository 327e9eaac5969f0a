/*
 * Holds one student's printable result card as an immutable positional record, covering identity,
 * school placement, totals, ranks, attendance and remarks, with the per-subject rows nested in
 * Subjects.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record PrintableResultCardResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string RollNumber,
    string SchoolName,
    string TermName,
    string CampusName,
    string GradeName,
    string SectionName,
    decimal TotalMarks,
    decimal Percentage,
    string OverallGrade,
    int GradePosition,
    int SectionPosition,
    decimal AttendancePercent,
    string TeacherRemarks,
    string VerificationCode,
    IReadOnlyCollection<PrintableResultSubjectResponse> Subjects);
