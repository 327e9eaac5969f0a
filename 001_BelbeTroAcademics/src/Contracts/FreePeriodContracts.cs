/*
 * Immutable record types describing free-period data: open timetable slots for each section,
 * teachers with their subjects and free slots, and ranked pairings of a slot with a staff member.
 */
namespace BelbeTro.Academics.Contracts;

public sealed record FreePeriodSectionGapResponse(
    long SlotId,
    long TimetableId,
    long SectionId,
    long GradeLevelId,
    string GradeName,
    string SectionName,
    int DayOfWeek,
    string DayName,
    int PeriodNumber,
    string StartTime,
    string EndTime,
    long? SubjectId,
    string SubjectName,
    string Label);

/// <summary>
/// Both collections are exposed as read-only interfaces, and the primary subject id may be null.
/// </summary>
public sealed record FreePeriodTeacherResponse(
    long StaffId,
    string TeacherName,
    long? PrimarySubjectId,
    string PrimarySubjectName,
    IReadOnlyCollection<FreePeriodTeacherSubjectResponse> TeachingSubjects,
    IReadOnlyCollection<FreePeriodSlotResponse> FreeSlots);

/// <summary>
/// Links a SlotId to a StaffId; nothing here checks or orders Rank.
/// </summary>
public sealed record FreePeriodMatchResponse(
    long SlotId,
    long StaffId,
    string MatchKind,
    int Rank,
    string Detail);
