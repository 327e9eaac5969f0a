using System;

namespace BelbeTro.Academics.Contracts;

// ─── Section × period crossover ─────────────────────────────────

/// <summary>One row per section in the crossover.</summary>
public sealed record SectionPeriodCrossoverSectionResponse(
    long SectionId,
    long GradeLevelId,
    string GradeName,
    string SectionName,
    int AssignedPeriodCount,
    int EmptyPeriodCount);

/// <summary>
/// One cell of the section × (day, period) crossover.
/// </summary>
public sealed record SectionPeriodCrossoverCellResponse(
    long SectionId,
    int PeriodNumber,
    int DayOfWeek,
    string DayName,
    long? SlotId,
    long? StaffId,
    string? TeacherName,
    string? SubjectCode,
    string? SubjectName,
    string Label);

// ─── Free-period drill-down ────────────────────────────────────

public sealed record FreePeriodTeacherSubjectResponse(
    long SubjectId,
    string SubjectName,
    bool InSection);

/// <summary>
/// One (day, period) slot in the free-period drill-down. Start and end times are plain strings
/// rather than time values, so their format is set by whatever code fills this record.
/// </summary>
public sealed record FreePeriodSlotResponse(
    int DayOfWeek,
    string DayName,
    int PeriodNumber,
    string StartTime,
    string EndTime,
    string Label);
