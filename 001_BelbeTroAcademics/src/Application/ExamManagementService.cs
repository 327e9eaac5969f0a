/*
 * Exposes exam management operations by forwarding each call, with its arguments unchanged, to the
 * repository captured by the primary constructor. The operations cover halls, schedules and
 * datesheets, mark entry and locking, result approval, admit cards and subject eligibility,
 * seating plans, report cards and analytics. No member checks, transforms or caches anything. The
 * caller id and the isSuperAdmin, isAdmin or canReviewAll flags are only passed along. Nothing
 * here enforces an order between workflow steps such as saving, locking and approving marks. The
 * class holds no state besides the repository.
 */
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Infrastructure;

namespace BelbeTro.Academics.Application;

/// <summary>
/// The primary-constructor parameter is captured and used by every member. It is not null-checked,
/// so a null repository only shows up when a method is first called.
/// </summary>
public sealed class ExamManagementService(IExamManagementRepository repository) : IExamManagementService
{
    public Task<ExamDashboardResponse> GetDashboardAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken) =>
        repository.GetDashboardAsync(userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Both the exam term and the campus are optional. A null for either goes to the repository
    /// unchanged.
    /// </summary>
    public Task<ExamReportSnapshotResponse> GetReportSnapshotAsync(long? examTermId, long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken) =>
        repository.GetReportSnapshotAsync(examTermId, campusId, userId, isSuperAdmin, cancellationToken);

    public Task<IReadOnlyCollection<ExamHallResponse>> GetHallsAsync(long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken) =>
        repository.GetHallsAsync(campusId, userId, isSuperAdmin, cancellationToken);

    public Task<AcademicEntityCreatedResponse> CreateHallAsync(SaveExamHallRequest request, CancellationToken cancellationToken) =>
        repository.CreateHallAsync(request, cancellationToken);

    public Task<AcademicEntityCreatedResponse> UpdateHallAsync(long examHallId, SaveExamHallRequest request, CancellationToken cancellationToken) =>
        repository.UpdateHallAsync(examHallId, request, cancellationToken);

    /// <summary>
    /// Deletes and workflow actions return ExamWorkflowResponse, while creates and updates return
    /// AcademicEntityCreatedResponse; both come straight from the repository.
    /// </summary>
    public Task<ExamWorkflowResponse> DeleteHallAsync(long examHallId, CancellationToken cancellationToken) =>
        repository.DeleteHallAsync(examHallId, cancellationToken);

    public Task<IReadOnlyCollection<ExamScheduleResponse>> GetScheduleAsync(long? examTermId, long? campusId, long? gradeLevelId, long? sectionId, long userId, bool isSuperAdmin, CancellationToken cancellationToken) =>
        repository.GetScheduleAsync(examTermId, campusId, gradeLevelId, sectionId, userId, isSuperAdmin, cancellationToken);

    public Task<AcademicEntityCreatedResponse> CreateScheduleAsync(CreateExamScheduleRequest request, CancellationToken cancellationToken) =>
        repository.CreateScheduleAsync(request, cancellationToken);

    public Task<AcademicEntityCreatedResponse> UpdateScheduleAsync(long examId, CreateExamScheduleRequest request, CancellationToken cancellationToken) =>
        repository.UpdateScheduleAsync(examId, request, cancellationToken);

    /// <summary>
    /// Preview and generate take the same request type. Nothing from a preview is kept here, so
    /// generating rebuilds the datesheet from the request passed to that call.
    /// </summary>
    public Task<IntelligentDatesheetResponse> PreviewIntelligentDatesheetAsync(IntelligentDatesheetRequest request, CancellationToken cancellationToken) =>
        repository.PreviewIntelligentDatesheetAsync(request, cancellationToken);

    public Task<ExamWorkflowResponse> GenerateIntelligentDatesheetAsync(IntelligentDatesheetRequest request, CancellationToken cancellationToken) =>
        repository.GenerateIntelligentDatesheetAsync(request, cancellationToken);

    /// <summary>
    /// Publishing and deleting the draft both take a DatesheetScopeRequest, so one scope object can
    /// drive either action.
    /// </summary>
    public Task<ExamWorkflowResponse> PublishDatesheetAsync(DatesheetScopeRequest request, CancellationToken cancellationToken) =>
        repository.PublishDatesheetAsync(request, cancellationToken);

    public Task<ExamWorkflowResponse> DeleteDraftDatesheetAsync(DatesheetScopeRequest request, CancellationToken cancellationToken) =>
        repository.DeleteDraftDatesheetAsync(request, cancellationToken);

    public Task<AcademicEntityCreatedResponse> SaveSubjectTeacherAssignmentAsync(SaveSubjectTeacherAssignmentRequest request, CancellationToken cancellationToken) =>
        repository.SaveSubjectTeacherAssignmentAsync(request, cancellationToken);

    /// <summary>
    /// These act on a single exam by id and pass no caller identity, unlike the mark-entry methods
    /// below.
    /// </summary>
    public Task<ExamWorkflowResponse> PublishScheduleAsync(long examId, CancellationToken cancellationToken) =>
        repository.PublishScheduleAsync(examId, cancellationToken);

    public Task<ExamWorkflowResponse> DeleteScheduleAsync(long examId, CancellationToken cancellationToken) =>
        repository.DeleteScheduleAsync(examId, cancellationToken);

    public Task<IReadOnlyCollection<ExamScheduleResponse>> GetMarkEntryExamsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken) =>
        repository.GetMarkEntryExamsAsync(userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// The roster takes canReviewAll instead of isSuperAdmin, so a caller can grant full review
    /// without super-admin rights. The flag is passed through unchanged.
    /// </summary>
    public Task<ExamMarkRosterResponse> GetMarkRosterAsync(long examId, long userId, bool canReviewAll, CancellationToken cancellationToken) =>
        repository.GetMarkRosterAsync(examId, userId, canReviewAll, cancellationToken);

    /// <summary>
    /// Saving and locking marks both take the caller id and an isAdmin flag. This layer does not
    /// check whether marks are already locked before saving.
    /// </summary>
    public Task<ExamWorkflowResponse> SaveMarksAsync(SaveExamMarksRequest request, long userId, bool isAdmin, CancellationToken cancellationToken) =>
        repository.SaveMarksAsync(request, userId, isAdmin, cancellationToken);

    public Task<ExamWorkflowResponse> LockMarksAsync(long examId, long userId, bool isAdmin, CancellationToken cancellationToken) =>
        repository.LockMarksAsync(examId, userId, isAdmin, cancellationToken);

    /// <summary>
    /// approvedByStaffId may be null. No caller id or admin flag is passed here, unlike for saving
    /// and locking.
    /// </summary>
    public Task<ExamWorkflowResponse> ApproveResultsAsync(long examId, long? approvedByStaffId, CancellationToken cancellationToken) =>
        repository.ApproveResultsAsync(examId, approvedByStaffId, cancellationToken);

    /// <summary>
    /// Generating admit cards returns eligibility rows, the same type GetEligibilityAsync reads for
    /// a term.
    /// </summary>
    public Task<IReadOnlyCollection<ExamEligibilityResponse>> GenerateAdmitCardsAsync(GenerateAdmitCardsRequest request, CancellationToken cancellationToken) =>
        repository.GenerateAdmitCardsAsync(request, cancellationToken);

    public Task<IReadOnlyCollection<ExamEligibilityResponse>> GetEligibilityAsync(long examTermId, CancellationToken cancellationToken) =>
        repository.GetEligibilityAsync(examTermId, cancellationToken);

    public Task<IReadOnlyCollection<SubjectEligibilityRuleResponse>> GetSubjectEligibilityRulesAsync(long examTermId, long userId, bool isAdmin, CancellationToken cancellationToken) =>
        repository.GetSubjectEligibilityRulesAsync(examTermId, userId, isAdmin, cancellationToken);

    /// <summary>
    /// Subject eligibility rules are set per exam but listed per exam term. Every rule and
    /// student-eligibility call carries the caller id and isAdmin.
    /// </summary>
    public Task<ExamWorkflowResponse> SaveSubjectEligibilityRuleAsync(long examId, SaveSubjectEligibilityRuleRequest request, long userId, bool isAdmin, CancellationToken cancellationToken) =>
        repository.SaveSubjectEligibilityRuleAsync(examId, request, userId, isAdmin, cancellationToken);

    public Task<IReadOnlyCollection<SubjectEligibilityStudentResponse>> GetSubjectEligibilityStudentsAsync(long examId, long userId, bool isAdmin, CancellationToken cancellationToken) =>
        repository.GetSubjectEligibilityStudentsAsync(examId, userId, isAdmin, cancellationToken);

    public Task<ExamWorkflowResponse> UpdateSubjectEligibilityAsync(long examId, long studentId, UpdateSubjectEligibilityRequest request, long userId, bool isAdmin, CancellationToken cancellationToken) =>
        repository.UpdateSubjectEligibilityAsync(examId, studentId, request, userId, isAdmin, cancellationToken);

    /// <summary>
    /// A reissue is keyed by exam term and student, not by exam.
    /// </summary>
    public Task<ExamWorkflowResponse> ReissueAdmitCardAsync(long examTermId, long studentId, long userId, bool isAdmin, CancellationToken cancellationToken) =>
        repository.ReissueAdmitCardAsync(examTermId, studentId, userId, isAdmin, cancellationToken);

    /// <summary>
    /// Generating a seating plan is driven by its request, while reading one is keyed by exam id
    /// only.
    /// </summary>
    public Task<IReadOnlyCollection<ExamSeatResponse>> GenerateSeatingPlanAsync(GenerateSeatingPlanRequest request, CancellationToken cancellationToken) =>
        repository.GenerateSeatingPlanAsync(request, cancellationToken);

    public Task<IReadOnlyCollection<ExamSeatResponse>> GetSeatingPlanAsync(long examId, CancellationToken cancellationToken) =>
        repository.GetSeatingPlanAsync(examId, cancellationToken);

    /// <summary>
    /// Report cards are generated from a request, then published and read per exam term. The
    /// printable variant also takes optional campus, grade and section filters.
    /// </summary>
    public Task<IReadOnlyCollection<ExamReportCardResponse>> GenerateReportCardsAsync(GenerateReportCardsRequest request, CancellationToken cancellationToken) =>
        repository.GenerateReportCardsAsync(request, cancellationToken);

    public Task<ExamWorkflowResponse> PublishReportCardsAsync(long examTermId, CancellationToken cancellationToken) =>
        repository.PublishReportCardsAsync(examTermId, cancellationToken);

    public Task<IReadOnlyCollection<ExamReportCardResponse>> GetReportCardsAsync(long examTermId, CancellationToken cancellationToken) =>
        repository.GetReportCardsAsync(examTermId, cancellationToken);

    public Task<IReadOnlyCollection<PrintableResultCardResponse>> GetPrintableReportCardsAsync(long examTermId, long? campusId, long? gradeLevelId, long? sectionId, CancellationToken cancellationToken) =>
        repository.GetPrintableReportCardsAsync(examTermId, campusId, gradeLevelId, sectionId, cancellationToken);

    /// <summary>
    /// Analytics take only the exam term; no caller id or admin flag is passed, so none reaches the
    /// repository.
    /// </summary>
    public Task<ExamAnalyticsResponse> GetAnalyticsAsync(long examTermId, CancellationToken cancellationToken) =>
        repository.GetAnalyticsAsync(examTermId, cancellationToken);
}
