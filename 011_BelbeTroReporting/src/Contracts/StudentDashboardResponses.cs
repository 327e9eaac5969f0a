/*
 * Immutable positional records holding what a student dashboard shows: timetable periods,
 * assignments, assessments, events and term results. They carry no logic and compare by value.
 */
namespace BelbeTro.Reporting.Contracts;

/// <summary>
/// Teacher and room are nullable, so a period can be returned without either.
/// </summary>
public sealed record StudentDashboardTimetableResponse(
    int DayOfWeek,
    int PeriodNumber,
    TimeSpan StartTime,
    TimeSpan EndTime,
    string SubjectName,
    string? TeacherName,
    string? RoomName);

public sealed record StudentDashboardAssignmentResponse(
    long AssignmentId,
    string Title,
    string SubjectName,
    DateTime? DueDate,
    bool HasDocument);

public sealed record StudentDashboardAssessmentResponse(
    long AssessmentId,
    string Title,
    string SubjectName,
    DateTime? AvailableUntil,
    int QuestionCount,
    decimal MaximumMarks);

public sealed record StudentDashboardEventResponse(
    string EventType,
    string Title,
    DateTime EventDate,
    string? Detail,
    string ActionUrl);

/// <summary>
/// Grade and GradePoint may be null, while Percentage and both positions are always set.
/// </summary>
public sealed record StudentDashboardResultResponse(
    string TermName,
    decimal Percentage,
    string? Grade,
    decimal? GradePoint,
    int ClassPosition,
    int SectionPosition,
    decimal AttendancePercentage);
