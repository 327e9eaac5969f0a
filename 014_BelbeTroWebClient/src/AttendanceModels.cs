namespace BelbeTro.Web.Client;

/// <summary>
/// System.Text.Json fills positional records through their constructor parameters, so property
/// names must match the JSON on both ends.
/// </summary>
public sealed record SaveSectionAttendanceRequest(
    long CampusId,
    long GradeLevelId,
    long SectionId,
    DateOnly AttendanceDate,
    string SourceMethod,
    IReadOnlyCollection<SaveSectionAttendanceStudentRequest> Students);

public sealed record SaveSectionAttendanceResponse(
    long SectionId,
    DateOnly AttendanceDate,
    int StudentsMarked,
    string Message);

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
/// Today, ThisMonth and CurrentYear share one shape, with StartDate and EndDate giving each
/// period's span.
/// </summary>
public sealed record AttendanceDashboardSummaryResponse(
    AttendancePeriodSummaryResponse Today,
    AttendancePeriodSummaryResponse ThisMonth,
    AttendancePeriodSummaryResponse CurrentYear);

public sealed record AttendanceCrosstabStatusResponse(
    string Status,
    int Count);
