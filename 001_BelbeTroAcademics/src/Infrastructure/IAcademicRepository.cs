/*
 * Declares the asynchronous data contract for academic records: exam terms and exams, grade
 * schemes and scales, marks, timetables and their slots, teacher allocations, campus working days,
 * study materials and issued school documents. Every member returns a Task and takes a
 * CancellationToken as its last argument. Most reads pass the caller's userId and an isSuperAdmin
 * flag along with their filters. Most create, update and delete members take only an id and a
 * request record from BelbeTro.Academics.Contracts.
 */
using BelbeTro.Academics.Contracts;

namespace BelbeTro.Academics.Infrastructure;

public interface IAcademicRepository
{
    /// <summary>
    /// campusId is nullable, so terms can be requested for one campus or without a campus filter.
    /// </summary>
    Task<IReadOnlyCollection<ExamTermResponse>> GetExamTermsAsync(long? campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// All three filters are nullable and can be combined freely, and the answer is a single
    /// overview record rather than a collection.
    /// </summary>
    Task<ExamOverviewResponse> GetExamOverviewAsync(long? campusId, long? gradeLevelId, long? examTermId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// This read and GetExamGradeScalesAsync take no campus or caller arguments, unlike the other
    /// reads here.
    /// </summary>
    Task<IReadOnlyCollection<ExamGradeSchemeResponse>> GetExamGradeSchemesAsync(CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ExamGradeScaleResponse>> GetExamGradeScalesAsync(CancellationToken cancellationToken);

    /// <summary>
    /// campusId and gradeLevelId are required while sectionId is optional, so a timetable is always
    /// addressed by campus and grade level first.
    /// </summary>
    Task<TimetableResponse> GetTimetableAsync(long campusId, long gradeLevelId, long? sectionId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<TimetableReportRowResponse>> GetTimetableReportRowsAsync(long? campusId, long? academicYearId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<TeacherSubjectCrosstabResponse> GetTeacherSubjectCrosstabAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// dayOfWeek is a nullable int, so the crossover can be asked for a single day or with no day
    /// filter.
    /// </summary>
    Task<TeacherPeriodCrossoverResponse> GetTeacherPeriodCrossoverAsync(long campusId, int? dayOfWeek, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<FreePeriodMatchingResponse> GetFreePeriodMatchingAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<CampusWorkingDaysResponse> GetCampusWorkingDaysAsync(long campusId, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// Answers with a bool instead of a response record. Like AutoGenerateTimetableAsync, this
    /// write carries the caller's id and super-admin flag.
    /// </summary>
    Task<bool> SaveCampusWorkingDaysAsync(SaveCampusWorkingDaysRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// Returns an int rather than an entity response, and takes no caller arguments.
    /// </summary>
    Task<int> ReplaceTeacherSubjectAllocationAsync(ReplaceTeacherSubjectAllocationRequest request, CancellationToken cancellationToken);

    Task<AutoGenerateTimetableResponse> AutoGenerateTimetableAsync(AutoGenerateTimetableRequest request, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<StudyMaterialResponse>> GetStudyMaterialsAsync(long? campusId, long? gradeLevelId, long? sectionId, long? subjectId, int take, long userId, bool isSuperAdmin, CancellationToken cancellationToken);

    /// <summary>
    /// Takes a canViewAll flag instead of isSuperAdmin, so the caller chooses which permission lets
    /// a user open any material.
    /// </summary>
    Task<StudyMaterialDocumentResponse> GetStudyMaterialDocumentAsync(long materialId, long userId, bool canViewAll, CancellationToken cancellationToken);

    /// <summary>
    /// Carries the issuing user's id but no admin flag.
    /// </summary>
    Task<SchoolDocumentResponse> IssueSchoolDocumentAsync(IssueSchoolDocumentRequest request, long userId, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateExamTermAsync(CreateExamTermRequest request, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateExamAsync(CreateExamRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Updates reuse the create request record. Term, exam and grade-scale changes answer with
    /// ExamMutationResponse rather than AcademicEntityCreatedResponse.
    /// </summary>
    Task<ExamMutationResponse> UpdateExamTermAsync(long examTermId, CreateExamTermRequest request, CancellationToken cancellationToken);

    Task<ExamMutationResponse> DeleteExamTermAsync(long examTermId, CancellationToken cancellationToken);

    Task<ExamMutationResponse> UpdateExamAsync(long examId, CreateExamRequest request, CancellationToken cancellationToken);

    Task<ExamMutationResponse> DeleteExamAsync(long examId, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateExamGradeSchemeAsync(CreateExamGradeSchemeRequest request, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateExamGradeScaleAsync(CreateExamGradeScaleRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Takes no separate id argument, unlike UpdateExamGradeScaleAsync.
    /// </summary>
    Task<ExamMutationResponse> ReplaceExamGradeScaleAsync(ReplaceExamGradeScaleRequest request, CancellationToken cancellationToken);

    Task<ExamMutationResponse> UpdateExamGradeScaleAsync(long gradeScaleId, CreateExamGradeScaleRequest request, CancellationToken cancellationToken);

    Task<ExamMutationResponse> DeleteExamGradeScaleAsync(long gradeScaleId, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateExamMarkAsync(CreateExamMarkRequest request, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateTimetableAsync(CreateTimetableRequest request, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateTimetableSlotAsync(CreateTimetableSlotRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// The timetable id is passed apart from the request, and the result is an int rather than an
    /// entity response.
    /// </summary>
    Task<int> GenerateTimetableSlotsAsync(long timetableId, GenerateTimetableSlotsRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Although it updates an existing slot, it answers with the same created-entity record that
    /// the create members use.
    /// </summary>
    Task<AcademicEntityCreatedResponse> UpdateTimetableSlotAsync(long slotId, UpdateTimetableSlotRequest request, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> AssignFreePeriodSlotAsync(AssignFreePeriodSlotRequest request, CancellationToken cancellationToken);

    Task<AcademicEntityCreatedResponse> CreateStudyMaterialAsync(CreateStudyMaterialRequest request, long userId, CancellationToken cancellationToken);
}
