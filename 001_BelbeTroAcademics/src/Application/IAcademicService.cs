/*
 * Declares the asynchronous contract for academic records and scheduling: exam terms, exams, grade
 * schemes and scales, marks, timetables and their slots, teacher allocation reports, campus
 * working days, study materials and issued school documents. Most read methods receive the
 * caller's user id and a super-admin flag next to their filters, so an implementation gets the
 * caller's identity to apply any scoping. Most create, update and delete methods take only a
 * request and a token. Update methods reuse the matching create request types, so one request
 * shape serves both paths.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Application;

public interface IAcademicService
{
    /// <summary>
    /// Takes no caller identity or filter and returns a bare string rather than a response DTO.
    /// </summary>
    Task<string> GetModuleStatusAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamTermResponse>> GetExamTermsAsync(long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// All three scope filters are nullable, unlike the timetable and teacher reports below, which
    /// require a campus id.
    /// </summary>
    Task<ExamOverviewResponse> GetExamOverviewAsync(
        long? campusId,
        long? gradeLevelId,
        long? examTermId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    /// <summary>
    /// Grade schemes and scales are read without a user id or admin flag, so the contract gives an
    /// implementation nothing to vary the result by caller.
    /// </summary>
    Task<IReadOnlyCollection<ExamGradeSchemeResponse>> GetExamGradeSchemesAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<ExamGradeScaleResponse>> GetExamGradeScalesAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Campus and grade level are required; only the section is optional.
    /// </summary>
    Task<TimetableResponse> GetTimetableAsync(long campusId, long gradeLevelId, long? sectionId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<TimetableReportRowResponse>> GetTimetableReportRowsAsync(
        long? campusId,
        long? academicYearId,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    Task<TeacherSubjectCrosstabResponse> GetTeacherSubjectCrosstabAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// The day filter is a nullable int; the contract sets no range for it.
    /// </summary>
    Task<TeacherPeriodCrossoverResponse> GetTeacherPeriodCrossoverAsync(long campusId, int? dayOfWeek, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<FreePeriodMatchingResponse> GetFreePeriodMatchingAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<CampusWorkingDaysResponse> GetCampusWorkingDaysAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Reports the outcome as a bool instead of a response DTO.
    /// </summary>
    Task<bool> SaveCampusWorkingDaysAsync(SaveCampusWorkingDaysRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike the neighbouring working-days and auto-generate calls, this replacement takes no user
    /// id or admin flag.
    /// </summary>
    Task<int> ReplaceTeacherSubjectAllocationAsync(ReplaceTeacherSubjectAllocationRequest request, CancellationToken cancellationToken);
    Task<AutoGenerateTimetableResponse> AutoGenerateTimetableAsync(AutoGenerateTimetableRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StudyMaterialResponse>> GetStudyMaterialsAsync(
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        long? subjectId,
        int take,
        long userId,
        bool isSuperAdmin,
        CancellationToken cancellationToken);
    /// <summary>
    /// Passes canViewAll rather than isSuperAdmin, and the nullable result means callers must
    /// handle a null document.
    /// </summary>
    Task<StudyMaterialDocumentResponse?> GetStudyMaterialDocumentAsync(
        long materialId,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken);
    /// <summary>
    /// Issuing passes the caller's user id but no admin flag.
    /// </summary>
    Task<SchoolDocumentResponse> IssueSchoolDocumentAsync(
        IssueSchoolDocumentRequest request,
        long userId,
        CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateExamTermAsync(CreateExamTermRequest request, CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateExamAsync(CreateExamRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Updates and deletes return ExamMutationResponse, while creates return
    /// AcademicEntityCreatedResponse.
    /// </summary>
    Task<ExamMutationResponse> UpdateExamTermAsync(long examTermId, CreateExamTermRequest request, CancellationToken cancellationToken);
    Task<ExamMutationResponse> DeleteExamTermAsync(long examTermId, CancellationToken cancellationToken);
    Task<ExamMutationResponse> UpdateExamAsync(long examId, CreateExamRequest request, CancellationToken cancellationToken);
    Task<ExamMutationResponse> DeleteExamAsync(long examId, CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateExamGradeSchemeAsync(CreateExamGradeSchemeRequest request, CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateExamGradeScaleAsync(CreateExamGradeScaleRequest request, CancellationToken cancellationToken);
    Task<ExamMutationResponse> ReplaceExamGradeScaleAsync(ReplaceExamGradeScaleRequest request, CancellationToken cancellationToken);
    Task<ExamMutationResponse> UpdateExamGradeScaleAsync(long gradeScaleId, CreateExamGradeScaleRequest request, CancellationToken cancellationToken);
    Task<ExamMutationResponse> DeleteExamGradeScaleAsync(long gradeScaleId, CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateExamMarkAsync(CreateExamMarkRequest request, CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateTimetableAsync(CreateTimetableRequest request, CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> CreateTimetableSlotAsync(CreateTimetableSlotRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// The timetable id travels separately from the request, and the result is a plain int rather
    /// than an entity response.
    /// </summary>
    Task<int> GenerateTimetableSlotsAsync(long timetableId, GenerateTimetableSlotsRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Returns the same AcademicEntityCreatedResponse type as the create methods even though it
    /// updates an existing slot.
    /// </summary>
    Task<AcademicEntityCreatedResponse> UpdateTimetableSlotAsync(
        long slotId,
        UpdateTimetableSlotRequest request,
        CancellationToken cancellationToken);
    Task<AcademicEntityCreatedResponse> AssignFreePeriodSlotAsync(AssignFreePeriodSlotRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Of the create methods, only this one also receives the caller's user id.
    /// </summary>
    Task<AcademicEntityCreatedResponse> CreateStudyMaterialAsync(CreateStudyMaterialRequest request, long userId, CancellationToken cancellationToken);
}
