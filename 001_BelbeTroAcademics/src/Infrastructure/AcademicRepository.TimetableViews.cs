/*
 * Builds read-only timetable views for one campus and writes two kinds of changes: putting a
 * teacher into a free slot, and replacing a teacher's subjects in a section. The academic year is
 * the one flagged current, or failing that the one with the latest start date. Each view first
 * runs CampusHeaderSql and returns null when no row comes back. It then runs one
 * QueryMultipleAsync batch built by joining SQL constants, and the result sets must be read in
 * exactly the order they were joined. Free periods come from FreeSlotsOf, which takes working days
 * times campus periods and removes the pairs a teacher has booked. Working days fall back to
 * DefaultWorkingDays when the campus has none saved.
 */
using System.Data;
using System.Globalization;
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// The campus-wide timetable views: teacher x subject crosstab, teacher and section x period
/// crossovers, free-period matching, and the teacher-subject allocation behind them. All work on
/// the current academic year.
/// </summary>
public sealed partial class AcademicRepository : DapperRepository, IAcademicRepository
{
    /// <summary>
    /// Dapper fills these records through their constructors, so the column names and types in each
    /// SELECT must match the constructor parameters.
    /// </summary>
    internal sealed record SectionSubjectRow(long SectionId, long SubjectId, string SubjectName);

    /// <summary>
    /// The times are text of five characters, hh:mm in 24-hour form, because CONVERT style 108 is
    /// cut short by varchar(5).
    /// </summary>
    private sealed record PeriodRow(int PeriodNumber, string StartTime, string EndTime);

    /// <summary>
    /// A timetable slot with no teacher, one row per gap in a section's timetable. SubjectId and
    /// SubjectName are null when the slot has no subject.
    /// </summary>
    private sealed record FreePeriodGapRow(long SlotId, long TimetableId, long SectionId, long GradeLevelId, string GradeName, string SectionName,
        int DayOfWeek, int PeriodNumber, string StartTime, string EndTime, long? SubjectId, string? SubjectName);

    private sealed record TeacherSubjectRow(long StaffId, long SubjectId, string SubjectName, long? SectionId);

    private sealed record StaffSlotRow(long StaffId, int DayOfWeek, int PeriodNumber);

    /// <summary>
    /// The year does not depend on the campus. With no academic years at all, the row still comes
    /// back with a null AcademicYearId and an empty name. The row is missing only when the campus
    /// does not exist or a non-super-admin has no active access to it.
    /// </summary>
    private const string CampusHeaderSql = """
SELECT c.CampusID AS CampusId, c.CampusName, ay.AcademicYearID AS AcademicYearId, ISNULL(ay.YearName, N'') AS AcademicYearName
FROM core.Campus c
OUTER APPLY (SELECT TOP (1) y.AcademicYearID, y.YearName FROM core.AcademicYear y ORDER BY y.IsCurrent DESC, y.StartDate DESC) ay
WHERE c.CampusID = @CampusId AND (@IsSuperAdmin = 1 OR EXISTS (
    SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = c.CampusID AND access.IsActive = 1));
""";

    /// <summary>
    /// The subjects each active section of the campus studies: its discipline's subjects when it
    /// has a discipline, else the grade's mandatory class subjects.
    /// </summary>
    private const string SectionSubjectsSql = """
SELECT sec.SectionID AS SectionId, sub.SubjectID AS SubjectId, sub.SubjectName
FROM core.Section sec
INNER JOIN academic.SubjectDisciplineSubject ds ON ds.DisciplineID = sec.DisciplineID
INNER JOIN academic.Subject sub ON sub.SubjectID = ds.SubjectID AND sub.IsActive = 1
WHERE sec.CampusID = @CampusId AND sec.IsActive = 1
UNION
SELECT sec.SectionID, sub.SubjectID, sub.SubjectName
FROM core.Section sec
INNER JOIN academic.ClassSubject cs ON cs.GradeLevelID = sec.GradeLevelID AND (cs.CampusID IS NULL OR cs.CampusID = sec.CampusID) AND cs.IsMandatory = 1
INNER JOIN academic.Subject sub ON sub.SubjectID = cs.SubjectID AND sub.IsActive = 1
WHERE sec.CampusID = @CampusId AND sec.IsActive = 1 AND sec.DisciplineID IS NULL;
""";

    /// <summary>
    /// Active sections, ordered by the grade's SortOrder and then by section name. The crosstab
    /// columns keep this order.
    /// </summary>
    private const string CampusSectionsSql = """
SELECT sec.SectionID AS SectionId, sec.GradeLevelID AS GradeLevelId, g.GradeName, sec.SectionName, sec.DisciplineID AS DisciplineId, d.DisciplineName
FROM core.Section sec
INNER JOIN core.GradeLevel g ON g.GradeLevelID = sec.GradeLevelID
LEFT JOIN academic.SubjectDiscipline d ON d.DisciplineID = sec.DisciplineID
WHERE sec.CampusID = @CampusId AND sec.IsActive = 1
ORDER BY g.SortOrder, sec.SectionName;
""";

    /// <summary>
    /// Period times are merged across every timetable of the campus and year, taking the earliest
    /// start and the latest end for each period number. If period 1 starts at 08:00 in one section
    /// and at 08:10 in another, the merged row shows 08:00. MIN and MAX on the text work because
    /// zero-padded 24-hour times sort the same way as the times themselves.
    /// </summary>
    private const string CampusPeriodsSql = """
SELECT slot.PeriodNumber, MIN(CONVERT(varchar(5), slot.StartTime, 108)) AS StartTime, MAX(CONVERT(varchar(5), slot.EndTime, 108)) AS EndTime
FROM academic.TimetableSlot slot INNER JOIN academic.Timetable t ON t.TimetableID = slot.TimetableID
WHERE t.CampusID = @CampusId AND t.AcademicYearID = @AcademicYearId
GROUP BY slot.PeriodNumber
ORDER BY slot.PeriodNumber;
""";

    /// <summary>
    /// A teacher booked in two timetables at the same day and period gives two rows here. Assigned
    /// counts therefore see both rows, while the busy set in FreeSlotsOf keeps the pair once.
    /// </summary>
    private const string CampusStaffSlotsSql = """
SELECT slot.StaffID AS StaffId, CAST(slot.DayOfWeek AS int) AS DayOfWeek, slot.PeriodNumber
FROM academic.TimetableSlot slot INNER JOIN academic.Timetable t ON t.TimetableID = slot.TimetableID
WHERE t.CampusID = @CampusId AND t.AcademicYearID = @AcademicYearId AND slot.StaffID IS NOT NULL;
""";

    /// <summary>
    /// Output follows the order of workingDays, and within each day the order of periods. The label
    /// uses the first three characters of DayName, so if DayName gives "Monday" for period 3 the
    /// label is "Mon P3". Booked pairs on days or periods outside the grid take nothing away.
    /// </summary>
    private static IReadOnlyCollection<FreePeriodSlotResponse> FreeSlotsOf(long staffId, IReadOnlyCollection<int> workingDays, IReadOnlyCollection<PeriodRow> periods, IReadOnlyCollection<StaffSlotRow> staffSlots)
    {
        var busy = staffSlots.Where(slot => slot.StaffId == staffId).Select(slot => (slot.DayOfWeek, slot.PeriodNumber)).ToHashSet();
        return workingDays
            .SelectMany(day => periods.Where(period => !busy.Contains((day, period.PeriodNumber)))
                .Select(period => new FreePeriodSlotResponse(day, DayName(day), period.PeriodNumber, period.StartTime, period.EndTime,
                    $"{DayName(day)[..3]} P{period.PeriodNumber}")))
            .ToArray();
    }

    /// <summary>
    /// Builds the teacher-by-section crosstab, the free capacity of each teacher, which teacher
    /// covers each section subject, the uncovered subjects, and one suggested specialist per
    /// uncovered subject.
    /// </summary>
    public async Task<TeacherSubjectCrosstabResponse> GetTeacherSubjectCrosstabAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var header = await connection.QuerySingleOrDefaultAsync<TeacherSubjectCrosstabHeader>(new CommandDefinition(CampusHeaderSql,
            new { CampusId = campusId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (header is null)
        {
            // An unknown campus, or one the caller cannot access, gives null to the caller.
            return null!;
        }

        // Seven result sets, in this order: sections, section subjects, teachers, current
        // assignments, periods, staff slots and working days. In the assignment query, a
        // grade-wide assignment (SectionID NULL) is repeated for every active section of its grade
        // and marked IsInherited. Only rows whose FromDate to ToDate range holds today's UTC date
        // are kept, and a NULL ToDate counts as open-ended.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(CampusSectionsSql + SectionSubjectsSql + """
SELECT st.StaffID AS StaffId, CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) AS TeacherName,
       st.PrimarySubjectID AS PrimarySubjectId, sub.SubjectName AS PrimarySubjectName, st.AvailabilityTime
FROM core.Staff st INNER JOIN core.Person p ON p.PersonID = st.PersonID
LEFT JOIN academic.Subject sub ON sub.SubjectID = st.PrimarySubjectID
WHERE st.CampusID = @CampusId AND st.IsActive = 1
ORDER BY p.FirstName, p.LastName;

SELECT sta.StaffID AS StaffId, CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) AS TeacherName,
       sec.SectionID AS SectionId, sta.SubjectID AS SubjectId, sub.SubjectName, CAST(CASE WHEN sta.SectionID IS NULL THEN 1 ELSE 0 END AS bit) AS IsInherited
FROM academic.SubjectTeacherAssignment sta
INNER JOIN core.Section sec ON sec.CampusID = sta.CampusID AND sec.GradeLevelID = sta.GradeLevelID AND sec.IsActive = 1 AND (sta.SectionID IS NULL OR sta.SectionID = sec.SectionID)
INNER JOIN academic.Subject sub ON sub.SubjectID = sta.SubjectID
INNER JOIN core.Staff st ON st.StaffID = sta.StaffID INNER JOIN core.Person p ON p.PersonID = st.PersonID
WHERE sta.CampusID = @CampusId AND sta.AcademicYearID = @AcademicYearId
  AND CAST(SYSUTCDATETIME() AS date) BETWEEN sta.FromDate AND ISNULL(sta.ToDate, '99991231');
""" + CampusPeriodsSql + CampusStaffSlotsSql + "SELECT CAST(DayOfWeek AS int) FROM core.CampusWorkingDay WHERE CampusID = @CampusId ORDER BY DayOfWeek;",
            new { CampusId = campusId, header.AcademicYearId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // These reads must follow the batch order. Reading a set out of turn would map its columns
        // onto the wrong record.
        var sections = (await grid.ReadAsync<SectionRow>().ConfigureAwait(false)).ToArray();
        var sectionSubjects = (await grid.ReadAsync<SectionSubjectRow>().ConfigureAwait(false)).ToArray();
        var teachers = (await grid.ReadAsync<TeacherSubjectCrosstabTeacherRow>().ConfigureAwait(false)).ToArray();
        var assignments = (await grid.ReadAsync<TeacherSubjectCrosstabAssignmentRow>().ConfigureAwait(false)).ToArray();
        var periods = (await grid.ReadAsync<PeriodRow>().ConfigureAwait(false)).ToArray();
        var staffSlots = (await grid.ReadAsync<StaffSlotRow>().ConfigureAwait(false)).ToArray();
        // If the campus has no saved working days, DefaultWorkingDays is used.
        var workingDays = (await grid.ReadAsync<int>().ConfigureAwait(false)).ToArray() is { Length: > 0 } saved ? saved : DefaultWorkingDays;

        // With 5 working days and 8 periods, capacity is 40. A teacher with 31 slot rows gets 9
        // from Math.Max. A teacher with more rows than capacity gets 0, not a negative number. The
        // "free of" label uses the real count of free cells from FreeSlotsOf, which can differ
        // from 9 when slots repeat or fall outside the grid.
        var capacity = workingDays.Length * periods.Length;
        var teacherResponses = teachers.Select(teacher =>
        {
            var assigned = staffSlots.Count(slot => slot.StaffId == teacher.StaffId);
            var freeSlots = FreeSlotsOf(teacher.StaffId, workingDays, periods, staffSlots);
            return new TeacherSubjectCrosstabTeacherResponse(teacher.StaffId, teacher.TeacherName, teacher.PrimarySubjectId, teacher.PrimarySubjectName,
                teacher.AvailabilityTime, capacity, assigned, Math.Max(0, capacity - assigned), $"{freeSlots.Count} free of {capacity}", freeSlots);
        }).ToArray();

        // One cell per teacher and section. Subject names are de-duplicated, sorted and joined. A
        // teacher given Physics directly and Maths grade-wide gets "Maths, Physics", with Physics
        // in the direct list and Maths in the inherited list. A subject assigned both ways appears
        // in both lists.
        var cells = assignments
            .GroupBy(row => (row.StaffId, row.TeacherName, row.SectionId))
            .Select(group => new TeacherSubjectCrosstabCellResponse(group.Key.StaffId, group.Key.TeacherName, group.Key.SectionId,
                string.Join(", ", group.Select(row => row.SubjectName).Distinct().Order()),
                group.Where(row => !row.IsInherited).Select(row => row.SubjectId).Distinct().ToArray(),
                group.Where(row => row.IsInherited).Select(row => row.SubjectId).Distinct().ToArray()))
            .ToArray();

        var sectionById = sections.ToDictionary(section => section.SectionId);
        // Section subjects whose section is not in the active list are skipped. OrderBy on the
        // bool puts direct assignments first, and when two teachers tie, the first in row order is
        // taken. The coverage list is sorted by grade name as text, not by SortOrder.
        var coverage = sectionSubjects.Where(row => sectionById.ContainsKey(row.SectionId)).Select(row =>
        {
            var section = sectionById[row.SectionId];
            // A section's own assignment wins over a grade-wide one.
            var teacher = assignments.Where(item => item.SectionId == row.SectionId && item.SubjectId == row.SubjectId)
                .OrderBy(item => item.IsInherited).FirstOrDefault();
            return new TeacherSubjectSectionCoverageResponse(section.SectionId, section.GradeLevelId, section.GradeName, section.SectionName,
                row.SubjectId, row.SubjectName, teacher?.StaffId, teacher?.TeacherName);
        }).OrderBy(row => row.GradeName).ThenBy(row => row.SectionName).ThenBy(row => row.SubjectName).ToArray();

        // Only teachers whose primary subject matches the gap are considered. When no such teacher
        // exists, FirstOrDefault yields null and OfType drops it, so there can be fewer
        // suggestions than gaps.
        var unassigned = coverage.Where(row => row.StaffId is null)
            .Select(row => new TeacherSubjectCrosstabUnassignedResponse(row.SectionId, row.GradeName, row.SectionName, row.SubjectId, row.SubjectName))
            .ToArray();
        // One suggestion per gap: the specialist in that subject with the most free periods.
        var suggestions = unassigned.Select(gap => teacherResponses
                .Where(teacher => teacher.PrimarySubjectId == gap.SubjectId)
                .OrderByDescending(teacher => teacher.FreePeriodCount).ThenBy(teacher => teacher.TeacherName)
                .Select(teacher => new TeacherSubjectAllocationSuggestionResponse(gap.SectionId, gap.GradeName, gap.SectionName, gap.SubjectId, gap.SubjectName,
                    teacher.StaffId, teacher.TeacherName, teacher.FreePeriodCount, $"Specialist in {gap.SubjectName} with {teacher.FreePeriodCount} free period(s)"))
                .FirstOrDefault())
            .OfType<TeacherSubjectAllocationSuggestionResponse>()
            .ToArray();

        // The columns keep the order of CampusSectionsSql, and the working days returned are the
        // ones used to work out capacity.
        return new TeacherSubjectCrosstabResponse(header.CampusId, header.CampusName, header.AcademicYearId, header.AcademicYearName,
            sections.Select(section => new TeacherSubjectCrosstabColumnResponse(section.SectionId, section.GradeLevelId, section.GradeName, section.SectionName, section.DisciplineId, section.DisciplineName)).ToArray(),
            teacherResponses, cells, unassigned, suggestions, coverage, workingDays);
    }

    /// <summary>
    /// Six result sets, in this order: teachers, teacher slots, sections, section slots, periods
    /// and working days. A given dayOfWeek filters both slot queries in SQL. It then replaces the
    /// working days with that one day, so with 8 periods the capacity is 8. The period list itself
    /// is not filtered by day.
    /// </summary>
    public async Task<TeacherPeriodCrossoverResponse> GetTeacherPeriodCrossoverAsync(long campusId, int? dayOfWeek, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var header = await connection.QuerySingleOrDefaultAsync<TeacherPeriodCrossoverHeader>(new CommandDefinition(CampusHeaderSql,
            new { CampusId = campusId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (header is null)
        {
            // Null means the campus is missing or the caller has no access to it.
            return null!;
        }

        // A timetable with no SectionID is grade-wide. In the section-slot query its slots repeat
        // for every active section of the grade. In the teacher-slot query they appear once, with
        // an empty section name.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT st.StaffID AS StaffId, CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) AS TeacherName
FROM core.Staff st INNER JOIN core.Person p ON p.PersonID = st.PersonID
WHERE st.CampusID = @CampusId AND st.IsActive = 1
ORDER BY p.FirstName, p.LastName;

SELECT CAST(slot.DayOfWeek AS int) AS DayOfWeek, slot.PeriodNumber, CONVERT(varchar(5), slot.StartTime, 108) AS StartTimeText,
       CONVERT(varchar(5), slot.EndTime, 108) AS EndTimeText, slot.TimetableSlotID AS SlotId, slot.StaffID AS StaffId,
       ISNULL(sub.SubjectCode, N'') AS SubjectCode, ISNULL(sub.SubjectName, N'') AS SubjectName, g.GradeName, ISNULL(sec.SectionName, N'') AS SectionName
FROM academic.TimetableSlot slot INNER JOIN academic.Timetable t ON t.TimetableID = slot.TimetableID
INNER JOIN core.GradeLevel g ON g.GradeLevelID = t.GradeLevelID LEFT JOIN core.Section sec ON sec.SectionID = t.SectionID
LEFT JOIN academic.Subject sub ON sub.SubjectID = slot.SubjectID
WHERE t.CampusID = @CampusId AND t.AcademicYearID = @AcademicYearId AND (@DayOfWeek IS NULL OR slot.DayOfWeek = @DayOfWeek)
ORDER BY slot.DayOfWeek, slot.PeriodNumber;

SELECT sec.SectionID AS SectionId, sec.GradeLevelID AS GradeLevelId, g.GradeName, sec.SectionName, g.SortOrder
FROM core.Section sec INNER JOIN core.GradeLevel g ON g.GradeLevelID = sec.GradeLevelID
WHERE sec.CampusID = @CampusId AND sec.IsActive = 1
ORDER BY g.SortOrder, sec.SectionName;

SELECT sec.SectionID AS SectionId, CAST(slot.DayOfWeek AS int) AS DayOfWeek, slot.PeriodNumber, slot.TimetableSlotID AS SlotId,
       slot.SubjectID AS SubjectId, slot.StaffID AS StaffId,
       ISNULL(CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END), N'') AS TeacherName,
       ISNULL(sub.SubjectCode, N'') AS SubjectCode, ISNULL(sub.SubjectName, N'') AS SubjectName
FROM academic.TimetableSlot slot INNER JOIN academic.Timetable t ON t.TimetableID = slot.TimetableID
INNER JOIN core.Section sec ON sec.CampusID = t.CampusID AND sec.GradeLevelID = t.GradeLevelID AND sec.IsActive = 1 AND (t.SectionID IS NULL OR sec.SectionID = t.SectionID)
LEFT JOIN academic.Subject sub ON sub.SubjectID = slot.SubjectID
LEFT JOIN core.Staff st ON st.StaffID = slot.StaffID LEFT JOIN core.Person p ON p.PersonID = st.PersonID
WHERE t.CampusID = @CampusId AND t.AcademicYearID = @AcademicYearId AND (@DayOfWeek IS NULL OR slot.DayOfWeek = @DayOfWeek)
ORDER BY slot.DayOfWeek, slot.PeriodNumber;

""" + CampusPeriodsSql + "SELECT CAST(DayOfWeek AS int) FROM core.CampusWorkingDay WHERE CampusID = @CampusId ORDER BY DayOfWeek;",
            new { CampusId = campusId, header.AcademicYearId, DayOfWeek = dayOfWeek }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        var teachers = (await grid.ReadAsync<TeacherPeriodCrossoverTeacherRow>().ConfigureAwait(false)).ToArray();
        var slots = (await grid.ReadAsync<TeacherPeriodCrossoverSlotRow>().ConfigureAwait(false)).ToArray();
        var sections = (await grid.ReadAsync<SectionPeriodCrossoverSectionRow>().ConfigureAwait(false)).ToArray();
        var sectionSlots = (await grid.ReadAsync<SectionPeriodCrossoverSlotRow>().ConfigureAwait(false)).ToArray();
        var periods = (await grid.ReadAsync<PeriodRow>().ConfigureAwait(false)).ToArray();
        var workingDays = (await grid.ReadAsync<int>().ConfigureAwait(false)).ToArray() is { Length: > 0 } saved ? saved : DefaultWorkingDays;
        if (dayOfWeek is { } day)
        {
            workingDays = [day];
        }

        var capacity = workingDays.Length * periods.Length;
        var teacherRows = teachers.Select(teacher =>
        {
            // This counts every slot row of the teacher in the filtered set, so double bookings
            // count twice. Math.Max keeps the free count at zero or above.
            var assigned = slots.Count(slot => slot.StaffId == teacher.StaffId);
            return new TeacherPeriodCrossoverTeacherResponse(teacher.StaffId, teacher.TeacherName, assigned, Math.Max(0, capacity - assigned));
        }).ToArray();
        // Only slots that have a teacher become teacher cells. Trim removes the outer space when
        // AbbreviateSubject returns nothing.
        var cells = slots.Where(slot => slot.StaffId is not null).Select(slot => new TeacherPeriodCrossoverCellResponse(
            slot.StaffId!.Value, slot.PeriodNumber, slot.DayOfWeek, DayName(slot.DayOfWeek), slot.SlotId, slot.SubjectCode, slot.SubjectName,
            slot.GradeName, slot.SectionName, $"{AbbreviateSubject(slot.SubjectCode, slot.SubjectName)} {slot.GradeName}-{slot.SectionName}".Trim())).ToArray();
        var sectionRows = sections.Select(section =>
        {
            // A section slot counts as assigned when it has a subject or a teacher. A slot with
            // neither adds to the free count and is labelled "Free" in the cells below.
            var assigned = sectionSlots.Count(slot => slot.SectionId == section.SectionId && (slot.SubjectId is not null || slot.StaffId is not null));
            return new SectionPeriodCrossoverSectionResponse(section.SectionId, section.GradeLevelId, section.GradeName, section.SectionName, assigned, Math.Max(0, capacity - assigned));
        }).ToArray();
        var sectionCells = sectionSlots.Select(slot => new SectionPeriodCrossoverCellResponse(slot.SectionId, slot.PeriodNumber, slot.DayOfWeek, DayName(slot.DayOfWeek),
            slot.SlotId, slot.StaffId, slot.TeacherName, slot.SubjectCode, slot.SubjectName,
            slot.SubjectId is null && slot.StaffId is null ? "Free" : $"{AbbreviateSubject(slot.SubjectCode, slot.SubjectName)} {slot.TeacherName}".Trim())).ToArray();

        return new TeacherPeriodCrossoverResponse(header.CampusId, header.CampusName, header.AcademicYearId, header.AcademicYearName, dayOfWeek,
            periods.Select(period => new TeacherPeriodCrossoverPeriodResponse(period.PeriodNumber, period.StartTime, period.EndTime)).ToArray(),
            teacherRows, cells, sectionRows, sectionCells, workingDays);
    }

    /// <summary>
    /// A gap is a teacher-less slot in a section's own timetable; the INNER JOIN on t.SectionID
    /// leaves grade-wide timetables out. Every teacher with a free cell at the gap's day and period
    /// becomes a candidate, ranked by ClassifyTeacherForGap. Matches are sorted by slot ID and then
    /// by Rank.
    /// </summary>
    public async Task<FreePeriodMatchingResponse> GetFreePeriodMatchingAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var header = await connection.QuerySingleOrDefaultAsync<TeacherSubjectCrosstabHeader>(new CommandDefinition(CampusHeaderSql,
            new { CampusId = campusId, UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        if (header is null)
        {
            return null!;
        }

        // Six result sets, in this order: gaps, teachers, current teaching assignments, periods,
        // staff slots and working days. The teaching rows cover the whole campus and keep
        // SectionID NULL for grade-wide assignments.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT slot.TimetableSlotID AS SlotId, t.TimetableID AS TimetableId, sec.SectionID AS SectionId, sec.GradeLevelID AS GradeLevelId, g.GradeName, sec.SectionName,
       CAST(slot.DayOfWeek AS int) AS DayOfWeek, slot.PeriodNumber, CONVERT(varchar(5), slot.StartTime, 108) AS StartTime, CONVERT(varchar(5), slot.EndTime, 108) AS EndTime,
       slot.SubjectID AS SubjectId, sub.SubjectName
FROM academic.TimetableSlot slot INNER JOIN academic.Timetable t ON t.TimetableID = slot.TimetableID
INNER JOIN core.Section sec ON sec.SectionID = t.SectionID INNER JOIN core.GradeLevel g ON g.GradeLevelID = sec.GradeLevelID
LEFT JOIN academic.Subject sub ON sub.SubjectID = slot.SubjectID
WHERE t.CampusID = @CampusId AND t.AcademicYearID = @AcademicYearId AND slot.StaffID IS NULL
ORDER BY slot.DayOfWeek, slot.PeriodNumber, g.SortOrder, sec.SectionName;

SELECT st.StaffID AS StaffId, CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) AS TeacherName,
       st.PrimarySubjectID AS PrimarySubjectId, sub.SubjectName AS PrimarySubjectName, st.AvailabilityTime
FROM core.Staff st INNER JOIN core.Person p ON p.PersonID = st.PersonID
LEFT JOIN academic.Subject sub ON sub.SubjectID = st.PrimarySubjectID
WHERE st.CampusID = @CampusId AND st.IsActive = 1
ORDER BY p.FirstName, p.LastName;

SELECT DISTINCT sta.StaffID AS StaffId, sta.SubjectID AS SubjectId, sub.SubjectName, sta.SectionID AS SectionId
FROM academic.SubjectTeacherAssignment sta INNER JOIN academic.Subject sub ON sub.SubjectID = sta.SubjectID
WHERE sta.CampusID = @CampusId AND sta.AcademicYearID = @AcademicYearId
  AND CAST(SYSUTCDATETIME() AS date) BETWEEN sta.FromDate AND ISNULL(sta.ToDate, '99991231');

""" + CampusPeriodsSql + CampusStaffSlotsSql + "SELECT CAST(DayOfWeek AS int) FROM core.CampusWorkingDay WHERE CampusID = @CampusId ORDER BY DayOfWeek;",
            new { CampusId = campusId, header.AcademicYearId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        var gapRows = (await grid.ReadAsync<FreePeriodGapRow>().ConfigureAwait(false)).ToArray();
        var teacherRows = (await grid.ReadAsync<TeacherSubjectCrosstabTeacherRow>().ConfigureAwait(false)).ToArray();
        var teaching = (await grid.ReadAsync<TeacherSubjectRow>().ConfigureAwait(false)).ToArray();
        var periods = (await grid.ReadAsync<PeriodRow>().ConfigureAwait(false)).ToArray();
        var staffSlots = (await grid.ReadAsync<StaffSlotRow>().ConfigureAwait(false)).ToArray();
        var workingDays = (await grid.ReadAsync<int>().ConfigureAwait(false)).ToArray() is { Length: > 0 } saved ? saved : DefaultWorkingDays;

        // If DayName gives "Tuesday", a gap in Grade 7 section B at period 2 is labelled "Grade
        // 7-B Tue P2". A missing subject name becomes an empty string.
        var gaps = gapRows.Select(gap => new FreePeriodSectionGapResponse(gap.SlotId, gap.TimetableId, gap.SectionId, gap.GradeLevelId, gap.GradeName, gap.SectionName,
            gap.DayOfWeek, DayName(gap.DayOfWeek), gap.PeriodNumber, gap.StartTime, gap.EndTime, gap.SubjectId, gap.SubjectName ?? string.Empty,
            $"{gap.GradeName}-{gap.SectionName} {DayName(gap.DayOfWeek)[..3]} P{gap.PeriodNumber}")).ToArray();
        // For each subject a teacher teaches, the flag is true when at least one of those
        // assignments names a section. It is false when all of them are grade-wide.
        var teachers = teacherRows.Select(teacher => new FreePeriodTeacherResponse(teacher.StaffId, teacher.TeacherName, teacher.PrimarySubjectId, teacher.PrimarySubjectName ?? string.Empty,
            teaching.Where(row => row.StaffId == teacher.StaffId).GroupBy(row => (row.SubjectId, row.SubjectName))
                .Select(group => new FreePeriodTeacherSubjectResponse(group.Key.SubjectId, group.Key.SubjectName, group.Any(row => row.SectionId is not null))).ToArray(),
            FreeSlotsOf(teacher.StaffId, workingDays, periods, staffSlots))).ToArray();

        var matches = new List<FreePeriodMatchResponse>();
        foreach (var gap in gaps)
        {
            // Free slots come only from booked slots, so a teacher with a lesson elsewhere at the
            // gap's time is left out. The availability text is not checked here; it is checked
            // only in AssignFreePeriodSlotAsync.
            foreach (var teacher in teachers.Where(teacher => teacher.FreeSlots.Any(slot => slot.DayOfWeek == gap.DayOfWeek && slot.PeriodNumber == gap.PeriodNumber)))
            {
                // A set of (SubjectId, SectionId) pairs for the teacher, with SectionId null for
                // grade-wide assignments. ClassifyTeacherForGap reads it.
                var taught = teaching.Where(row => row.StaffId == teacher.StaffId).Select(row => (row.SubjectId, row.SectionId)).ToHashSet();
                var (category, priority, reason) = ClassifyTeacherForGap(gap, teacher, taught);
                matches.Add(new FreePeriodMatchResponse(gap.SlotId, teacher.StaffId, category, priority, reason));
            }
        }

        return new FreePeriodMatchingResponse(header.CampusId, header.CampusName, header.AcademicYearId, header.AcademicYearName, workingDays,
            periods.Select(period => new TeacherPeriodCrossoverPeriodResponse(period.PeriodNumber, period.StartTime, period.EndTime)).ToArray(),
            teachers, gaps, matches.OrderBy(match => match.SlotId).ThenBy(match => match.Rank).ToArray());
    }

    /// <summary>
    /// Reads an availability such as "08:00 AM - 03:00 PM". Text that does not read as two times
    /// leaves the teacher available all day.
    /// </summary>
    internal static bool IsWithinAvailability(string? availabilityTime, TimeSpan startTime, TimeSpan endTime)
    {
        // Splitting on '-' means the text must hold exactly one dash. For "08:00 AM - 03:00 PM", a
        // period from 09:00 to 09:40 passes, and so does one ending exactly at 15:00 because both
        // ends are inclusive. A period from 14:30 to 15:10 fails. Only the time of day from each
        // parsed value is compared.
        var parts = (availabilityTime ?? string.Empty).Split('-', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries);
        if (parts.Length != 2
            || !DateTime.TryParse(parts[0], CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var from)
            || !DateTime.TryParse(parts[1], CultureInfo.InvariantCulture, DateTimeStyles.NoCurrentDateDefault, out var to))
        {
            return true;
        }
        return startTime >= from.TimeOfDay && endTime <= to.TimeOfDay;
    }

    /// <summary>
    /// Checks run in this order: the slot exists, then the teacher is active on the slot's campus,
    /// then availability, then slot conflicts. Each check throws its own exception type before the
    /// UPDATE runs. The result carries the slot ID.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> AssignFreePeriodSlotAsync(AssignFreePeriodSlotRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var slot = await connection.QuerySingleOrDefaultAsync<FreePeriodAssignSlotRow>(new CommandDefinition("""
SELECT slot.TimetableSlotID AS SlotId, slot.TimetableID AS TimetableId, CAST(slot.DayOfWeek AS int) AS DayOfWeek, slot.PeriodNumber, slot.StartTime, slot.EndTime,
       t.CampusID AS CampusId, t.AcademicYearID AS AcademicYearId
FROM academic.TimetableSlot slot INNER JOIN academic.Timetable t ON t.TimetableID = slot.TimetableID
WHERE slot.TimetableSlotID = @SlotId;
""", new { request.SlotId }, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new InvalidOperationException("The timetable slot was not found.");
        // A NULL AvailabilityTime is read as an empty string, and IsWithinAvailability treats that
        // as no limit.
        var teacher = await connection.QuerySingleOrDefaultAsync<FreePeriodAssignTeacherRow>(new CommandDefinition(
            "SELECT StaffID AS StaffId, ISNULL(AvailabilityTime, N'') AS AvailabilityTime FROM core.Staff WHERE StaffID = @StaffId AND CampusID = @CampusId AND IsActive = 1;",
            new { request.StaffId, slot.CampusId }, cancellationToken: cancellationToken)).ConfigureAwait(false)
            ?? throw new ArgumentException("The teacher is not an active member of this campus.");
        if (!IsWithinAvailability(teacher.AvailabilityTime, slot.StartTime, slot.EndTime))
        {
            throw new TimetableConflictException("The period is outside the teacher's availability.");
        }
        // The conflict check gets the slot's own ID, its day and times, the new StaffId and a
        // PeriodNumber of -1.
        await ThrowOnSlotConflictAsync(connection, new
        {
            slot.SlotId,
            TimetableId = slot.TimetableId,
            DayOfWeek = slot.DayOfWeek,
            PeriodNumber = -1,
            slot.StartTime,
            slot.EndTime,
            StaffId = (long?)request.StaffId
        }, cancellationToken).ConfigureAwait(false);
        // Any teacher already on the slot is overwritten.
        await connection.ExecuteAsync(new CommandDefinition(
            "UPDATE academic.TimetableSlot SET StaffID = @StaffId WHERE TimetableSlotID = @SlotId;",
            new { request.StaffId, request.SlotId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new AcademicEntityCreatedResponse(request.SlotId, "TimetableSlot");
    }

    /// <summary>
    /// Makes the teacher's subjects in the section exactly the given list for the current year:
    /// the teacher's other subjects there are dropped, and each listed subject leaves any other
    /// teacher of the section. Returns the number of subjects assigned.
    /// </summary>
    public async Task<int> ReplaceTeacherSubjectAllocationAsync(ReplaceTeacherSubjectAllocationRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        try
        {
            // The section must belong to the given campus. Its grade is copied into every new row.
            var gradeLevelId = await connection.ExecuteScalarAsync<long?>(new CommandDefinition(
                "SELECT GradeLevelID FROM core.Section WHERE SectionID = @SectionId AND CampusID = @CampusId;",
                new { request.SectionId, request.CampusId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
                ?? throw new ArgumentException("The section does not belong to this campus.");
            // The same year choice as CampusHeaderSql. With no year, the exception is thrown
            // inside the try, so the transaction is rolled back.
            var year = await connection.QuerySingleOrDefaultAsync<YearRow>(new CommandDefinition(
                "SELECT TOP (1) AcademicYearID AS AcademicYearId, YearName, CONVERT(datetime2, StartDate) AS StartDate, CONVERT(datetime2, EndDate) AS EndDate FROM core.AcademicYear ORDER BY IsCurrent DESC, StartDate DESC;",
                transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
                ?? throw new ArgumentException("No academic year is set up.");
            // A null list counts as empty. IDs of zero or less and duplicates are dropped, so [4,
            // 4, 9, -1] gives [4, 9], and the method returns 2.
            var subjectIds = (request.SubjectIds ?? []).Where(id => id > 0).Distinct().ToArray();
            // Deletes the teacher's rows for this section in the year, plus any teacher's rows for
            // the listed subjects in this section. Grade-wide rows (SectionID NULL) do not match
            // SectionID = @SectionId and stay. Dapper expands IN @SubjectIds into a list. An empty
            // list matches nothing, so only the teacher's own rows go and the method returns 0.
            await connection.ExecuteAsync(new CommandDefinition("""
DELETE FROM academic.SubjectTeacherAssignment
WHERE AcademicYearID = @AcademicYearId AND CampusID = @CampusId AND SectionID = @SectionId
  AND (StaffID = @StaffId OR SubjectID IN @SubjectIds);
""", new { year.AcademicYearId, request.CampusId, request.SectionId, request.StaffId, SubjectIds = subjectIds }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // Each new row runs from the start to the end of the academic year.
            var rows = subjectIds.Select(subjectId => new AllocationInsertRow(year.AcademicYearId, request.CampusId, gradeLevelId, request.SectionId, subjectId, request.StaffId, year.StartDate, year.EndDate)).ToArray();
            await InsertAllocationsAsync(connection, transaction, rows, cancellationToken).ConfigureAwait(false);
            transaction.Commit();
            return rows.Length;
        }
        catch
        {
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// An empty list skips the round trip. Otherwise Dapper runs the INSERT once per row inside the
    /// caller's transaction and returns the total of affected rows.
    /// </summary>
    private static Task<int> InsertAllocationsAsync(IDbConnection connection, IDbTransaction transaction, IReadOnlyCollection<AllocationInsertRow> rows, CancellationToken cancellationToken)
    {
        return rows.Count == 0
            ? Task.FromResult(0)
            : connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO academic.SubjectTeacherAssignment (AcademicYearID, CampusID, GradeLevelID, SectionID, SubjectID, StaffID, FromDate, ToDate)
VALUES (@AcademicYearId, @CampusId, @GradeLevelId, @SectionId, @SubjectId, @StaffId, @FromDate, @ToDate);
""", rows, transaction, cancellationToken: cancellationToken));
    }
}
