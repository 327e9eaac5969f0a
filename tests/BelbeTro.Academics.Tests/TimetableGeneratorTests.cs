/*
 * Tests for the timetable planner and free-period helpers, called as statics on AcademicRepository
 * with no database. PlanAutoGenerate takes a campus id, a year, sections, section subjects,
 * teachers, existing allocations and slots, and returns allocations, slot updates and warnings.
 */
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Infrastructure;
using static BelbeTro.Academics.Infrastructure.AcademicRepository;

namespace BelbeTro.Academics.Tests;

public class TimetableGeneratorTests
{
    private static readonly YearRow Year = new(3, "2026", new DateTime(2026, 4, 1), new DateTime(2027, 3, 31));
    private static readonly SectionRow Section = new(10, 2, "Grade 2", "A", null, null);
    private static readonly SectionSubjectRow Maths = new(10, 100, "Maths");
    private static readonly SectionSubjectRow English = new(10, 200, "English");

    /// <summary>
    /// Builds an unfilled slot in section 10 whose hours follow the period: period 1 runs
    /// 08:00–09:00 and period 2 runs 09:00–10:00.
    /// </summary>
    private static AutoGenerateSlotRow Empty(long slotId, int day, int period) =>
        new(slotId, 10, day, period, TimeSpan.FromHours(7 + period), TimeSpan.FromHours(8 + period), null, null);

    [Fact]
    public void Generator_allocates_specialists_and_deals_periods_out_in_turn()
    {
        var teachers = new[] { new TeacherRow(1, "Ayesha", 100, ""), new TeacherRow(2, "Bilal", 200, "") };
        var slots = new[] { Empty(1, 1, 1), Empty(2, 1, 2), Empty(3, 2, 1), Empty(4, 2, 2) };

        // The third TeacherRow field matches subject ids, so Maths (100) goes to Ayesha and
        // English (200) to Bilal. The four slots, day 1 periods 1–2 then day 2, alternate Maths,
        // English, Maths, English.
        var plan = PlanAutoGenerate(5, Year, [Section], [Maths, English], teachers, [], slots, fillTimetableSlots: true);

        Assert.Equal([(100L, 1L), (200L, 2L)], plan.Allocations.Select(row => (row.SubjectId, row.StaffId)));
        Assert.All(plan.Allocations, row => Assert.Equal((3L, 5L, 10L, Year.StartDate), (row.AcademicYearId, row.CampusId, row.SectionId, row.FromDate)));
        Assert.Equal([100L, 200L, 100L, 200L], plan.SlotUpdates.Select(update => update.SubjectId));
        Assert.Empty(plan.Warnings);
    }

    [Fact]
    public void Generator_keeps_existing_teachers_avoids_clashes_and_availability_and_warns_on_gaps()
    {
        // Ayesha already teaches Maths grade-wide and is busy in period 1 elsewhere; Bilal only
        // works mornings until 09:00; Science has no teacher.
        var teachers = new[] { new TeacherRow(1, "Ayesha", null, ""), new TeacherRow(2, "Bilal", 200, "07:00 AM - 09:00 AM") };
        var existing = new[] { new ExistingAllocationRow(1, 2, null, 100) };
        var busy = new AutoGenerateSlotRow(99, 11, 1, 1, TimeSpan.FromHours(8), TimeSpan.FromHours(9), 100, 1);
        var slots = new[] { Empty(1, 1, 1), Empty(2, 1, 2), busy };

        // Expected trace: Maths stays with Ayesha through the existing allocation, so only English
        // is newly allocated. Slot 1 (08:00–09:00) takes English because Ayesha is busy then in
        // section 11. Slot 2 (09:00–10:00) is past Bilal's hours, so it takes Maths with Ayesha.
        // Science gets a warning.
        var plan = PlanAutoGenerate(5, Year, [Section], [Maths, English, new SectionSubjectRow(10, 300, "Science")], teachers, existing, slots, fillTimetableSlots: true);

        Assert.Equal([(200L, 2L)], plan.Allocations.Select(row => (row.SubjectId, row.StaffId)));
        Assert.Equal([new SlotUpdateRow(1, 200, 2), new SlotUpdateRow(2, 100, 1)], plan.SlotUpdates);
        Assert.Contains(plan.Warnings, warning => warning.Title == "No teacher for Science");
    }

    [Fact]
    public void Free_period_candidates_rank_specialists_before_section_and_subject_teachers()
    {
        var gap = new FreePeriodSectionGapResponse(1, 1, 10, 2, "Grade 2", "A", 1, "Monday", 3, "10:00", "10:45", 100, "Maths", "");
        FreePeriodTeacherResponse Teacher(long? primarySubjectId) => new(1, "T", primarySubjectId, "Maths", [], []);

        // Priority 1 goes to a teacher whose primary subject is the gap's subject 100. Priority 2
        // goes to one already paired with 100 in the gap's section 10, and priority 3 to one
        // paired with 100 in section 11. A pairing with another subject leaves the category
        // "Available".
        Assert.Equal(1, ClassifyTeacherForGap(gap, Teacher(100), []).Priority);
        Assert.Equal(2, ClassifyTeacherForGap(gap, Teacher(null), [(100, 10)]).Priority);
        Assert.Equal(3, ClassifyTeacherForGap(gap, Teacher(null), [(100, 11)]).Priority);
        Assert.Equal("Available", ClassifyTeacherForGap(gap, Teacher(null), [(200, 10)]).Category);
        Assert.Equal("MATH", AbbreviateSubject("MATH-101", "Mathematics"));
    }
}
