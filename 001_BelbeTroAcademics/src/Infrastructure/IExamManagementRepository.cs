/*
 * Declares the asynchronous contract for running exams: halls, schedules, datesheets,
 * subject-teacher assignments, mark entry and locking, result approval, admit cards, subject
 * eligibility, seating plans, report cards and analytics. Every member returns a Task and takes a
 * CancellationToken last. Create and update members answer with AcademicEntityCreatedResponse, and
 * most state changes such as publish, delete, lock and approve answer with ExamWorkflowResponse.
 * Reads that depend on who is asking take a userId with isSuperAdmin, isAdmin or canReviewAll.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Infrastructure;

public interface IExamManagementRepository
{
    Task<ExamDashboardResponse> GetDashboardAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// Both filters are nullable, so a snapshot can be asked for across all terms and campuses.
    /// </summary>
    Task<ExamReportSnapshotResponse> GetReportSnapshotAsync(long? examTermId, long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ExamHallResponse>> GetHallsAsync(long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateHallAsync(SaveExamHallRequest request, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> UpdateHallAsync(long examHallId, SaveExamHallRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Deleting a hall answers with a workflow response, while creating and updating it return the
    /// created-entity record.
    /// </summary>
    Task<ExamWorkflowResponse> DeleteHallAsync(long examHallId, CancellationToken cancellationToken);

    /// <summary>
    /// All four scope filters are optional and can be combined.
    /// </summary>
    Task<IReadOnlyCollection<ExamScheduleResponse>> GetScheduleAsync(long? examTermId, long? campusId, long? gradeLevelId, long? sectionId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateScheduleAsync(CreateExamScheduleRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// A schedule is addressed by its exam id, and the create request record is reused for updates.
    /// </summary>
    Task<AcademicEntityCreatedResponse> UpdateScheduleAsync(long examId, CreateExamScheduleRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Preview and generate take the same request. The preview returns the datesheet itself, while
    /// GenerateIntelligentDatesheetAsync returns only a workflow response.
    /// </summary>
    Task<IntelligentDatesheetResponse> PreviewIntelligentDatesheetAsync(IntelligentDatesheetRequest request, CancellationToken cancellationToken);

    Task<ExamWorkflowResponse> GenerateIntelligentDatesheetAsync(IntelligentDatesheetRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Publishing and deleting a draft datesheet share one scope request type.
    /// </summary>
    Task<ExamWorkflowResponse> PublishDatesheetAsync(DatesheetScopeRequest request, CancellationToken cancellationToken);

    Task<ExamWorkflowResponse> DeleteDraftDatesheetAsync(DatesheetScopeRequest request, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> SaveSubjectTeacherAssignmentAsync(SaveSubjectTeacherAssignmentRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// This member and DeleteScheduleAsync act on a single exam by id, with no caller arguments.
    /// </summary>
    Task<ExamWorkflowResponse> PublishScheduleAsync(long examId, CancellationToken cancellationToken);

    Task<ExamWorkflowResponse> DeleteScheduleAsync(long examId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ExamScheduleResponse>> GetMarkEntryExamsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// Access is passed as canReviewAll rather than isSuperAdmin.
    /// </summary>
    Task<ExamMarkRosterResponse> GetMarkRosterAsync(long examId, long userId, bool canReviewAll, CancellationToken cancellationToken);

    /// <summary>
    /// Saving and locking marks both take the caller's id and an isAdmin flag.
    /// </summary>
    Task<ExamWorkflowResponse> SaveMarksAsync(SaveExamMarksRequest request, long userId, bool isAdmin, CancellationToken cancellationToken);

    Task<ExamWorkflowResponse> LockMarksAsync(long examId, long userId, bool isAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// approvedByStaffId is nullable, and no user id is passed.
    /// </summary>
    Task<ExamWorkflowResponse> ApproveResultsAsync(long examId, long? approvedByStaffId, CancellationToken cancellationToken);

    /// <summary>
    /// Admit card generation returns eligibility records, the same type that GetEligibilityAsync
    /// reads per exam term.
    /// </summary>
    Task<IReadOnlyCollection<ExamEligibilityResponse>> GenerateAdmitCardsAsync(GenerateAdmitCardsRequest request, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ExamEligibilityResponse>> GetEligibilityAsync(long examTermId, CancellationToken cancellationToken);

    /// <summary>
    /// Subject eligibility reads and writes all carry the caller's id and isAdmin flag; rules are
    /// listed per exam term but saved per exam.
    /// </summary>
    Task<IReadOnlyCollection<SubjectEligibilityRuleResponse>> GetSubjectEligibilityRulesAsync(long examTermId, long userId, bool isAdmin, CancellationToken cancellationToken);

    Task<ExamWorkflowResponse> SaveSubjectEligibilityRuleAsync(long examId, SaveSubjectEligibilityRuleRequest request, long userId, bool isAdmin, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<SubjectEligibilityStudentResponse>> GetSubjectEligibilityStudentsAsync(long examId, long userId, bool isAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// The target is named by both exam id and student id, with the change in the request.
    /// </summary>
    Task<ExamWorkflowResponse> UpdateSubjectEligibilityAsync(long examId, long studentId, UpdateSubjectEligibilityRequest request, long userId, bool isAdmin, CancellationToken cancellationToken);

    Task<ExamWorkflowResponse> ReissueAdmitCardAsync(long examTermId, long studentId, long userId, bool isAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// Generation takes a request, while reading an existing plan needs only the exam id.
    /// </summary>
    Task<IReadOnlyCollection<ExamSeatResponse>> GenerateSeatingPlanAsync(GenerateSeatingPlanRequest request, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ExamSeatResponse>> GetSeatingPlanAsync(long examId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ExamReportCardResponse>> GenerateReportCardsAsync(GenerateReportCardsRequest request, CancellationToken cancellationToken);

    Task<ExamWorkflowResponse> PublishReportCardsAsync(long examTermId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ExamReportCardResponse>> GetReportCardsAsync(long examTermId, CancellationToken cancellationToken);

    /// <summary>
    /// The exam term is required and the campus, grade level and section filters are optional.
    /// </summary>
    Task<IReadOnlyCollection<PrintableResultCardResponse>> GetPrintableReportCardsAsync(long examTermId, long? campusId, long? gradeLevelId, long? sectionId, CancellationToken cancellationToken);

    /// <summary>
    /// Analytics are keyed by exam term alone, with no caller arguments.
    /// </summary>
    Task<ExamAnalyticsResponse> GetAnalyticsAsync(long examTermId, CancellationToken cancellationToken);
}
