/*
 * Immutable positional records that carry student and teacher dashboard data; they hold values
 * only, compare by content and have no behavior.
 */
namespace BelbeTro.Reporting.Contracts;

/// <summary>
/// CumulativeGpa and LatestResult are nullable, so a student without results can leave both null,
/// while the collections are declared non-nullable.
/// </summary>
public sealed record StudentDashboardResponse(
    long StudentId,
    string StudentName,
    string StudentCode,
    string RollNumber,
    string CampusName,
    string GradeName,
    string SectionName,
    decimal FeeBalance,
    int UnreadNotices,
    decimal? CumulativeGpa,
    StudentDashboardResultResponse? LatestResult,
    IReadOnlyCollection<StudentDashboardResultResponse> Results,
    IReadOnlyCollection<StudentDashboardAssignmentResponse> Assignments,
    IReadOnlyCollection<StudentDashboardAssessmentResponse> Assessments,
    IReadOnlyCollection<StudentDashboardEventResponse> UpcomingEvents,
    IReadOnlyCollection<StudentDashboardTimetableResponse> Timetable);

/// <summary>
/// SentAt is a plain DateTime, so its time zone depends on whoever fills it.
/// </summary>
public sealed record TeacherDashboardMessageResponse(
    long ThreadId,
    string StudentName,
    string SubjectName,
    string ParentName,
    string MessageBody,
    DateTime SentAt);

/// <summary>
/// ExamDate may be null, and nothing here checks PendingStudents or Status.
/// </summary>
public sealed record TeacherDashboardMarkingResponse(
    long ExamId,
    string ExamName,
    string SubjectName,
    string GradeName,
    string SectionName,
    DateTime? ExamDate,
    int PendingStudents,
    string Status);
