/*
 * Declares private record types that hold query rows for exam rosters, mark entry and printable
 * result cards. They carry data only, with no behaviour, and are visible only inside the
 * repository class.
 */
using Dapper;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

public sealed partial class ExamManagementRepository : DapperRepository, IExamManagementRepository
{
    /// <summary>
    /// Roster header for one exam: its id, name, maximum marks and a status held as text.
    /// </summary>
    private sealed record ExamRosterHeader(
        long ExamId,
        string ExamName,
        decimal MaxMarks,
        string Status);

    /// <summary>
    /// Mark-entry header in which the grade scheme and staff id are nullable, so either may be
    /// absent.
    /// </summary>
    private sealed record ExamMarkHeader(
        decimal MaxMarks,
        long? GradeSchemeId,
        long? StaffId);

    /// <summary>
    /// One student's printable card totals, positions and attendance; it shares StudentId with the
    /// subject rows below, the field that can pair them.
    /// </summary>
    private sealed record PrintableResultCardRow(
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
        string VerificationCode);

    private sealed partial record PrintableResultSubjectRow(
        long StudentId,
        long SubjectId,
        string SubjectName,
        decimal MaximumMarks,
        decimal ObtainedMarks,
        decimal Percentage,
        string GradeName,
        int SubjectPosition,
        decimal? AttendancePercent,
        string TeacherRemarks);
}
