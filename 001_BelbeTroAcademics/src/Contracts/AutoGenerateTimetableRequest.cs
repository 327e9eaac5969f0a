/*
 * Timetable generation request for one campus; omitted options take defaults, with
 * FirstPeriodStart defaulting to midnight (00:00).
 */
namespace BelbeTro.Academics.Contracts;

public sealed record AutoGenerateTimetableRequest(
    long CampusId,
    bool FillTimetableSlots = true,
    int PeriodCount = 8,
    TimeOnly FirstPeriodStart = default,
    int PeriodDurationMinutes = 45,
    IReadOnlyCollection<int>? WorkingDays = null);
