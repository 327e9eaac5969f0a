/*
 * Immutable positional records carry teacher, student and parent context and dashboard data as
 * response payloads, holding data only and comparing by value.
 */
namespace BelbeTro.Shared.Contracts;

public sealed record MobileTeacherContextResponse(
    long StaffId,
    long? CampusId,
    string CampusName,
    int AssignedClassCount);

/// <summary>
/// Each placement field may be null, so a student lacking a campus, grade or section still fits
/// this response.
/// </summary>
public sealed record MobileStudentContextResponse(
    long StudentId,
    string StudentCode,
    long? CampusId,
    string? CampusName,
    long? GradeLevelId,
    string? GradeName,
    long? SectionId,
    string? SectionName);

/// <summary>
/// DateOnly gives the day with no time of day or time zone.
/// </summary>
public sealed record MobileTeacherTodayResponse(
    DateOnly Date,
    int AttendanceDueCount,
    int MarksPendingCount,
    int UnreadNoticeCount,
    IReadOnlyCollection<MobileTeacherClassCardResponse> Classes);

/// <summary>
/// Unlike the context records, every identifier and name here is non-nullable.
/// </summary>
public sealed record MobileTeacherClassCardResponse(
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    long SectionId,
    string SectionName,
    string SubjectName,
    bool AttendanceMarkedToday,
    int StudentCount);

public sealed record MobileParentHomeResponse(
    int UnreadNoticeCount,
    int OpenChatThreadCount,
    IReadOnlyCollection<MobileParentChildCardResponse> Children);
