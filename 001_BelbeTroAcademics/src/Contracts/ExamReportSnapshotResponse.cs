/*
 * Immutable response records that carry an exam report snapshot: schedule, marks, report cards,
 * eligibility, halls and seats.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Each section is a separate read-only collection, so a caller can read any one section without
/// touching the others.
/// </summary>
public sealed record ExamReportSnapshotResponse(
    IReadOnlyCollection<ExamScheduleResponse> Schedule,
    IReadOnlyCollection<ExamReportMarkRowResponse> Marks,
    IReadOnlyCollection<ExamReportCardRowResponse> ReportCards,
    IReadOnlyCollection<ExamReportEligibilityRowResponse> Eligibility,
    IReadOnlyCollection<ExamHallResponse> Halls,
    IReadOnlyCollection<ExamSeatResponse> Seats);

/// <summary>
/// Each row puts a student's measured values beside the thresholds and clearance requirements used
/// for the exam, along with the outcome, its reason and any manual override; section and subject
/// may be null.
/// </summary>
public sealed record ExamReportEligibilityRowResponse(
    long ExamId,
    long ExamTermId,
    string TermName,
    string ExamName,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    long? SubjectId,
    string? SubjectName,
    long StudentId,
    string StudentCode,
    string StudentName,
    decimal AttendancePercent,
    decimal OutstandingFees,
    bool HomeworkCleared,
    bool DisciplineCleared,
    bool IsEligible,
    string Reason,
    bool IsManualOverride,
    string? OverrideReason,
    decimal MinimumAttendancePercent,
    bool RequireHomeworkClearance,
    bool RequireFeeClearance,
    bool RequireDisciplinaryClearance);
