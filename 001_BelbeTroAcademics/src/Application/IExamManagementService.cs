/*
 * Declares the asynchronous contract for running exams: halls, schedules and datesheets,
 * subject-teacher assignments, mark entry, result approval, admit cards and eligibility, seating
 * plans, report cards and analytics. Publishing, locking, approving and deleting report back
 * through ExamWorkflowResponse, while creates and updates return AcademicEntityCreatedResponse.
 * The caller's identity arrives as a user id with a flag whose name varies by method
 * (isSuperAdmin, isAdmin, canReviewAll). Several term-level reads take no identity at all.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Application;

public interface IExamManagementService
{
    Task<ExamDashboardResponse> GetDashboardAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Both the term and the campus filter are nullable.
    /// </summary>
    Task<ExamReportSnapshotResponse> GetReportSnapshotAsync(
        long? examTermId,
        long? campusId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamHallResponse>> GetHallsAsync(long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateHallAsync(SaveExamHallRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Create and update share SaveExamHallRequest; the update takes the hall id separately.
    /// </summary>
    Task<AcademicEntityCreatedResponse> UpdateHallAsync(long examHallId, SaveExamHallRequest request, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> DeleteHallAsync(long examHallId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamScheduleResponse>> GetScheduleAsync(
        long? examTermId,
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateScheduleAsync(CreateExamScheduleRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Schedules are addressed by exam id here and in the publish and delete calls below.
    /// </summary>
    Task<AcademicEntityCreatedResponse> UpdateScheduleAsync(long examId, CreateExamScheduleRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Preview and generate take the same request, but only the preview returns an
    /// IntelligentDatesheetResponse; generate reports a workflow result.
    /// </summary>
    Task<IntelligentDatesheetResponse> PreviewIntelligentDatesheetAsync(IntelligentDatesheetRequest request, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> GenerateIntelligentDatesheetAsync(IntelligentDatesheetRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Publishing and deleting a draft datesheet share one scope request type.
    /// </summary>
    Task<ExamWorkflowResponse> PublishDatesheetAsync(DatesheetScopeRequest request, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> DeleteDraftDatesheetAsync(DatesheetScopeRequest request, CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> SaveSubjectTeacherAssignmentAsync(SaveSubjectTeacherAssignmentRequest request, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> PublishScheduleAsync(long examId, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> DeleteScheduleAsync(long examId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamScheduleResponse>> GetMarkEntryExamsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// This method's flag is named canReviewAll, while the save and lock calls below take isAdmin.
    /// </summary>
    Task<ExamMarkRosterResponse> GetMarkRosterAsync(long examId, long userId, bool canReviewAll, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> SaveMarksAsync(SaveExamMarksRequest request, long userId, bool isAdmin, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> LockMarksAsync(long examId, long userId, bool isAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Approval takes an optional staff id and neither a user id nor an admin flag.
    /// </summary>
    Task<ExamWorkflowResponse> ApproveResultsAsync(long examId, long? approvedByStaffId, CancellationToken cancellationToken);
    /// <summary>
    /// Admit-card generation returns eligibility records, the same type GetEligibilityAsync returns
    /// for a term.
    /// </summary>
    Task<IReadOnlyCollection<ExamEligibilityResponse>> GenerateAdmitCardsAsync(GenerateAdmitCardsRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamEligibilityResponse>> GetEligibilityAsync(long examTermId, CancellationToken cancellationToken);
    /// <summary>
    /// Rules are listed per exam term, but they are saved per exam id, and student eligibility is
    /// read and updated per exam id too.
    /// </summary>
    Task<IReadOnlyCollection<SubjectEligibilityRuleResponse>> GetSubjectEligibilityRulesAsync(long examTermId, long userId, bool isAdmin, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> SaveSubjectEligibilityRuleAsync(long examId, SaveSubjectEligibilityRuleRequest request, long userId, bool isAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<SubjectEligibilityStudentResponse>> GetSubjectEligibilityStudentsAsync(long examId, long userId, bool isAdmin, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> UpdateSubjectEligibilityAsync(long examId, long studentId, UpdateSubjectEligibilityRequest request, long userId, bool isAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Reissuing targets one student within an exam term and, like the subject-eligibility calls,
    /// passes user id and isAdmin.
    /// </summary>
    Task<ExamWorkflowResponse> ReissueAdmitCardAsync(long examTermId, long studentId, long userId, bool isAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Generating and reading a seating plan both yield ExamSeatResponse collections; the read is
    /// keyed by exam id and takes no caller identity.
    /// </summary>
    Task<IReadOnlyCollection<ExamSeatResponse>> GenerateSeatingPlanAsync(GenerateSeatingPlanRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamSeatResponse>> GetSeatingPlanAsync(long examId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamReportCardResponse>> GenerateReportCardsAsync(GenerateReportCardsRequest request, CancellationToken cancellationToken);
    Task<ExamWorkflowResponse> PublishReportCardsAsync(long examTermId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamReportCardResponse>> GetReportCardsAsync(long examTermId, CancellationToken cancellationToken);
    /// <summary>
    /// The printable cards require a term id, while campus, grade level and section are optional
    /// filters.
    /// </summary>
    Task<IReadOnlyCollection<PrintableResultCardResponse>> GetPrintableReportCardsAsync(
        long examTermId,
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        CancellationToken cancellationToken);
    /// <summary>
    /// Analytics are keyed by exam term only.
    /// </summary>
    Task<ExamAnalyticsResponse> GetAnalyticsAsync(long examTermId, CancellationToken cancellationToken);
}
