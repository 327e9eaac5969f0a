namespace BelbeTro.Shared.Contracts;

/// <summary>
/// The signed-in user's mobile profile: the persona decides the home route; Teacher and Student are
/// null when the user is neither.
/// </summary>
public sealed record MobileMeResponse(
    long UserId,
    string Username,
    string DisplayName,
    string Persona,
    string HomeRoute,
    IReadOnlyCollection<string> Roles,
    int UnreadNoticeCount,
    IReadOnlyCollection<MobileChildSummaryResponse> Children,
    MobileTeacherContextResponse? Teacher,
    MobileStudentContextResponse? Student);

/// <summary>
/// Dapper fills this from the linked-children query, so parameter names follow its column aliases.
/// </summary>
public sealed record MobileChildSummaryResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    long? CampusId,
    string? CampusName,
    long? GradeLevelId,
    string? GradeName,
    long? SectionId,
    string? SectionName,
    bool IsPrimaryGuardian);

public sealed record MobileParentAttendanceDayResponse(
    DateOnly Date,
    string Status,
    string? AttendanceType,
    DateTime? MarkedAt);

/// <summary>
/// One child's month: counts cover distinct dates; AttendancePercent is null when none was
/// recorded.
/// </summary>
public sealed record MobileParentAttendanceResponse(
    long StudentId,
    string StudentCode,
    string StudentName,
    string? CampusName,
    string? GradeName,
    string? SectionName,
    DateOnly Today,
    string? TodayStatus,
    DateOnly MonthStart,
    int PresentCount,
    int AbsentCount,
    int OtherCount,
    int RecordedDayCount,
    decimal? AttendancePercent,
    IReadOnlyCollection<MobileParentAttendanceDayResponse> Days);

public sealed record RegisterMobileDeviceRequest(string? Platform, string? PushToken);

public sealed record MobileDeviceRegistrationResponse(
    string Platform,
    bool Accepted,
    string Message);
