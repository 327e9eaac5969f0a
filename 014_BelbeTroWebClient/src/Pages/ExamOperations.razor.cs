/*
 * Holds the state of the exam management page, with no logic of its own: the route fills Workspace
 * from the last URL segment, and the private fields keep view flags, filter and form ids, editing
 * targets and loaded responses.
 */
using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client.Pages;

[Route("/exams/manage/{Workspace}")]
public partial class ExamOperations : ComponentBase
{
    /// <summary>
    /// The last route segment: schedule, seating, admit-cards, marks or results.
    /// </summary>
    [Parameter] public string Workspace { get; set; } = "schedule";

    private bool initialized;
    private bool showScheduleEditor;
    private bool showHallEditor;
    private bool isBusy;

    private string? statusMessage;

    // Schedule filters and form
    private long scheduleTermId;
    private long scheduleCampusId;
    private long scheduleGradeId;
    private long scheduleSectionId;
    private long scheduleSubjectId;
    private long scheduleTeacherId;

    // Printing filters
    private long datesheetSubjectFilterId;
    private long datesheetTeacherFilterId;
    private bool isDatesheetPrintMode;
    private long printTermId;
    private long printCampusId;

    /// <summary>
    /// Nullable, so having no entry is kept apart from an id of 0, which the plain long ids take by
    /// default.
    /// </summary>
    private long? editingScheduleId;

    // Generation Parameters
    private long generationTermId;
    private long generationCampusId;
    private long generationGradeId;
    private long generationSectionId;
    private IntelligentDatesheetResponse? intelligentPreview;

    // Hall / Seating
    private long hallCampusId;
    private long selectedExamId;
    private long selectedTermId;
    private long seatingTermId;
    private long? editingHallId;
    private string hallLocation = string.Empty;

    /// <summary>
    /// Both responses start as null until a value is assigned.
    /// </summary>
    private ExamMarkRosterResponse? markRoster;
    private ExamAnalyticsResponse? analytics;
}
