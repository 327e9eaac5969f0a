/*
 * Immutable response records for a campus timetable grid that crosses teachers with periods,
 * alongside section grids and the working days.
 */
using System.Collections.Generic;

namespace BelbeTro.Academics.Contracts;

public sealed record TeacherPeriodCrossoverPeriodResponse(
    int PeriodNumber,
    string StartTime,
    string EndTime);

public sealed record TeacherPeriodCrossoverTeacherResponse(
    long StaffId,
    string TeacherName,
    int AssignedPeriodCount,
    int FreePeriodCount);

/// <summary>
/// A cell is placed by StaffId, PeriodNumber and DayOfWeek; SlotId is nullable, so a cell can exist
/// without a slot.
/// </summary>
public sealed record TeacherPeriodCrossoverCellResponse(
    long StaffId,
    int PeriodNumber,
    int DayOfWeek,
    string DayName,
    long? SlotId,
    string SubjectCode,
    string SubjectName,
    string GradeName,
    string SectionName,
    string Label);

/// <summary>
/// AcademicYearId and DayOfWeek are nullable, so a response need not be tied to one year or day.
/// </summary>
public sealed record TeacherPeriodCrossoverResponse(
    long CampusId,
    string CampusName,
    long? AcademicYearId,
    string AcademicYearName,
    int? DayOfWeek,
    IReadOnlyCollection<TeacherPeriodCrossoverPeriodResponse> Periods,
    IReadOnlyCollection<TeacherPeriodCrossoverTeacherResponse> Teachers,
    IReadOnlyCollection<TeacherPeriodCrossoverCellResponse> Cells,
    IReadOnlyCollection<SectionPeriodCrossoverSectionResponse> Sections,
    IReadOnlyCollection<SectionPeriodCrossoverCellResponse> SectionCells,
    IReadOnlyCollection<int> WorkingDays);
