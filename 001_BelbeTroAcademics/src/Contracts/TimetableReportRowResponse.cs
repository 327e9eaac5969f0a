namespace BelbeTro.Academics.Contracts;

/// <summary>
/// One timetable slot as a flat report row; section, subject and teacher may be unset.
/// </summary>
public sealed record TimetableReportRowResponse(
    long TimetableId,
    string TimetableName,
    bool IsPublished,
    long GradeLevelId,
    string GradeName,
    long? SectionId,
    string? SectionName,
    int DayOfWeek,
    int PeriodNumber,
    TimeSpan StartTime,
    TimeSpan EndTime,
    long? SubjectId,
    string? SubjectCode,
    string? SubjectName,
    bool IsPractical,
    long? StaffId,
    string? StaffCode,
    string? StaffName,
    string? DesignationName,
    string? RoomName);
