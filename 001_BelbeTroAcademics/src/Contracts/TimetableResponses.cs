/*
 * Immutable records for a timetable and its period slots; the timetable record holds its slot
 * records as a read-only collection.
 */
namespace BelbeTro.Academics.Contracts;

/// <summary>
/// Subject, staff and room values are nullable, so a slot can lack them.
/// </summary>
public sealed record TimetableSlotResponse(
    long SlotId,
    int DayOfWeek,
    int PeriodNumber,
    TimeSpan StartTime,
    TimeSpan EndTime,
    long? SubjectId,
    string? SubjectName,
    long? StaffId,
    string? StaffName,
    string? RoomName);

public sealed record TimetableResponse(
    long TimetableId,
    string TimetableName,
    string? CampusName,
    string? GradeName,
    string? SectionName,
    bool IsPublished,
    IReadOnlyCollection<TimetableSlotResponse> Slots);
