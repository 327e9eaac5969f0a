/*
 * Request records for creating, updating or bulk-generating timetable slots; the update record has
 * no TimetableId.
 */
using System;
using System.Collections.Generic;

namespace BelbeTro.Academics.Contracts;

/// <summary>
/// SubjectId and StaffId are nullable, so a slot can be created without them.
/// </summary>
public sealed record CreateTimetableSlotRequest(long TimetableId, int DayOfWeek, int PeriodNumber, TimeOnly StartTime, TimeOnly EndTime, long? SubjectId, long? StaffId, string RoomName);

public sealed record UpdateTimetableSlotRequest(int DayOfWeek, int PeriodNumber, TimeOnly StartTime, TimeOnly EndTime, long? SubjectId, long? StaffId, string RoomName);

/// <summary>
/// Gives working days, a period count, the first start time and a period length in minutes, rather
/// than explicit slots.
/// </summary>
public sealed record GenerateTimetableSlotsRequest(IReadOnlyCollection<int> WorkingDays, int PeriodCount, TimeOnly FirstPeriodStart, int PeriodDurationMinutes);
