/*
 * Runs an automatic timetable pass for one campus in two stages. AutoGenerateTimetableAsync checks
 * campus access and reads the academic year, active teachers, sections and section subjects in one
 * batch. When setup is missing it stops and returns guide items. Otherwise, inside a single
 * transaction, it creates any missing section timetables and slots, then reads the allocations
 * current today and every slot of the campus year. It passes these to PlanAutoGenerate, which
 * works only on the lists it is given. The plan's allocations and slot updates are written before
 * commit, so a failure anywhere also rolls back the timetables and slots created earlier.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// The timetable generator behind the teacher-subject crosstab: it allocates a teacher to every
/// section subject that has none and, when asked, fills the empty periods of each section's
/// timetable.
/// </summary>
public sealed partial class AcademicRepository : DapperRepository, IAcademicRepository
{
    /// <summary>
    /// A subject-teacher assignment valid today for the campus and year. A null SectionId means it
    /// covers the whole grade rather than one section.
    /// </summary>
    internal sealed record ExistingAllocationRow(long StaffId, long GradeLevelId, long? SectionId, long SubjectId);

    /// <summary>
    /// One slot from any section timetable of the campus and year. A slot with neither SubjectId
    /// nor StaffId is an empty period the planner may fill, and any slot with a StaffId marks that
    /// teacher as busy at that time.
    /// </summary>
    internal sealed record AutoGenerateSlotRow(long SlotId, long? SectionId, int DayOfWeek, int PeriodNumber, TimeSpan StartTime, TimeSpan EndTime, long? SubjectId, long? StaffId);

    /// <summary>
    /// The planner's output: allocations to insert, slot fills to apply, and warnings to return
    /// with the response.
    /// </summary>
    internal sealed record AutoGeneratePlan(
        IReadOnlyList<AllocationInsertRow> Allocations,
        IReadOnlyList<SlotUpdateRow> SlotUpdates,
        IReadOnlyList<AutoGenerateGuideItem> Warnings);

    /// <summary>
    /// Maps a section to the timetable reused for it; when a section has several timetables for the
    /// year, the highest id wins.
    /// </summary>
    private sealed record TimetableKeyRow(long SectionId, long TimetableId);

    /// <summary>
    /// Plans the run without touching storage. A section subject keeps the teacher it already has
    /// (the section's own before a grade-wide one); otherwise it goes to the specialist in that
    /// subject, then to a teacher who already teaches it, in each case the one with fewest
    /// allocations. Empty periods of a section are then dealt out over its subjects in turn,
    /// skipping a subject whose teacher is busy at that time or not available then.
    /// </summary>
    internal static AutoGeneratePlan PlanAutoGenerate(
        long campusId,
        YearRow year,
        IReadOnlyList<SectionRow> sections,
        IReadOnlyList<SectionSubjectRow> sectionSubjects,
        IReadOnlyList<TeacherRow> teachers,
        IReadOnlyList<ExistingAllocationRow> existing,
        IReadOnlyList<AutoGenerateSlotRow> slots,
        bool fillTimetableSlots)
    {
        var allocations = new List<AllocationInsertRow>();
        var warnings = new List<AutoGenerateGuideItem>();
        // Each teacher's starting load is the number of current allocations naming them, and it
        // grows as this run allocates, so ties spread the work. Example: two specialists with 2
        // allocations each; the first by name gets the first section (load now 3), and the other
        // gets the next one.
        var load = teachers.ToDictionary(teacher => teacher.StaffId, teacher => existing.Count(row => row.StaffId == teacher.StaffId));
        // Records the teacher found or chosen for each section subject; only pairs present here
        // take part in slot filling later.
        var teacherBySectionSubject = new Dictionary<(long SectionId, long SubjectId), long>();

        foreach (var section in sections)
        {
            var subjects = sectionSubjects.Where(row => row.SectionId == section.SectionId).ToArray();
            // A section with no subjects gets a warning and no allocations, and any empty periods
            // it has are later counted as unfilled.
            if (subjects.Length == 0)
            {
                warnings.Add(CreateGuideItem("No subjects for " + section.GradeName + "-" + section.SectionName,
                    "Link the section to a discipline or give its grade mandatory subjects.", "/master-data/subjects", "Set up subjects"));
                continue;
            }
            foreach (var subject in subjects)
            {
                // A current allocation for this subject and grade applies if it is either
                // section-specific or grade-wide. Ordering by "SectionId is null" puts false
                // first, so the section's own row beats a grade-wide one. Example: rows for
                // section 7 and for the whole grade both match, and section 7's teacher is kept.
                var current = existing
                    .Where(row => row.SubjectId == subject.SubjectId && row.GradeLevelId == section.GradeLevelId && (row.SectionId is null || row.SectionId == section.SectionId))
                    .OrderBy(row => row.SectionId is null)
                    .FirstOrDefault();
                // An existing teacher is reused as it stands: no new allocation is planned and
                // load does not change.
                if (current is not null)
                {
                    teacherBySectionSubject[(section.SectionId, subject.SubjectId)] = current.StaffId;
                    continue;
                }
                // The first choice is a teacher whose primary subject is this one. Only when there
                // is none does it fall back to any teacher already teaching the subject, in stored
                // allocations or in ones planned earlier in this loop. Each tier takes the lowest
                // load, then the first name.
                var chosen = teachers
                    .Where(teacher => teacher.PrimarySubjectId == subject.SubjectId)
                    .OrderBy(teacher => load[teacher.StaffId]).ThenBy(teacher => teacher.TeacherName)
                    .FirstOrDefault()
                    ?? teachers
                    .Where(teacher => existing.Any(row => row.StaffId == teacher.StaffId && row.SubjectId == subject.SubjectId)
                        || allocations.Any(row => row.StaffId == teacher.StaffId && row.SubjectId == subject.SubjectId))
                    .OrderBy(teacher => load[teacher.StaffId]).ThenBy(teacher => teacher.TeacherName)
                    .FirstOrDefault();
                // With no candidate, the pair stays out of teacherBySectionSubject, so this
                // subject is also skipped when filling periods.
                if (chosen is null)
                {
                    warnings.Add(CreateGuideItem("No teacher for " + subject.SubjectName,
                        $"{section.GradeName}-{section.SectionName} has no teacher who teaches {subject.SubjectName}.", "/timetable/teacher-subject-crosstab", "Allocate a teacher"));
                    continue;
                }
                // New allocations are always section-specific and span the academic year's start
                // and end dates.
                allocations.Add(new AllocationInsertRow(year.AcademicYearId, campusId, section.GradeLevelId, section.SectionId, subject.SubjectId, chosen.StaffId, year.StartDate, year.EndDate));
                // Counting the new allocation at once steers later picks, in this section and in
                // others, toward less loaded teachers.
                load[chosen.StaffId]++;
                teacherBySectionSubject[(section.SectionId, subject.SubjectId)] = chosen.StaffId;
            }
        }

        var updates = new List<SlotUpdateRow>();
        // Slot filling is optional; without it the plan carries no slot updates and no
        // unfilled-period warning.
        if (fillTimetableSlots)
        {
            var availability = teachers.ToDictionary(teacher => teacher.StaffId, teacher => teacher.AvailabilityTime);
            // Busy intervals come from every assigned slot of the campus year, across all
            // sections, so a teacher booked in one section blocks the same time in another.
            var busy = slots.Where(slot => slot.StaffId is not null)
                .Select(slot => (StaffId: slot.StaffId!.Value, slot.DayOfWeek, slot.StartTime, slot.EndTime)).ToList();
            var unfilled = 0;
            foreach (var section in sections)
            {
                // Only subjects that ended up with a teacher take part. If there are none, the
                // inner loop never runs and every empty period of the section counts as unfilled.
                var subjects = sectionSubjects.Where(row => row.SectionId == section.SectionId && teacherBySectionSubject.ContainsKey((section.SectionId, row.SubjectId))).ToArray();
                // Round-robin cursor into subjects, reset to the first subject for each section.
                var turn = 0;
                // Only fully empty slots are filled, taken in day-then-period order so the
                // subjects rotate through the week.
                foreach (var slot in slots.Where(slot => slot.SectionId == section.SectionId && slot.SubjectId is null && slot.StaffId is null)
                             .OrderBy(slot => slot.DayOfWeek).ThenBy(slot => slot.PeriodNumber))
                {
                    var placed = false;
                    // Tries each subject at most once per slot, starting at the cursor and
                    // wrapping around.
                    for (var offset = 0; offset < subjects.Length && !placed; offset++)
                    {
                        var subject = subjects[(turn + offset) % subjects.Length];
                        var staffId = teacherBySectionSubject[(section.SectionId, subject.SubjectId)];
                        // Two intervals overlap when each starts before the other ends, so
                        // back-to-back periods such as 09:00-09:40 and 09:40-10:20 on the same day
                        // do not clash.
                        var clash = busy.Any(item => item.StaffId == staffId && item.DayOfWeek == slot.DayOfWeek && item.StartTime < slot.EndTime && item.EndTime > slot.StartTime);
                        // A clash, or a period outside the teacher's availability, moves on to the
                        // next subject. A staff id not among the loaded teachers gets the
                        // dictionary's default availability value.
                        if (clash || !IsWithinAvailability(availability.GetValueOrDefault(staffId), slot.StartTime, slot.EndTime))
                        {
                            continue;
                        }
                        updates.Add(new SlotUpdateRow(slot.SlotId, subject.SubjectId, staffId));
                        // Recording the new booking stops the same teacher being placed at an
                        // overlapping time later in this run, in this section or another.
                        busy.Add((staffId, slot.DayOfWeek, slot.StartTime, slot.EndTime));
                        // The cursor moves to the subject after the one placed, not just one step
                        // on. Example: with subjects [Maths, English, Science] and turn 0, Maths
                        // clashes and English fits at offset 1, so turn becomes (0+1+1)%3 = 2 and
                        // Science is tried first for the next slot.
                        turn = (turn + offset + 1) % subjects.Length;
                        placed = true;
                    }
                    if (!placed)
                    {
                        unfilled++;
                    }
                }
            }
            // A single warning totals the unfilled periods of all sections.
            if (unfilled > 0)
            {
                warnings.Add(CreateGuideItem("Periods left empty", $"{unfilled} period(s) could not be filled without a teacher clash.",
                    "/timetable/teacher-period-crossover", "Review periods"));
            }
        }

        return new AutoGeneratePlan(allocations, updates, warnings);
    }

    public async Task<AutoGenerateTimetableResponse> AutoGenerateTimetableAsync(AutoGenerateTimetableRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The campus lookup also applies the caller's access; a missing or inaccessible campus
        // ends the call before any transaction starts.
        var campus = await GetAccessibleCampusAsync(connection, request.CampusId, userId, isSuperAdmin, cancellationToken).ConfigureAwait(false);
        if (campus is null)
        {
            return CreateFailedResponse("The selected campus was not found.", [CreateGuideItem("Campus not found", "Choose a campus you can manage.", "/master-data/campuses", "Open campuses")]);
        }

        // The batch's result sets must be read in statement order: year, teachers, then the
        // sections and section-subjects statements appended below. The chosen year is the one
        // flagged current, falling back to the latest start date. Teachers are the campus's active
        // staff, with an empty string for unset availability.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT TOP (1) AcademicYearID AS AcademicYearId, YearName, CONVERT(datetime2, StartDate) AS StartDate, CONVERT(datetime2, EndDate) AS EndDate
FROM core.AcademicYear ORDER BY IsCurrent DESC, StartDate DESC;

SELECT st.StaffID AS StaffId, CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) AS TeacherName,
       st.PrimarySubjectID AS PrimarySubjectId, ISNULL(st.AvailabilityTime, N'') AS AvailabilityTime
FROM core.Staff st INNER JOIN core.Person p ON p.PersonID = st.PersonID
WHERE st.CampusID = @CampusId AND st.IsActive = 1
ORDER BY p.FirstName, p.LastName;

""" + CampusSectionsSql + SectionSubjectsSql,
            new { request.CampusId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // TOP (1) yields at most one row, so a campus with no academic year gives null here.
        var year = await grid.ReadSingleOrDefaultAsync<YearRow>().ConfigureAwait(false);
        var teachers = (await grid.ReadAsync<TeacherRow>().ConfigureAwait(false)).ToArray();
        var sections = (await grid.ReadAsync<SectionRow>().ConfigureAwait(false)).ToArray();
        var sectionSubjects = (await grid.ReadAsync<SectionSubjectRow>().ConfigureAwait(false)).ToArray();

        // All missing setup is reported together rather than stopping at the first gap.
        var issues = new List<AutoGenerateGuideItem>();
        if (year is null)
        {
            issues.Add(CreateGuideItem("No academic year", "Create the current academic year first.", "/master-data/academic-years", "Open academic years"));
        }
        if (sections.Length == 0)
        {
            issues.Add(CreateGuideItem("No sections", "Create active sections for this campus.", "/master-data/sections", "Open sections"));
        }
        if (teachers.Length == 0)
        {
            issues.Add(CreateGuideItem("No teachers", "Register active teaching staff for this campus.", "/master-data/staff", "Open staff"));
        }
        // Testing year again lets the code below use it without a further null check.
        if (issues.Count > 0 || year is null)
        {
            return CreateFailedResponse("Timetable generation needs setup first.", issues);
        }

        // Working days given in the request replace the campus's stored ones; a null or empty list
        // falls back to the stored days.
        var workingDays = request.WorkingDays is { Count: > 0 }
            ? ValidWorkingDays(request.WorkingDays)
            : await ReadWorkingDaysAsync(connection, request.CampusId, cancellationToken).ConfigureAwait(false);
        // Periods are only needed to create slots, which happens only when filling; otherwise the
        // list stays empty.
        var periods = request.FillTimetableSlots ? BuildPeriods(request.FirstPeriodStart, request.PeriodCount, request.PeriodDurationMinutes) : [];

        // Everything from here on, including timetable and slot creation, commits or rolls back as
        // one unit.
        using var transaction = connection.BeginTransaction();
        try
        {
            if (request.FillTimetableSlots)
            {
                // Every section gets its own timetable for the year, with a slot for each working
                // day and period.
                var timetables = (await connection.QueryAsync<TimetableKeyRow>(new CommandDefinition(
                    "SELECT SectionID AS SectionId, MAX(TimetableID) AS TimetableId FROM academic.Timetable WHERE CampusID = @CampusId AND AcademicYearID = @AcademicYearId AND SectionID IS NOT NULL GROUP BY SectionID;",
                    new { request.CampusId, year.AcademicYearId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false))
                    .ToDictionary(row => row.SectionId, row => row.TimetableId);
                foreach (var section in sections)
                {
                    // A section without a timetable for the year gets a new unpublished one named
                    // from its grade and section.
                    if (!timetables.TryGetValue(section.SectionId, out var timetableId))
                    {
                        timetableId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO academic.Timetable (AcademicYearID, CampusID, GradeLevelID, SectionID, TimetableName, IsPublished)
OUTPUT INSERTED.TimetableID
VALUES (@AcademicYearId, @CampusId, @GradeLevelId, @SectionId, @TimetableName, 0);
""", new { year.AcademicYearId, request.CampusId, section.GradeLevelId, section.SectionId, TimetableName = $"{section.GradeName} {section.SectionName} Timetable" },
                            transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
                    }
                    // Runs for reused timetables as well as new ones, with the working days and
                    // periods worked out above.
                    await InsertMissingSlotsAsync(connection, transaction, timetableId, workingDays, periods, cancellationToken).ConfigureAwait(false);
                }
            }

            // Allocations are read inside the transaction. Only rows whose FromDate-ToDate range
            // covers today's UTC date count, and a null ToDate is treated as open-ended.
            var existing = (await connection.QueryAsync<ExistingAllocationRow>(new CommandDefinition("""
SELECT StaffID AS StaffId, GradeLevelID AS GradeLevelId, SectionID AS SectionId, SubjectID AS SubjectId
FROM academic.SubjectTeacherAssignment
WHERE CampusID = @CampusId AND AcademicYearID = @AcademicYearId AND CAST(SYSUTCDATETIME() AS date) BETWEEN FromDate AND ISNULL(ToDate, '99991231');
""", new { request.CampusId, year.AcademicYearId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();
            // Slots are read after creation so that new empty slots reach the planner. Every
            // section's slots are read because they are all needed to detect teacher clashes.
            var slots = (await connection.QueryAsync<AutoGenerateSlotRow>(new CommandDefinition("""
SELECT slot.TimetableSlotID AS SlotId, t.SectionID AS SectionId, CAST(slot.DayOfWeek AS int) AS DayOfWeek, slot.PeriodNumber, slot.StartTime, slot.EndTime,
       slot.SubjectID AS SubjectId, slot.StaffID AS StaffId
FROM academic.TimetableSlot slot INNER JOIN academic.Timetable t ON t.TimetableID = slot.TimetableID
WHERE t.CampusID = @CampusId AND t.AcademicYearID = @AcademicYearId;
""", new { request.CampusId, year.AcademicYearId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)).ToArray();

            var plan = PlanAutoGenerate(request.CampusId, year, sections, sectionSubjects, teachers, existing, slots, request.FillTimetableSlots);
            // New allocations go to InsertAllocationsAsync on the same transaction before any slot
            // update.
            await InsertAllocationsAsync(connection, transaction, plan.Allocations, cancellationToken).ConfigureAwait(false);
            if (plan.SlotUpdates.Count > 0)
            {
                // Dapper runs the UPDATE once per planned row. The empty-slot condition leaves
                // alone any slot that was filled after it was read.
                await connection.ExecuteAsync(new CommandDefinition(
                    "UPDATE academic.TimetableSlot SET SubjectID = @SubjectId, StaffID = @StaffId WHERE TimetableSlotID = @SlotId AND SubjectID IS NULL AND StaffID IS NULL;",
                    plan.SlotUpdates, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            transaction.Commit();
            // Counts in the message come from the plan, not from rows the UPDATE changed; plan
            // warnings go in the last field.
            return new AutoGenerateTimetableResponse(true,
                $"{plan.Allocations.Count} teacher allocation(s) and {plan.SlotUpdates.Count} period(s) filled across {sections.Length} section(s).",
                plan.Allocations.Count, plan.SlotUpdates.Count, sections.Length, [], plan.Warnings);
        }
        catch
        {
            // Any failure rolls back allocations, slot updates and newly created timetables and
            // slots, then rethrows.
            transaction.Rollback();
            throw;
        }
    }
}
