/*
 * Declares private record shapes nested in the repository for free-period slot and teacher rows,
 * and for the headers, teacher lists and slot cells of teacher crosstab views.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

public sealed partial class AcademicRepository : DapperRepository, IAcademicRepository
{
    /// <summary>
    /// A timetable slot row whose start and end are TimeSpan values, unlike the text times in the
    /// crossover slot row.
    /// </summary>
    private sealed record FreePeriodAssignSlotRow(
    long SlotId,
    long TimetableId,
    int DayOfWeek,
    int PeriodNumber,
    TimeSpan StartTime,
    TimeSpan EndTime,
    long CampusId,
    long AcademicYearId);

    private sealed record FreePeriodAssignTeacherRow(long StaffId, string AvailabilityTime);
    private sealed record TeacherSubjectCrosstabHeader(
        long CampusId,
        string CampusName,
        long? AcademicYearId,
        string AcademicYearName
    );

/// <summary>
/// Has the same fields as the subject crosstab header; AcademicYearId is nullable, so a header can
/// carry no year.
/// </summary>
private sealed record TeacherPeriodCrossoverHeader(
    long CampusId,
    string CampusName,
    long? AcademicYearId,
    string AcademicYearName
);

private sealed record TeacherPeriodCrossoverTeacherRow(
    long StaffId,
    string TeacherName
);

private sealed partial record TeacherPeriodCrossoverSlotRow(
    int DayOfWeek,
    int PeriodNumber,
    string StartTimeText,
    string EndTimeText,
    long SlotId,
    long? StaffId,
    string SubjectCode,
    string SubjectName,
    string GradeName,
    string SectionName
);
}
