/*
 * Groups the academic endpoints of the shared BelbeTroApiClient behind one injected dependency,
 * held in a single readonly field that the constructor sets. Each method is an expression-bodied
 * pass-through that returns the shared client's task without awaiting it, so results and
 * exceptions come straight from that client. No state is kept between calls, and no call needs
 * another to run first.
 */
namespace BelbeTro.Web.Client.Api;

/// <summary>
/// Thin facade over BelbeTroApiClient for exams, timetables, study materials, lesson plans, online
/// assessments and identity cards. Every member forwards its arguments unchanged and in the same
/// order, so defaults beyond those declared here and null handling belong to the shared client.
/// </summary>
public sealed class AcademicsApiClient
{
    /// <summary>
    /// The only state. It is never reassigned after construction, so every call on this facade goes
    /// through the same shared client instance.
    /// </summary>
    private readonly BelbeTroApiClient _api;

    public AcademicsApiClient(BelbeTroApiClient api) => _api = api;

    public Task<IReadOnlyCollection<ExamTermResponse>> GetExamTermsAsync(long? campusId) => _api.GetExamTermsAsync(campusId);

    public Task<ExamOverviewResponse> GetExamOverviewAsync(long? campusId, long? gradeLevelId, long? examTermId) =>
        _api.GetExamOverviewAsync(campusId, gradeLevelId, examTermId);

    public Task<ExamDashboardResponse?> GetExamDashboardAsync() => _api.GetExamDashboardAsync();

    /// <summary>
    /// Both ids default to null and are passed in the declared order, term first and then campus,
    /// so a caller supplying only a campus must name the argument.
    /// </summary>
    public Task<ExamReportSnapshotResponse> GetExamReportSnapshotAsync(long? examTermId = null, long? campusId = null) =>
        _api.GetExamReportSnapshotAsync(examTermId, campusId);

    /// <summary>
    /// All four filters are optional, so a bare call sends four nulls and leaves any filtering to
    /// the shared client.
    /// </summary>
    public Task<IReadOnlyCollection<ExamScheduleResponse>> GetExamScheduleAsync(long? examTermId = null, long? campusId = null, long? gradeLevelId = null, long? sectionId = null) =>
        _api.GetExamScheduleAsync(examTermId, campusId, gradeLevelId, sectionId);

    public Task<ExamMarkRosterResponse> GetExamMarkRosterAsync(long examId) =>
        _api.GetExamMarkRosterAsync(examId);

    /// <summary>
    /// The tuple pairs a nullable response with a message, so callers should check Response for
    /// null rather than assume the save took effect, and can show Message to the user.
    /// </summary>
    public Task<(ExamWorkflowResponse? Response, string Message)> SaveExamMarksWithStatusAsync(long examId, SaveExamMarksRequest request) =>
        _api.SaveExamMarksWithStatusAsync(examId, request);

    public Task<IReadOnlyCollection<ExamReportCardResponse>> GetExamReportCardsAsync(long examTermId) =>
        _api.GetExamReportCardsAsync(examTermId);

    public Task<ExamAnalyticsResponse> GetExamAnalyticsAsync(long examTermId) =>
        _api.GetExamAnalyticsAsync(examTermId);

    /// <summary>
    /// Campus and grade are required values while section may be null, unlike most lookups in this
    /// class, which accept a null campus.
    /// </summary>
    public Task<TimetableResponse> GetTimetableAsync(long campusId, long gradeLevelId, long? sectionId) =>
        _api.GetTimetableAsync(campusId, gradeLevelId, sectionId);

    public Task<IReadOnlyCollection<TimetableReportRowResponse>> GetTimetableReportRowsAsync(long? campusId = null, long? academicYearId = null) =>
        _api.GetTimetableReportRowsAsync(campusId, academicYearId);

    /// <summary>
    /// When take is omitted, 10 is what reaches the shared client, because the argument is always
    /// forwarded explicitly. The other list calls here default to 50 and 80.
    /// </summary>
    public Task<IReadOnlyCollection<StudyMaterialResponse>> GetStudyMaterialsAsync(
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        long? subjectId,
        int take = 10) => _api.GetStudyMaterialsAsync(campusId, gradeLevelId, sectionId, subjectId, take);

    public Task<bool> CreateStudyMaterialAsync(CreateStudyMaterialRequest request) =>
        _api.CreateStudyMaterialAsync(request);

    public Task<IReadOnlyCollection<RecipientGroupResponse>> GetStudyMaterialRecipientGroupsAsync() =>
        _api.GetStudyMaterialRecipientGroupsAsync();

    public Task<LessonPlanDashboardResponse> GetLessonPlannerDashboardAsync() => _api.GetLessonPlannerDashboardAsync();

    /// <summary>
    /// status is a free string and the date range is two independent nullable values. Neither is
    /// checked here, so a fromDate later than toDate passes through unchanged. take defaults to 50.
    /// </summary>
    public Task<IReadOnlyCollection<LessonPlanSummaryResponse>> GetLessonPlansAsync(
        long? campusId,
        long? gradeLevelId,
        long? subjectId,
        string? status,
        DateTime? fromDate,
        DateTime? toDate,
        int take = 50) => _api.GetLessonPlansAsync(campusId, gradeLevelId, subjectId, status, fromDate, toDate, take);

    /// <summary>
    /// The result type is nullable, so callers must handle a null detail as well as a populated
    /// one.
    /// </summary>
    public Task<LessonPlanDetailResponse?> GetLessonPlanAsync(long lessonPlanId) => _api.GetLessonPlanAsync(lessonPlanId);

    public Task<(LessonPlanSaveResponse? Response, string Message)> SaveLessonPlanAsync(SaveLessonPlanRequest request) =>
        _api.SaveLessonPlanAsync(request);

    /// <summary>
    /// A delete reports its outcome as a success flag paired with a message rather than as a
    /// response object.
    /// </summary>
    public Task<(bool Success, string Message)> DeleteLessonPlanAsync(long lessonPlanId) =>
        _api.DeleteLessonPlanAsync(lessonPlanId);

    public Task<IReadOnlyCollection<OnlineAssessmentSummaryResponse>> GetOnlineAssessmentsAsync() =>
        _api.GetOnlineAssessmentsAsync();

    public Task<OnlineAssessmentDetailResponse?> GetOnlineAssessmentAsync(long assessmentId) =>
        _api.GetOnlineAssessmentAsync(assessmentId);

    public Task<(OnlineAssessmentSaveResponse? Response, string Message)> SaveOnlineAssessmentAsync(SaveOnlineAssessmentRequest request) =>
        _api.SaveOnlineAssessmentAsync(request);

    public Task<OnlineAssessmentAnalyticsResponse?> GetOnlineAssessmentAnalyticsAsync() =>
        _api.GetOnlineAssessmentAnalyticsAsync();

    public Task<IReadOnlyCollection<IdentityCardTemplateResponse>> GetIdentityCardTemplatesAsync() =>
        _api.GetIdentityCardTemplatesAsync();

    /// <summary>
    /// search may be null. When take is omitted, 80 is forwarded.
    /// </summary>
    public Task<IReadOnlyCollection<IdentityCardStudentResponse>> GetIdentityCardStudentsAsync(
        long? campusId,
        long? gradeLevelId,
        long? sectionId,
        string? search,
        int take = 80) => _api.GetIdentityCardStudentsAsync(campusId, gradeLevelId, sectionId, search, take);
}
