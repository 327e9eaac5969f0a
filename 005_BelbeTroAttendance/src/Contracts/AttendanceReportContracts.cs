/*
 * Report records for attendance: period totals for the dashboard cards, and a section crosstab
 * whose status columns are listed once and counted per row.
 */
namespace BelbeTro.Attendance.Contracts;

public sealed record AttendancePeriodSummaryResponse(
    string PeriodKey,
    DateOnly StartDate,
    DateOnly EndDate,
    int ActiveStudents,
    int Present,
    int SickLeave,
    int WorkLeave,
    int CasualOrOtherAbsent);

/// <summary>
/// Three period summaries of the same shape, each holding its own start and end dates.
/// </summary>
public sealed record AttendanceDashboardSummaryResponse(
    AttendancePeriodSummaryResponse Today,
    AttendancePeriodSummaryResponse ThisMonth,
    AttendancePeriodSummaryResponse CurrentYear);

public sealed record AttendanceCrosstabStatusResponse(
    string Status,
    int Count);

/// <summary>
/// Recorded sits beside ActiveStudents, and Statuses holds one count per status name for this
/// section.
/// </summary>
public sealed record AttendanceCrosstabRowResponse(
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long SectionId,
    string SectionName,
    int ActiveStudents,
    int Recorded,
    IReadOnlyCollection<AttendanceCrosstabStatusResponse> Statuses);

public sealed record AttendanceCrosstabResponse(
    DateOnly StartDate,
    DateOnly EndDate,
    IReadOnlyCollection<string> StatusColumns,
    IReadOnlyCollection<AttendanceCrosstabRowResponse> Rows);
