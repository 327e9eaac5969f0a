/*
 * Immutable positional records carrying teacher dashboard values, with value equality and no logic
 * of their own.
 */
namespace BelbeTro.Reporting.Contracts;

public sealed record TeacherDashboardPeriodResponse(
    int PeriodNumber,
    TimeSpan StartTime,
    TimeSpan EndTime,
    string SubjectName,
    string GradeName,
    string SectionName,
    string RoomName);

/// <summary>
/// InTime is nullable, so a late date can be returned with no recorded arrival time.
/// </summary>
public sealed record TeacherDashboardLateDateResponse(DateOnly AttendanceDate, DateTime? InTime);

public sealed record TeacherDashboardLateStudentResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string RollNumber);

/// <summary>
/// OldestDueDate is nullable and nothing here ties it to OutstandingAmount.
/// </summary>
public sealed record TeacherDashboardFeeDefaulterResponse(
    long StudentId,
    string StudentName,
    decimal OutstandingAmount,
    DateOnly? OldestDueDate);
