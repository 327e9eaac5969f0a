/*
 * Defines the page's catalog of timetable reports as static data: one header array per row shape
 * and one read-only list of report definitions, each built through the helper R. Each definition
 * combines a key, display text, a category heading, an icon name and a Projection with the headers
 * to show, the filter parameters it accepts as a ParameterKind bit set and a flag for showing a
 * total. Some definitions also carry a required parameter and a default threshold. The arrays and
 * the list are static, so every instance of the page reads the same entries, built once per type.
 * The column arrays must be initialized before Reports, because Reports reads them while it is
 * built.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

public partial class TimetableReports : ComponentBase
{
    /// <summary>
    /// Headers for the Detail projection, which gives one row per timetable slot. This array is
    /// shared by most operational, flow and coverage entries below, and also by the practical-room
    /// entry. Those entries differ only in key, texts, filters and required parameter. Any change
    /// here alters all of those reports at once.
    /// </summary>
    private static readonly string[] DetailColumns = ["Grade", "Section", "Day", "Period", "Start", "End", "Subject", "Teacher", "Room", "State"];
    /// <summary>
    /// Headers shared by timetable-register, incomplete, unpublished and section-completeness, all
    /// on Projection.Timetable. The unpublished entry is the only one of these four without the
    /// Publication filter.
    /// </summary>
    private static readonly string[] TimetableColumns = ["Timetable", "Academic Year", "Campus", "Grade", "Section", "State", "Slots", "Assigned", "Complete %"];
    /// <summary>
    /// Headers used only by teacher-load, the one entry on Projection.Teacher. Its Threshold
    /// parameter is passed with no explicit default in the entry.
    /// </summary>
    private static readonly string[] TeacherColumns = ["Staff Code", "Teacher", "Designation", "Subjects", "Sections", "Days", "Periods", "Hours"];
    /// <summary>
    /// Shared by teacher-day-balance and teacher-concentration, both on Projection.TeacherDay with
    /// the same filter set. In the calls, the two differ only in texts, icon and the trailing
    /// numeric value 4 that teacher-concentration passes.
    /// </summary>
    private static readonly string[] TeacherDayColumns = ["Teacher", "Day", "Periods", "First Period", "Last Period", "Subjects", "Hours"];
    /// <summary>
    /// Used only by designation-load. That entry accepts Day and Threshold filters but no Teacher
    /// filter.
    /// </summary>
    private static readonly string[] DesignationColumns = ["Designation", "Teachers", "Subjects", "Sections", "Periods", "Hours"];
    /// <summary>
    /// Used only by room-occupancy on Projection.Room. The Utilization % header sits next to the
    /// count columns.
    /// </summary>
    private static readonly string[] RoomColumns = ["Room", "Days", "Sections", "Subjects", "Periods", "Hours", "Utilization %"];
    /// <summary>
    /// Shared by subject-allocation and subject-balance, both on Projection.Subject. Of the two,
    /// only subject-balance also accepts the Section filter.
    /// </summary>
    private static readonly string[] SubjectColumns = ["Code", "Subject", "Type", "Grades", "Sections", "Teachers", "Periods", "Hours", "Share %"];
    /// <summary>
    /// Used only by section-subject-coverage. Its filter set has no Day parameter even though Days
    /// is one of the columns.
    /// </summary>
    private static readonly string[] SectionSubjectColumns = ["Grade", "Section", "Subject", "Teachers", "Days", "Periods", "Hours"];
    /// <summary>
    /// Used only by period-utilization. That entry accepts both Day and Period filters.
    /// </summary>
    private static readonly string[] PeriodColumns = ["Period", "Time Band", "Sections", "Teachers", "Allocated Slots", "Utilization %"];
    /// <summary>
    /// Used only by day-utilization. That entry does not accept the Day filter, because the rows
    /// are already broken down by day.
    /// </summary>
    private static readonly string[] DayColumns = ["Day", "Sections", "Teachers", "Subjects", "Periods", "Hours", "Density %"];
    /// <summary>
    /// Used only by grade-density, whose Avg. Periods column follows the total Periods and Hours
    /// columns.
    /// </summary>
    private static readonly string[] GradeColumns = ["Grade", "Sections", "Timetables", "Subjects", "Teachers", "Periods", "Hours", "Avg. Periods"];
    /// <summary>
    /// Used only by publication-analysis. Its rows are keyed by State, so that entry offers no
    /// Publication filter.
    /// </summary>
    private static readonly string[] PublicationColumns = ["State", "Timetables", "Sections", "Slots", "Assigned", "Complete %"];
    /// <summary>
    /// One header set for teacher-conflict, room-conflict and section-conflict, even though each of
    /// them uses its own Projection value.
    /// </summary>
    private static readonly string[] ConflictColumns = ["Resource", "Day", "Period", "Time", "Sections", "Teachers", "Rooms", "Bookings"];
    /// <summary>
    /// Used only by time-overlap. Each row names a teacher and day and pairs a first slot and class
    /// with the slot and class that overlap it.
    /// </summary>
    private static readonly string[] OverlapColumns = ["Teacher", "Day", "First Slot", "First Class", "Overlapping Slot", "Overlapping Class"];
    /// <summary>
    /// Used only by teacher-movement, which pairs a From period, room and class with a To period,
    /// room and class.
    /// </summary>
    private static readonly string[] MovementColumns = ["Teacher", "Day", "From Period", "From Room", "From Class", "To Period", "To Room", "To Class"];
    /// <summary>
    /// Used only by room-transition, which adds a Gap Minutes column between successive classes in
    /// a room.
    /// </summary>
    private static readonly string[] RoomTransitionColumns = ["Room", "Day", "From Period", "From Class", "To Period", "To Class", "Gap Minutes"];
    /// <summary>
    /// Used only by consecutive-teaching, with From/To period and class columns and a Span Hours
    /// column.
    /// </summary>
    private static readonly string[] ConsecutiveColumns = ["Teacher", "Day", "From Period", "To Period", "From Class", "To Class", "Span Hours"];

    /// <summary>
    /// Static field initializers run in the order they appear within this file, so the column
    /// arrays above are already set when these R calls read them. Moving this field above them
    /// would hand null column arrays to R. Every entry includes ParameterKind.Year and
    /// ParameterKind.Campus. The rest of each filter set is combined with bitwise OR, so each
    /// report's allowed filters are just the flags named in its call. Entries that share a category
    /// are listed next to each other. In every entry, a given Projection is always paired with the
    /// same column array. The optional trailing true passes the total flag. Five entries set
    /// required: daily-class, weekly-class and class-day-flow need a Section, teacher-daily needs a
    /// Teacher and room-daily needs a Room. The teacher-concentration entry is the only one that
    /// passes a number, 4, after RequiredParameter.None.
    /// </summary>
    private static readonly IReadOnlyList<ReportDefinition> Reports =
    [
        R("timetable-register", "Timetable Register", "Operational reports", "Complete register of timetable structures, publication state, and assignment completeness.", "Use campus, grade, section, and publication filters to audit timetable setup.", "bi-journal-text", Projection.Timetable, TimetableColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Publication, true),
        R("daily-class", "Daily Class Schedule", "Operational reports", "Period-wise daily schedule for a selected class section.", "Select a grade and section; optionally choose one day.", "bi-calendar-day", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Subject, required: RequiredParameter.Section),
        R("weekly-class", "Weekly Class Timetable", "Operational reports", "Full weekly schedule for a selected class section.", "Select a grade and section to produce the classroom timetable copy.", "bi-calendar-week", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Subject, required: RequiredParameter.Section),
        R("teacher-daily", "Teacher Daily Schedule", "Operational reports", "Daily teaching assignments, classes, subjects, rooms, and period times for one teacher.", "Select a teacher and optionally narrow to one working day.", "bi-person-video3", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Day | ParameterKind.Teacher | ParameterKind.Subject, required: RequiredParameter.Teacher),
        R("room-daily", "Room Daily Schedule", "Operational reports", "Classes occupying a selected room by day and period.", "Select a room from existing timetable allocations.", "bi-door-open", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Day | ParameterKind.Room, required: RequiredParameter.Room),
        R("period-allocation", "Period-wise Allocation", "Operational reports", "All classes, teachers, subjects, and rooms assigned to each period.", "Choose a day or period to focus the operational view.", "bi-grid-3x3", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Teacher | ParameterKind.Subject | ParameterKind.Room | ParameterKind.Period | ParameterKind.Publication),
        R("published", "Published Timetable Schedule", "Operational reports", "Published timetable slots ready for staff, student, and parent use.", "Use this as the authoritative released schedule.", "bi-calendar2-check", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Teacher | ParameterKind.Subject | ParameterKind.Room | ParameterKind.Period | ParameterKind.Publication),
        R("class-day-flow", "Class Day Flow Report", "Flow reports", "Chronological movement of a class through subjects, teachers, and rooms.", "Select a section and day to inspect the complete learning flow.", "bi-arrow-right-square", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day, required: RequiredParameter.Section),
        R("teacher-movement", "Teacher Movement Flow", "Flow reports", "Room and class transitions between a teacher's successive periods.", "Use teacher and day LOVs to review movement pressure.", "bi-signpost-split", Projection.TeacherMovement, MovementColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Day | ParameterKind.Teacher),
        R("room-transition", "Room Transition Flow", "Flow reports", "Successive classes using each room and the turnover gap between them.", "Select a room or day to review room changeover flow.", "bi-arrow-left-right", Projection.RoomTransition, RoomTransitionColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Day | ParameterKind.Room),
        R("subject-learning-flow", "Subject Learning Flow", "Flow reports", "Chronological placement of a subject across classes and periods.", "Select a subject to trace its weekly schedule flow.", "bi-diagram-2", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Subject),
        R("consecutive-teaching", "Consecutive Teaching Flow", "Flow reports", "Back-to-back teaching transitions that may affect teacher workload.", "Select a teacher or day to inspect successive period transitions.", "bi-link-45deg", Projection.Consecutive, ConsecutiveColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Day | ParameterKind.Teacher),
        R("teacher-conflict", "Teacher Double-Booking", "Conflict controls", "Teachers assigned to multiple classes in the same day and period.", "A zero-row result confirms no exact teacher collision for the selected scope.", "bi-exclamation-triangle", Projection.TeacherConflict, ConflictColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Teacher),
        R("room-conflict", "Room Double-Booking", "Conflict controls", "Rooms assigned to multiple classes in the same day and period.", "Select a room to investigate a reported collision.", "bi-exclamation-octagon", Projection.RoomConflict, ConflictColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Room),
        R("section-conflict", "Section Period Collision", "Conflict controls", "Sections represented by multiple timetable structures in the same period.", "Use publication state to distinguish draft overlap from released conflicts.", "bi-intersect", Projection.SectionConflict, ConflictColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Publication),
        R("time-overlap", "Teacher Time Overlap Analysis", "Conflict controls", "Teacher allocations whose actual start and end times overlap across classes.", "This catches overlaps even when period numbers differ.", "bi-clock-history", Projection.TimeOverlap, OverlapColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Day | ParameterKind.Teacher),
        R("invalid-duration", "Invalid Slot Duration", "Conflict controls", "Slots where end time is not later than start time.", "Run after timetable generation or bulk edits as a structural validation.", "bi-clock-fill", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section),
        R("unassigned", "Unassigned Timetable Slots", "Coverage controls", "Slots missing either subject or resolved teacher allocation.", "Resolve these before publishing a timetable.", "bi-calendar2-x", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Teacher | ParameterKind.Subject | ParameterKind.Room | ParameterKind.Period | ParameterKind.Publication),
        R("missing-subject", "Missing Subject Assignments", "Coverage controls", "Timetable slots without a subject assignment.", "Use grade and section filters to route setup corrections.", "bi-bookmark-x", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day),
        R("missing-teacher", "Missing Teacher Assignments", "Coverage controls", "Subject slots without a direct or active teacher allocation.", "Review teacher-to-subject allocation when rows are returned.", "bi-person-x", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Subject),
        R("missing-room", "Missing Room Assignments", "Coverage controls", "Allocated teaching slots without a room value.", "Use this before printing room schedules.", "bi-house-x", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day),
        R("incomplete", "Incomplete Timetables", "Coverage controls", "Timetable structures containing one or more unassigned subject or teacher slots.", "Shows structure-level completeness for corrective action.", "bi-clipboard-x", Projection.Timetable, TimetableColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Publication, true),
        R("unpublished", "Draft and Unpublished Timetables", "Coverage controls", "Timetable structures not yet published for portal visibility.", "Review assignment completeness before release.", "bi-eye-slash", Projection.Timetable, TimetableColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section, true),
        R("teacher-load", "Teacher Teaching Load", "Workload reports", "Periods and teaching hours by teacher across subjects and sections.", "Change the minimum-period threshold to isolate heavy or light loads.", "bi-bar-chart-steps", Projection.Teacher, TeacherColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Teacher | ParameterKind.Subject | ParameterKind.Threshold, true),
        R("teacher-day-balance", "Teacher Daily Load Balance", "Workload reports", "Daily period span and subject mix for each teacher.", "Compare days to identify uneven workload distribution.", "bi-calendar2-range", Projection.TeacherDay, TeacherDayColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Teacher | ParameterKind.Threshold, true),
        R("teacher-concentration", "Teacher Load Concentration", "Workload reports", "Teachers with concentrated teaching periods in the selected day or scope.", "Raise the threshold to identify high-concentration schedules.", "bi-graph-up-arrow", Projection.TeacherDay, TeacherDayColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Teacher | ParameterKind.Threshold, true, RequiredParameter.None, 4),
        R("designation-load", "Designation Workload Summary", "Workload reports", "Teaching periods and hours grouped by staff designation.", "Use this to compare workload across academic staff groups.", "bi-person-workspace", Projection.Designation, DesignationColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Threshold, true),
        R("room-occupancy", "Room Occupancy Report", "Resource and subject reports", "Room usage by days, sections, subjects, periods, and hours.", "Use room and day LOVs to inspect a specific resource.", "bi-building", Projection.Room, RoomColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Room | ParameterKind.Threshold, true),
        R("practical-room", "Practical and Lab Allocation", "Resource and subject reports", "Practical subjects with their assigned teachers, classes, and rooms.", "Subject setup supplies the practical flag; room names come from timetable slots.", "bi-beaker", Projection.Detail, DetailColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Subject | ParameterKind.Room),
        R("subject-allocation", "Subject Allocation Summary", "Resource and subject reports", "Subject distribution across grades, sections, teachers, periods, and hours.", "Select a subject or grade for curriculum allocation analysis.", "bi-layers", Projection.Subject, SubjectColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Subject | ParameterKind.Threshold, true),
        R("section-subject-coverage", "Section Subject Coverage", "Resource and subject reports", "Subjects scheduled per section with teacher, day, period, and hour coverage.", "Use grade and section LOVs to audit curriculum breadth.", "bi-bookshelf", Projection.SectionSubject, SectionSubjectColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Subject, true),
        R("period-utilization", "Period Utilization Analysis", "Analysis reports", "Allocated slots and utilization percentage by period number.", "Use a day filter to compare period demand within the week.", "bi-bar-chart", Projection.Period, PeriodColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Period | ParameterKind.Publication, true),
        R("day-utilization", "Day Utilization Analysis", "Analysis reports", "Schedule density, teaching hours, and resource coverage by weekday.", "Use grade or publication filters to compare schedule density.", "bi-calendar3", Projection.Day, DayColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Publication, true),
        R("grade-density", "Grade Schedule Density", "Analysis reports", "Average periods and teaching hours across timetable structures by grade.", "Compare grades to identify under- or over-scheduled levels.", "bi-mortarboard", Projection.Grade, GradeColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Day | ParameterKind.Publication, true),
        R("section-completeness", "Section Timetable Completeness", "Analysis reports", "Assigned-slot completeness percentage for every section timetable.", "Rows below 100% require subject or teacher allocation review.", "bi-check2-square", Projection.Timetable, TimetableColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Publication, true),
        R("subject-balance", "Subject Distribution Analysis", "Analysis reports", "Relative period share and breadth of each subject across the selected scope.", "Use this to compare curriculum balance between grades or sections.", "bi-pie-chart", Projection.Subject, SubjectColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade | ParameterKind.Section | ParameterKind.Day | ParameterKind.Subject | ParameterKind.Threshold, true),
        R("publication-analysis", "Timetable Publication Analysis", "Analysis reports", "Published versus draft timetable structures, slots, and completion percentage.", "Use campus and academic year to monitor release readiness.", "bi-broadcast", Projection.Publication, PublicationColumns, ParameterKind.Year | ParameterKind.Campus | ParameterKind.Grade, true)
    ];

    /// <summary>
    /// Immutable positional record describing one catalog entry; as a record it compares by value
    /// across all twelve members. Because most R calls pass fewer than twelve arguments, R itself
    /// supplies the ShowTotal, Required and DefaultThreshold values for entries that leave them
    /// out. Parameters is a ParameterKind bit set, so a filter applies to a report exactly when its
    /// flag is set. Columns is declared as IReadOnlyCollection&lt;string&gt;, and the entries above
    /// pass the shared static arrays into it.
    /// </summary>
    private sealed record ReportDefinition(
        string Key,
        string Name,
        string Category,
        string Description,
        string Hint,
        string Icon,
        Projection Projection,
        IReadOnlyCollection<string> Columns,
        ParameterKind Parameters,
        bool ShowTotal,
        RequiredParameter Required,
        decimal DefaultThreshold);
}
