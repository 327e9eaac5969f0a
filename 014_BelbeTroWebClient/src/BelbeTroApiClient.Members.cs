/*
 * Wraps the server's api/v1 routes for exams, timetables, study materials, lesson plans, online
 * assessments, attendance, leave, notices, parent engagement, finance, inventory, student
 * administration and master data, with one method per route. Each method builds a relative path,
 * sometimes adding query pairs through BuildUrl, and sends it through SendAsync,
 * SendBackgroundAsync or SendWithStatusAsync. It then branches on IsSuccessStatusCode, which is
 * true only for 200 to 299. On success the payload is read with ReadEnvelopeAsync; on failure the
 * method returns a default, throws, or returns the text from ReadErrorMessageAsync. Write calls
 * report their outcome as a bare bool, a (bool, message) pair or a (payload, message) pair. No
 * fields are read or written here, so each call stands alone apart from the helpers it shares with
 * the rest of the class.
 */
using System.Net.Http.Json;

namespace BelbeTro.Web.Client;

/// <summary>
/// Calls the Api/* facades and pages make that no other piece declares, each against the server
/// route that serves it. A non-nullable single result throws InvalidOperationException with the
/// server's message when the call fails; lists come back empty and nullable results null.
/// </summary>
public sealed partial class BelbeTroApiClient
{
    /// <summary>
    /// A failed status yields null without reading the error body, so a caller cannot tell a server
    /// error from an absent dashboard. The envelope is read only on a 2xx status, so a 404 or 500
    /// never reaches the deserializer.
    /// </summary>
    public async Task<ExamDashboardResponse?> GetExamDashboardAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/exams/dashboard");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<ExamDashboardResponse>(response)
            : null;
    }

    /// <summary>
    /// Both filters are optional and go to BuildUrl as name/value pairs. A non-2xx status and a 2xx
    /// with no payload throw different messages, so the exception text shows which of the two
    /// happened.
    /// </summary>
    public async Task<ExamReportSnapshotResponse> GetExamReportSnapshotAsync(long? examTermId = null, long? campusId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/exams/reports/data", ("examTermId", examTermId), ("campusId", campusId)));
        if (!response.IsSuccessStatusCode)
        {
            // ReadErrorMessageAsync can give null, which is why every throwing method here
            // supplies its own fixed fallback sentence through the coalesce.
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The exam report could not be loaded.");
        }

        return await ReadEnvelopeAsync<ExamReportSnapshotResponse>(response)
               ?? throw new InvalidOperationException("The exam report response was empty.");
    }

    /// <summary>
    /// Four optional filters travel as query pairs. On failure the ternary yields null. The final
    /// coalesce turns that, and also a null envelope, into an empty collection, so the page can
    /// bind the result without a null check.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamScheduleResponse>> GetExamScheduleAsync(long? examTermId = null, long? campusId = null, long? gradeLevelId = null, long? sectionId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/exams/schedule", ("examTermId", examTermId), ("campusId", campusId), ("gradeLevelId", gradeLevelId), ("sectionId", sectionId)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<ExamScheduleResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// The exam id sits in the path. SaveExamMarksWithStatusAsync uses the same path with PUT, so
    /// loading and saving a roster address one server resource.
    /// </summary>
    public async Task<ExamMarkRosterResponse> GetExamMarkRosterAsync(long examId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/exams/{examId}/marks");
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The mark roster could not be loaded.");
        }

        return await ReadEnvelopeAsync<ExamMarkRosterResponse>(response)
               ?? throw new InvalidOperationException("The mark roster response was empty.");
    }

    /// <summary>
    /// Unlike the roster load, this method adds no throw of its own. Its outcome arrives as the
    /// (payload, message) pair produced by SendWithStatusAsync, and the caller must inspect both
    /// parts.
    /// </summary>
    public Task<(ExamWorkflowResponse? Response, string Message)> SaveExamMarksWithStatusAsync(long examId, SaveExamMarksRequest request) =>
        SendWithStatusAsync<ExamWorkflowResponse>(HttpMethod.Put, $"api/v1/exams/{examId}/marks", request);

    /// <summary>
    /// The term id is part of the path rather than a query pair, so every call names a term.
    /// Failure and an empty envelope both end as an empty collection.
    /// </summary>
    public async Task<IReadOnlyCollection<ExamReportCardResponse>> GetExamReportCardsAsync(long examTermId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/exams/terms/{examTermId}/report-cards");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<ExamReportCardResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// This has the same throw-on-failure shape as the roster load. A page that wants to degrade
    /// gracefully must catch InvalidOperationException around it.
    /// </summary>
    public async Task<ExamAnalyticsResponse> GetExamAnalyticsAsync(long examTermId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/exams/terms/{examTermId}/analytics");
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The exam analytics could not be loaded.");
        }

        return await ReadEnvelopeAsync<ExamAnalyticsResponse>(response)
               ?? throw new InvalidOperationException("The exam analytics response was empty.");
    }

    /// <summary>
    /// campusId and gradeLevelId are required longs, while sectionId may be null. All three are
    /// handed to BuildUrl, so how a null section appears in the query is decided by that helper.
    /// </summary>
    public async Task<TimetableResponse> GetTimetableAsync(long campusId, long gradeLevelId, long? sectionId)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/timetables/current", ("campusId", campusId), ("gradeLevelId", gradeLevelId), ("sectionId", sectionId)));
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The timetable could not be loaded.");
        }

        return await ReadEnvelopeAsync<TimetableResponse>(response)
               ?? throw new InvalidOperationException("The timetable response was empty.");
    }

    /// <summary>
    /// Both filters default to null. The method never returns null, because a failed status becomes
    /// an empty collection through the final coalesce.
    /// </summary>
    public async Task<IReadOnlyCollection<TimetableReportRowResponse>> GetTimetableReportRowsAsync(long? campusId = null, long? academicYearId = null)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/timetables/reports/data", ("campusId", campusId), ("academicYearId", academicYearId)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<TimetableReportRowResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// take defaults to 10 and is sent as a query pair beside the four optional filters. Callers
    /// that want more than ten materials must pass it explicitly.
    /// </summary>
    public async Task<IReadOnlyCollection<StudyMaterialResponse>> GetStudyMaterialsAsync(long? campusId, long? gradeLevelId, long? sectionId, long? subjectId, int take = 10)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/study-materials", ("campusId", campusId), ("gradeLevelId", gradeLevelId), ("sectionId", sectionId), ("subjectId", subjectId), ("take", take)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<StudyMaterialResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// Only the status is kept. The response body, including any server error text, is dropped, so
    /// a false result carries no reason.
    /// </summary>
    public async Task<bool> CreateStudyMaterialAsync(CreateStudyMaterialRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/study-materials", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// This list takes no filters. Failure collapses to an empty collection, the same as an empty
    /// result from the server.
    /// </summary>
    public async Task<IReadOnlyCollection<RecipientGroupResponse>> GetStudyMaterialRecipientGroupsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/study-materials/recipient-groups");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<RecipientGroupResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// This throws on a failed status with the server's text, and separately when a 2xx carries no
    /// dashboard, so a returned value is never null.
    /// </summary>
    public async Task<LessonPlanDashboardResponse> GetLessonPlannerDashboardAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/lesson-plans/dashboard");
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The lesson planner dashboard could not be loaded.");
        }

        return await ReadEnvelopeAsync<LessonPlanDashboardResponse>(response)
               ?? throw new InvalidOperationException("The lesson planner dashboard response was empty.");
    }

    /// <summary>
    /// Both dates go out in the round-trip "O" format. It keeps the full time with seven fractional
    /// digits and adds a trailing Z for UTC values, an offset for local ones, and no suffix for
    /// unspecified ones. A null date stays null through the ?. operator. status is passed as given,
    /// and take defaults to 50.
    /// </summary>
    public async Task<IReadOnlyCollection<LessonPlanSummaryResponse>> GetLessonPlansAsync(long? campusId = null, long? gradeLevelId = null, long? subjectId = null, string? status = null, DateTime? fromDate = null, DateTime? toDate = null, int take = 50)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/lesson-plans", ("campusId", campusId), ("gradeLevelId", gradeLevelId), ("subjectId", subjectId), ("status", status), ("fromDate", fromDate?.ToString("O")), ("toDate", toDate?.ToString("O")), ("take", take)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<LessonPlanSummaryResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// A missing plan and a server error both come back as null. Any error text is not read.
    /// </summary>
    public async Task<LessonPlanDetailResponse?> GetLessonPlanAsync(long lessonPlanId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/lesson-plans/{lessonPlanId}");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<LessonPlanDetailResponse>(response)
            : null;
    }

    /// <summary>
    /// A single POST route serves this save. The pair from SendWithStatusAsync carries either the
    /// saved result or a message.
    /// </summary>
    public Task<(LessonPlanSaveResponse? Response, string Message)> SaveLessonPlanAsync(SaveLessonPlanRequest request) =>
        SendWithStatusAsync<LessonPlanSaveResponse>(HttpMethod.Post, "api/v1/lesson-plans", request);

    /// <summary>
    /// Success pairs true with a null message. Failure pairs false with whatever
    /// ReadErrorMessageAsync returns, which may itself be null, so callers should keep their own
    /// fallback text.
    /// </summary>
    public async Task<(bool Success, string Message)> DeleteLessonPlanAsync(long lessonPlanId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/lesson-plans/{lessonPlanId}");
        return response.IsSuccessStatusCode
            ? (true, null)
            : (false, await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// The list takes no filters. Failure collapses to an empty collection.
    /// </summary>
    public async Task<IReadOnlyCollection<OnlineAssessmentSummaryResponse>> GetOnlineAssessmentsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/online-assessments");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<OnlineAssessmentSummaryResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// The assessment id is in the path. A failed status yields null without reading any error
    /// text.
    /// </summary>
    public async Task<OnlineAssessmentDetailResponse?> GetOnlineAssessmentAsync(long assessmentId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/online-assessments/{assessmentId}");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentDetailResponse>(response)
            : null;
    }

    /// <summary>
    /// The save posts to the collection route. Its outcome is the payload-or-message pair from
    /// SendWithStatusAsync.
    /// </summary>
    public Task<(OnlineAssessmentSaveResponse? Response, string Message)> SaveOnlineAssessmentAsync(SaveOnlineAssessmentRequest request) =>
        SendWithStatusAsync<OnlineAssessmentSaveResponse>(HttpMethod.Post, "api/v1/online-assessments", request);

    /// <summary>
    /// Unlike GetExamAnalyticsAsync, this method returns null on failure instead of throwing, so
    /// callers branch on null rather than catching.
    /// </summary>
    public async Task<OnlineAssessmentAnalyticsResponse?> GetOnlineAssessmentAnalyticsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/online-assessments/analytics");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentAnalyticsResponse>(response)
            : null;
    }

    /// <summary>
    /// The template list collapses a failed load to an empty collection.
    /// SaveIdentityCardTemplateAsync and DeleteIdentityCardTemplateAsync further down act on the
    /// same templates route.
    /// </summary>
    public async Task<IReadOnlyCollection<IdentityCardTemplateResponse>> GetIdentityCardTemplatesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/identity-cards/templates");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<IdentityCardTemplateResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// These are the section filter options for the marking screen. Failure gives an empty list
    /// rather than null.
    /// </summary>
    public async Task<IReadOnlyCollection<AttendanceSectionFilterOptionResponse>> GetAttendanceMarkingOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/attendance/marking-options");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<AttendanceSectionFilterOptionResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// Null when the call fails, so the dashboard falls back to zeroed periods.
    /// </summary>
    public async Task<AttendanceDashboardSummaryResponse?> GetAttendanceDashboardSummaryAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/attendance/dashboard-summary");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<AttendanceDashboardSummaryResponse>(response)
            : null;
    }

    /// <summary>
    /// Both DateOnly bounds use the fixed yyyy-MM-dd pattern, that is a four-digit year, a
    /// two-digit month and a two-digit day joined by hyphens. The query therefore carries pure
    /// dates with no time part. The campus is required here, unlike the optional campus filters
    /// elsewhere.
    /// </summary>
    public async Task<AttendanceCrosstabResponse> GetAttendanceCrosstabAsync(long campusId, DateOnly startDate, DateOnly endDate)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/attendance/crosstab", ("campusId", campusId), ("startDate", startDate.ToString("yyyy-MM-dd")), ("endDate", endDate.ToString("yyyy-MM-dd"))));
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The attendance crosstab could not be loaded.");
        }

        return await ReadEnvelopeAsync<AttendanceCrosstabResponse>(response)
               ?? throw new InvalidOperationException("The attendance crosstab response was empty.");
    }

    /// <summary>
    /// The absence types list collapses a failed load to an empty collection.
    /// </summary>
    public async Task<IReadOnlyCollection<AbsenceTypeResponse>> GetAbsenceTypesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/attendance/absence-types");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<AbsenceTypeResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// Only the status is reported. Any server error text is discarded.
    /// </summary>
    public async Task<bool> CreateAbsenceTypeAsync(CreateAbsenceTypeRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/attendance/absence-types", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The section id sits in the path, while campus, grade and date travel as query pairs. The
    /// date uses the same yyyy-MM-dd pattern as the crosstab call.
    /// </summary>
    public async Task<SectionAttendanceResponse> GetSectionAttendanceAsync(long campusId, long gradeLevelId, long sectionId, DateOnly attendanceDate)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl($"api/v1/attendance/sections/{sectionId}/marking", ("campusId", campusId), ("gradeLevelId", gradeLevelId), ("attendanceDate", attendanceDate.ToString("yyyy-MM-dd"))));
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The section attendance could not be loaded.");
        }

        return await ReadEnvelopeAsync<SectionAttendanceResponse>(response)
               ?? throw new InvalidOperationException("The section attendance response was empty.");
    }

    /// <summary>
    /// This is the throwing form of the attendance save. It uses the same PUT route and request as
    /// SaveSectionAttendanceWithStatusAsync, but a failed status becomes an
    /// InvalidOperationException carrying the server text or the fallback.
    /// </summary>
    public async Task<SaveSectionAttendanceResponse> SaveSectionAttendanceAsync(long sectionId, SaveSectionAttendanceRequest request)
    {
        var response = await SendAsync(HttpMethod.Put, $"api/v1/attendance/sections/{sectionId}/marking", request);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The attendance save could not be loaded.");
        }

        return await ReadEnvelopeAsync<SaveSectionAttendanceResponse>(response)
               ?? throw new InvalidOperationException("The attendance save response was empty.");
    }

    /// <summary>
    /// This is the non-throwing twin of the method above. It suits callers that show the server
    /// message beside the form instead of catching.
    /// </summary>
    public Task<(SaveSectionAttendanceResponse? Response, string Message)> SaveSectionAttendanceWithStatusAsync(long sectionId, SaveSectionAttendanceRequest request) =>
        SendWithStatusAsync<SaveSectionAttendanceResponse>(HttpMethod.Put, $"api/v1/attendance/sections/{sectionId}/marking", request);

    /// <summary>
    /// take defaults to 100 and is the only query pair. Failure collapses to an empty list.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveRequestResponse>> GetLeaveRequestsAsync(int take = 100)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/leave/requests", ("take", take)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<LeaveRequestResponse>>(response, [])
            : null;
        return data ?? [];
    }

    public async Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/leave/types");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<LeaveTypeResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// The payload type is the same as in GetLeaveTypesAsync, but the data is read from the
    /// communication-admin route. The two lists therefore come from separate server routes.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypeSettingsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/communication-admin/leave-types");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<LeaveTypeResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// The year is a required int sent as a query pair. A failed load returns an empty collection.
    /// </summary>
    public async Task<IReadOnlyCollection<StaffLeaveEntitlementResponse>> GetStaffLeaveEntitlementsAsync(int year)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/communication-admin/staff-leave-entitlements", ("year", year)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<StaffLeaveEntitlementResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// Only the status is kept. A false result carries no reason.
    /// </summary>
    public async Task<bool> CreateLeaveRequestAsync(CreateLeaveRequestRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/leave/requests", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The PUT has no id in its path, so the entitlement being written is identified only by the
    /// request body.
    /// </summary>
    public Task<(StaffLeaveEntitlementResponse? Response, string Message)> SaveStaffLeaveEntitlementAsync(SaveStaffLeaveEntitlementRequest request) =>
        SendWithStatusAsync<StaffLeaveEntitlementResponse>(HttpMethod.Put, "api/v1/communication-admin/staff-leave-entitlements", request);

    /// <summary>
    /// The same URL with take and management is built for both branches. The background flag
    /// decides only whether SendBackgroundAsync or SendAsync sends it, and the reading of the
    /// result is identical either way.
    /// </summary>
    public async Task<IReadOnlyCollection<NoticeboardPostResponse>> GetNoticesAsync(int take = 10, bool management = false, bool background = false)
    {
        var response = background ? await SendBackgroundAsync(HttpMethod.Get, BuildUrl("api/v1/notices", ("take", take), ("management", management))) : await SendAsync(HttpMethod.Get, BuildUrl("api/v1/notices", ("take", take), ("management", management)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<NoticeboardPostResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// The body is an empty anonymous object, unlike the publish, start and submit calls below that
    /// pass no body at all. Only success or failure is reported.
    /// </summary>
    public async Task<bool> MarkNoticeSeenAsync(long noticeId)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/notices/{noticeId}/seen", new { });
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// This throws on a failed status, and separately when a 2xx has no payload, so the options
    /// returned are never null.
    /// </summary>
    public async Task<NoticeAudienceOptionsResponse> GetNoticeAudienceOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/notices/options");
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The notice audience options could not be loaded.");
        }

        return await ReadEnvelopeAsync<NoticeAudienceOptionsResponse>(response)
               ?? throw new InvalidOperationException("The notice audience options response was empty.");
    }

    /// <summary>
    /// Only the status is kept. A false result carries no server message.
    /// </summary>
    public async Task<bool> CreateNoticeboardPostAsync(CreateNoticeboardPostRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/notices", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The snapshot takes no filters. It throws with the server text, or a fallback sentence, when
    /// the load fails or the payload is empty.
    /// </summary>
    public async Task<CommunicationReportSnapshotResponse> GetCommunicationReportSnapshotAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/communication/reports/data");
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The communication report could not be loaded.");
        }

        return await ReadEnvelopeAsync<CommunicationReportSnapshotResponse>(response)
               ?? throw new InvalidOperationException("The communication report response was empty.");
    }

    /// <summary>
    /// This has the same throwing shape as the other required dashboards in this class.
    /// </summary>
    public async Task<ParentEngagementDashboardResponse> GetParentEngagementDashboardAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/parent-engagement/dashboard");
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The parent engagement dashboard could not be loaded.");
        }

        return await ReadEnvelopeAsync<ParentEngagementDashboardResponse>(response)
               ?? throw new InvalidOperationException("The parent engagement dashboard response was empty.");
    }

    /// <summary>
    /// Success gives (true, null). Failure gives false with the server's error text, which may be
    /// null.
    /// </summary>
    public async Task<(bool Success, string Message)> SendParentEngagementMessageAsync(SendParentEngagementMessageRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/parent-engagement/messages", request);
        return response.IsSuccessStatusCode
            ? (true, null)
            : (false, await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// Same pair shape as the parent message send. Only the route differs.
    /// </summary>
    public async Task<(bool Success, string Message)> QueueParentTeacherWhatsAppAsync(QueueParentTeacherWhatsAppRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/parent-engagement/whatsapp", request);
        return response.IsSuccessStatusCode
            ? (true, null)
            : (false, await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// The reason text is wrapped in a WriteOffFeeInvoiceRequest before sending, so callers pass
    /// just the invoice id and the reason. The invoice id goes into the path.
    /// </summary>
    public Task<(FeeInvoiceBadDebtResponse? Response, string Message)> WriteOffFeeInvoiceAsBadDebtAsync(long invoiceId, string reason) =>
        SendWithStatusAsync<FeeInvoiceBadDebtResponse>(HttpMethod.Post, $"api/v1/finance/invoices/{invoiceId}/bad-debt", new WriteOffFeeInvoiceRequest(reason));

    /// <summary>
    /// This throws on failure or on an empty payload, so a returned dashboard is never null.
    /// </summary>
    public async Task<PayrollDashboardResponse> GetPayrollDashboardAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/finance/payroll/dashboard");
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The payroll dashboard could not be loaded.");
        }

        return await ReadEnvelopeAsync<PayrollDashboardResponse>(response)
               ?? throw new InvalidOperationException("The payroll dashboard response was empty.");
    }

    /// <summary>
    /// campusId is optional and take defaults to 50. Failure collapses to an empty list.
    /// </summary>
    public async Task<IReadOnlyCollection<PayrollRunSummaryResponse>> GetPayrollRunsAsync(long? campusId = null, int take = 50)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/finance/payroll/runs", ("campusId", campusId), ("take", take)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<PayrollRunSummaryResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// A missing run and a server error both come back as null.
    /// </summary>
    public async Task<PayrollRunDetailResponse?> GetPayrollRunAsync(long payrollRunId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/finance/payroll/runs/{payrollRunId}");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<PayrollRunDetailResponse>(response)
            : null;
    }

    /// <summary>
    /// This POST throws on a failed status with the server's text or a fixed fallback. A successful
    /// status with no payload also throws.
    /// </summary>
    public async Task<BulkFeeInvoiceGenerationResponse> GenerateMonthlyFeeInvoicesAsync(GenerateMonthlyFeeInvoicesRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/finance/invoices/generate-monthly", request);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The monthly billing could not be loaded.");
        }

        return await ReadEnvelopeAsync<BulkFeeInvoiceGenerationResponse>(response)
               ?? throw new InvalidOperationException("The monthly billing response was empty.");
    }

    /// <summary>
    /// The payment is posted and its result read back. A failed status or an empty payload each
    /// throws InvalidOperationException.
    /// </summary>
    public async Task<FeePaymentResponse> CreateFeePaymentDetailedAsync(CreateFeePaymentRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/finance/payments", request);
        if (!response.IsSuccessStatusCode)
        {
            throw new InvalidOperationException(await ReadErrorMessageAsync(response) ?? "The fee payment could not be loaded.");
        }

        return await ReadEnvelopeAsync<FeePaymentResponse>(response)
               ?? throw new InvalidOperationException("The fee payment response was empty.");
    }

    /// <summary>
    /// The module text is placed into the path as given. For example, "store" yields
    /// api/v1/store-management/dashboard and "shop" yields api/v1/shop-management/dashboard.
    /// </summary>
    public async Task<InventoryModuleDashboardResponse?> GetInventoryOperationsDashboardAsync(string module)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/{module}-management/dashboard");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<InventoryModuleDashboardResponse>(response)
            : null;
    }

    /// <summary>
    /// The route is fixed to purchase-management. Passing "purchase" to
    /// GetInventoryOperationOptionsAsync would reach the same path, but that method reads
    /// InventoryOperationOptionsResponse instead of this purchase-specific payload.
    /// </summary>
    public async Task<PurchaseOperationOptionsResponse?> GetPurchaseOperationOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/purchase-management/options");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<PurchaseOperationOptionsResponse>(response)
            : null;
    }

    public async Task<InventoryOperationOptionsResponse?> GetInventoryOperationOptionsAsync(string module)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/{module}-management/options");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<InventoryOperationOptionsResponse>(response)
            : null;
    }

    /// <summary>
    /// Failure returns null here instead of being coalesced to an empty collection, so a caller can
    /// tell a failed load from an empty stock list. take defaults to 1000. With module "shop" the
    /// path becomes api/v1/shop-management/stock.
    /// </summary>
    public async Task<IReadOnlyCollection<InventoryStockPositionResponse>?> GetInventoryStockPositionsAsync(string module, int take = 1000)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl($"api/v1/{module}-management/stock", ("take", take)));
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<InventoryStockPositionResponse>>(response, Array.Empty<InventoryStockPositionResponse>())
            : null;
    }

    /// <summary>
    /// The request posts to the shop-management products route. The second tuple element is the
    /// message from SendWithStatusAsync, here typed as nullable.
    /// </summary>
    public Task<(RegisterProductWithOpeningStockResponse? Response, string? Error)> RegisterMasterDataProductAsync(RegisterProductWithOpeningStockRequest request) =>
        SendWithStatusAsync<RegisterProductWithOpeningStockResponse>(HttpMethod.Post, "api/v1/shop-management/products", request);

    /// <summary>
    /// As with the stock positions, failure yields null rather than an empty list. take defaults to
    /// 100.
    /// </summary>
    public async Task<IReadOnlyCollection<PurchaseOrderSummaryResponse>?> GetManagedPurchaseOrdersAsync(int take = 100)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/purchase-management/orders", ("take", take)));
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<PurchaseOrderSummaryResponse>>(response, Array.Empty<PurchaseOrderSummaryResponse>())
            : null;
    }

    /// <summary>
    /// A failed load returns null without reading any error text.
    /// </summary>
    public async Task<PurchaseReportSnapshotResponse?> GetPurchaseReportSnapshotAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/purchase-management/reports/data");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<PurchaseReportSnapshotResponse>(response)
            : null;
    }

    /// <summary>
    /// Create and update send the same request type.
    /// </summary>
    public Task<(PurchaseOrderSummaryResponse? Order, string? Error)> CreateManagedPurchaseOrderAsync(CreateManagedPurchaseOrderRequest request) =>
        SendWithStatusAsync<PurchaseOrderSummaryResponse>(HttpMethod.Post, "api/v1/purchase-management/orders", request);

    /// <summary>
    /// The update differs from the create above only in using PUT and putting the order id in the
    /// path.
    /// </summary>
    public Task<(PurchaseOrderSummaryResponse? Order, string? Error)> UpdateManagedPurchaseOrderAsync(long purchaseOrderId, CreateManagedPurchaseOrderRequest request) =>
        SendWithStatusAsync<PurchaseOrderSummaryResponse>(HttpMethod.Put, $"api/v1/purchase-management/orders/{purchaseOrderId}", request);

    /// <summary>
    /// On failure only the error slot is filled. On success the envelope payload is returned with a
    /// null error, so a null Response paired with a null Error still means the delete succeeded.
    /// </summary>
    public async Task<(DeletePurchaseOrderResponse? Response, string? Error)> DeleteManagedPurchaseOrderAsync(long purchaseOrderId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/purchase-management/orders/{purchaseOrderId}");
        if (!response.IsSuccessStatusCode)
        {
            return (null, await ReadErrorMessageAsync(response));
        }

        return (await ReadEnvelopeAsync<DeletePurchaseOrderResponse>(response), null);
    }

    /// <summary>
    /// This posts an empty anonymous object as the body. The order id in the path selects what is
    /// submitted.
    /// </summary>
    public Task<(SubmitPurchaseOrderResponse? Response, string? Error)> SubmitManagedPurchaseOrderAsync(long purchaseOrderId) =>
        SendWithStatusAsync<SubmitPurchaseOrderResponse>(HttpMethod.Post, $"api/v1/purchase-management/orders/{purchaseOrderId}/submit", new { });

    /// <summary>
    /// The receive request goes to the order's receive route. Its result is the updated order
    /// summary or a message.
    /// </summary>
    public Task<(PurchaseOrderSummaryResponse? Order, string? Error)> ReceiveManagedPurchaseOrderAsync(long purchaseOrderId, ReceivePurchaseOrderRequest request) =>
        SendWithStatusAsync<PurchaseOrderSummaryResponse>(HttpMethod.Post, $"api/v1/purchase-management/orders/{purchaseOrderId}/receive", request);

    /// <summary>
    /// Failure yields null rather than an empty list. take defaults to 100.
    /// </summary>
    public async Task<IReadOnlyCollection<ShopSaleSummaryResponse>?> GetManagedShopSalesAsync(int take = 100)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/shop-management/sales", ("take", take)));
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<ShopSaleSummaryResponse>>(response, Array.Empty<ShopSaleSummaryResponse>())
            : null;
    }

    /// <summary>
    /// The new sale is posted to the sales collection route. The pair holds the created sale
    /// summary or a message.
    /// </summary>
    public Task<(ShopSaleSummaryResponse? Sale, string? Error)> CreateManagedShopSaleAsync(CreateManagedShopSaleRequest request) =>
        SendWithStatusAsync<ShopSaleSummaryResponse>(HttpMethod.Post, "api/v1/shop-management/sales", request);

    /// <summary>
    /// A failed load returns null.
    /// </summary>
    public async Task<ShopReportSnapshotResponse?> GetShopReportSnapshotAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/shop-management/reports/data");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<ShopReportSnapshotResponse>(response)
            : null;
    }

    /// <summary>
    /// This follows the same null-on-failure list shape as the purchase orders and shop sales. take
    /// defaults to 100.
    /// </summary>
    public async Task<IReadOnlyCollection<StoreRequisitionSummaryResponse>?> GetManagedStoreRequisitionsAsync(int take = 100)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl("api/v1/store-management/requisitions", ("take", take)));
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<StoreRequisitionSummaryResponse>>(response, Array.Empty<StoreRequisitionSummaryResponse>())
            : null;
    }

    /// <summary>
    /// A failed load returns null.
    /// </summary>
    public async Task<StoreReportSnapshotResponse?> GetStoreReportSnapshotAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/store-management/reports/data");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<StoreReportSnapshotResponse>(response)
            : null;
    }

    /// <summary>
    /// Create and update share CreateStoreRequisitionRequest.
    /// </summary>
    public Task<(StoreRequisitionSummaryResponse? Requisition, string? Error)> CreateManagedStoreRequisitionAsync(CreateStoreRequisitionRequest request) =>
        SendWithStatusAsync<StoreRequisitionSummaryResponse>(HttpMethod.Post, "api/v1/store-management/requisitions", request);

    /// <summary>
    /// The update differs from the create above only in using PUT and putting the requisition id in
    /// the path.
    /// </summary>
    public Task<(StoreRequisitionSummaryResponse? Requisition, string? Error)> UpdateManagedStoreRequisitionAsync(long requisitionId, CreateStoreRequisitionRequest request) =>
        SendWithStatusAsync<StoreRequisitionSummaryResponse>(HttpMethod.Put, $"api/v1/store-management/requisitions/{requisitionId}", request);

    /// <summary>
    /// Same shape as DeleteManagedPurchaseOrderAsync. A null Response with a null Error still
    /// reports a successful delete.
    /// </summary>
    public async Task<(DeleteStoreRequisitionResponse? Response, string? Error)> DeleteManagedStoreRequisitionAsync(long requisitionId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/store-management/requisitions/{requisitionId}");
        if (!response.IsSuccessStatusCode)
        {
            return (null, await ReadErrorMessageAsync(response));
        }

        return (await ReadEnvelopeAsync<DeleteStoreRequisitionResponse>(response), null);
    }

    /// <summary>
    /// Issuing sends an empty anonymous object as the body. The requisition id in the path selects
    /// the requisition.
    /// </summary>
    public Task<(StoreRequisitionSummaryResponse? Requisition, string? Error)> IssueManagedStoreRequisitionAsync(long requisitionId) =>
        SendWithStatusAsync<StoreRequisitionSummaryResponse>(HttpMethod.Post, $"api/v1/store-management/requisitions/{requisitionId}/issue", new { });

    /// <summary>
    /// A failed load returns null.
    /// </summary>
    public async Task<ManagementDashboardResponse?> GetManagementDashboardAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/reporting/management-dashboard");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<ManagementDashboardResponse>(response)
            : null;
    }

    /// <summary>
    /// No id is sent; the route uses the fixed self segment. Failure yields null.
    /// </summary>
    public async Task<StudentDashboardResponse?> GetStudentDashboardAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/students/self/dashboard");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<StudentDashboardResponse>(response)
            : null;
    }

    /// <summary>
    /// Same shape as the student self dashboard, on the teachers route.
    /// </summary>
    public async Task<TeacherDashboardResponse?> GetTeacherDashboardAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/teachers/self/dashboard");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<TeacherDashboardResponse>(response)
            : null;
    }

    /// <summary>
    /// Failure yields null rather than an empty collection.
    /// </summary>
    public async Task<IReadOnlyCollection<ParentRowResponse>?> GetParentsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/student-admin/parents");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<ParentRowResponse>>(response, Array.Empty<ParentRowResponse>())
            : null;
    }

    /// <summary>
    /// Only the status is reported.
    /// </summary>
    public async Task<bool> CreateParentAsync(CreateParentRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/student-admin/parents", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Although the return type is nullable, the final coalesce turns a failed load into an empty
    /// collection. This differs from the neighbouring student-admin lists, which return null on
    /// failure.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentOnboardingRowResponse>?> GetStudentsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/student-admin/students");
        var result = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<StudentOnboardingRowResponse>>(response, Array.Empty<StudentOnboardingRowResponse>())
            : null;
        return result ?? [];
    }

    /// <summary>
    /// A failed load returns null without reading any error text.
    /// </summary>
    public async Task<StudentEditResponse?> GetStudentForEditAsync(long studentId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/student-admin/students/{studentId}/edit");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<StudentEditResponse>(response)
            : null;
    }

    /// <summary>
    /// The student id is in the path. A failure yields null.
    /// </summary>
    public async Task<StudentAdmissionFormResponse?> GetStudentAdmissionFormAsync(long studentId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/student-admin/students/{studentId}/admission-form");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<StudentAdmissionFormResponse>(response)
            : null;
    }

    /// <summary>
    /// This posts to the same onboarding route as CreateStudentOnboardingResultAsync. This variant
    /// keeps only the status, while that one keeps the created payload or the error text.
    /// </summary>
    public async Task<bool> CreateStudentOnboardingAsync(StudentOnboardingRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/student-admin/onboarding", request);
        return response.IsSuccessStatusCode;
    }

    public Task<(StudentOnboardingResponse? Response, string? Error)> CreateStudentOnboardingResultAsync(StudentOnboardingRequest request) =>
        SendWithStatusAsync<StudentOnboardingResponse>(HttpMethod.Post, "api/v1/student-admin/onboarding", request);

    /// <summary>
    /// Failure yields null rather than an empty collection.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentInquiryRowResponse>?> GetStudentInquiriesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/student-admin/inquiries");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<StudentInquiryRowResponse>>(response, Array.Empty<StudentInquiryRowResponse>())
            : null;
    }

    /// <summary>
    /// Create and update send the same CreateStudentInquiryRequest. Only the status is kept.
    /// </summary>
    public async Task<bool> CreateStudentInquiryAsync(CreateStudentInquiryRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/student-admin/inquiries", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The update differs from the create above in using PUT and putting the inquiry id in the
    /// path.
    /// </summary>
    public async Task<bool> UpdateStudentInquiryAsync(long inquiryId, CreateStudentInquiryRequest request)
    {
        var response = await SendAsync(HttpMethod.Put, $"api/v1/student-admin/inquiries/{inquiryId}", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Failure yields null rather than an empty list.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentPromotionRowResponse>?> GetStudentPromotionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/student-admin/promotions");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<StudentPromotionRowResponse>>(response, Array.Empty<StudentPromotionRowResponse>())
            : null;
    }

    /// <summary>
    /// Only the status is reported.
    /// </summary>
    public async Task<bool> CreateStudentPromotionAsync(CreateStudentPromotionRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/student-admin/promotions", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Failure yields null rather than an empty list.
    /// </summary>
    public async Task<IReadOnlyCollection<StudentTransferRowResponse>?> GetStudentTransfersAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/student-admin/transfers");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<StudentTransferRowResponse>>(response, Array.Empty<StudentTransferRowResponse>())
            : null;
    }

    /// <summary>
    /// Only the status is reported.
    /// </summary>
    public async Task<bool> CreateStudentTransferAsync(CreateStudentTransferRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/student-admin/transfers", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The entity key is escaped before entering the path, so a space becomes %20 and a slash
    /// becomes %2F, keeping the key a single path segment. The numeric id follows unescaped.
    /// </summary>
    public async Task<bool> DeleteStudentAdminEntityAsync(string entityKey, long entityId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/student-admin/{Uri.EscapeDataString(entityKey)}/{entityId}");
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The four master-data lookups here share one shape: no filters, and any failure collapses to
    /// an empty collection. A list bound to them shows nothing rather than failing.
    /// </summary>
    public async Task<IReadOnlyCollection<AcademicYearResponse>> GetAcademicYearsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/academic-years");
        var result = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<AcademicYearResponse>>(response, [])
            : null;
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<GradeLevelResponse>> GetGradeLevelsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/grade-levels");
        var result = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<GradeLevelResponse>>(response, [])
            : null;
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<SectionResponse>> GetSectionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/sections");
        var result = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<SectionResponse>>(response, [])
            : null;
        return result ?? [];
    }

    public async Task<IReadOnlyCollection<SubjectResponse>> GetSubjectsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/master-data/subjects");
        var result = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<SubjectResponse>>(response, [])
            : null;
        return result ?? [];
    }

    /// <summary>
    /// The term id is in the path. The three narrower filters are optional query pairs passed
    /// through BuildUrl.
    /// </summary>
    public async Task<IReadOnlyCollection<PrintableResultCardResponse>> GetPrintableExamReportCardsAsync(long examTermId, long? campusId, long? gradeLevelId, long? sectionId)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl($"api/v1/exams/terms/{examTermId}/report-cards/print", ("campusId", campusId), ("gradeLevelId", gradeLevelId), ("sectionId", sectionId)));
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<PrintableResultCardResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// The term id is in the path. A failed load gives an empty collection.
    /// </summary>
    public async Task<IReadOnlyCollection<SubjectEligibilityRuleResponse>> GetSubjectEligibilityRulesAsync(long examTermId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/exams/terms/{examTermId}/subject-eligibility-rules");
        var data = response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<IReadOnlyCollection<SubjectEligibilityRuleResponse>>(response, [])
            : null;
        return data ?? [];
    }

    /// <summary>
    /// The list is never null. On failure it is empty and comes with the server text or a fallback
    /// sentence. On success the message is null, so callers should test Message rather than the
    /// list to detect a failure.
    /// </summary>
    public async Task<(IReadOnlyCollection<SubjectEligibilityStudentResponse> Students, string? Message)> GetSubjectEligibilityStudentsAsync(long examId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/exams/{examId}/subject-eligibility/students");
        if (!response.IsSuccessStatusCode)
        {
            return ([], await ReadErrorMessageAsync(response) ?? "The students could not be loaded.");
        }

        return (await ReadEnvelopeAsync<IReadOnlyCollection<SubjectEligibilityStudentResponse>>(response, []) ?? [], null);
    }

    /// <summary>
    /// The rule is written with PUT under the exam. The pair carries the workflow result or an
    /// error.
    /// </summary>
    public Task<(ExamWorkflowResponse? Workflow, string? Error)> SaveSubjectEligibilityRuleAsync(long examId, SaveSubjectEligibilityRuleRequest request) =>
        SendWithStatusAsync<ExamWorkflowResponse>(HttpMethod.Put, $"api/v1/exams/{examId}/subject-eligibility-rule", request);

    /// <summary>
    /// Both the exam id and the student id are in the path, so one call updates one student's
    /// eligibility.
    /// </summary>
    public Task<(ExamWorkflowResponse? Workflow, string? Error)> UpdateSubjectEligibilityAsync(long examId, long studentId, UpdateSubjectEligibilityRequest request) =>
        SendWithStatusAsync<ExamWorkflowResponse>(HttpMethod.Put, $"api/v1/exams/{examId}/subject-eligibility/students/{studentId}", request);

    /// <summary>
    /// The template is posted to the templates route. The pair carries the saved template or a
    /// message.
    /// </summary>
    public Task<(IdentityCardTemplateResponse? Template, string? Error)> SaveIdentityCardTemplateAsync(SaveIdentityCardTemplateRequest request) =>
        SendWithStatusAsync<IdentityCardTemplateResponse>(HttpMethod.Post, "api/v1/identity-cards/templates", request);

    /// <summary>
    /// Success gives (true, null). Failure gives false with the server text, which may be null.
    /// </summary>
    public async Task<(bool Success, string? Message)> DeleteIdentityCardTemplateAsync(long templateId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/identity-cards/templates/{templateId}");
        return response.IsSuccessStatusCode
            ? (true, null)
            : (false, await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// The server answers with the file itself; null when it is missing or no longer permitted.
    /// </summary>
    public async Task<StudyMaterialDocumentResponse?> GetStudyMaterialDocumentAsync(long materialId)
    {
        // The response is a raw file rather than an envelope, so ReadEnvelopeAsync is not used
        // here.
        var response = await SendAsync(HttpMethod.Get, $"api/v1/study-materials/{materialId}/document");
        if (!response.IsSuccessStatusCode)
        {
            return null;
        }

        // The filename* value is preferred first. Next comes the plain filename with its
        // surrounding quotes trimmed, so "\"notes.pdf\"" becomes notes.pdf. When neither is
        // present, material 42 falls back to study-material-42.
        var fileName = response.Content.Headers.ContentDisposition?.FileNameStar
            ?? response.Content.Headers.ContentDisposition?.FileName?.Trim('"')
            ?? $"study-material-{materialId}";
        // A missing Content-Type falls back to the generic binary type, so the result always has a
        // media type.
        var contentType = response.Content.Headers.ContentType?.MediaType ?? "application/octet-stream";
        // The whole body is read into one byte array, so the full file is held in memory.
        return new StudyMaterialDocumentResponse(fileName, contentType, await response.Content.ReadAsByteArrayAsync());
    }

    /// <summary>
    /// bumpDays is sent as a query pair on a POST with no body. On failure only the error slot is
    /// filled; on success the envelope payload is returned with a null error.
    /// </summary>
    public async Task<(LessonPlanSaveResponse? Response, string? Error)> DuplicateLessonPlanAsync(long lessonPlanId, int bumpDays)
    {
        var response = await SendAsync(HttpMethod.Post, BuildUrl($"api/v1/lesson-plans/{lessonPlanId}/duplicate", ("bumpDays", bumpDays)));
        if (!response.IsSuccessStatusCode)
        {
            return (null, await ReadErrorMessageAsync(response));
        }

        return (await ReadEnvelopeAsync<LessonPlanSaveResponse>(response), null);
    }

    /// <summary>
    /// Success gives (true, null). Failure gives false with the server text, which may be null.
    /// </summary>
    public async Task<(bool Success, string? Error)> ReviewLessonPlanAsync(long lessonPlanId, ReviewLessonPlanRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/lesson-plans/{lessonPlanId}/review", request);
        return response.IsSuccessStatusCode
            ? (true, null)
            : (false, await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// page and pageSize are both sent as query pairs, with no defaults on this method. A failed
    /// load returns null.
    /// </summary>
    public async Task<OnlineAssessmentPreviewPageResponse?> GetOnlineAssessmentPreviewPageAsync(long assessmentId, int page, int pageSize)
    {
        var response = await SendAsync(HttpMethod.Get, BuildUrl($"api/v1/online-assessments/{assessmentId}/preview-page", ("page", page), ("pageSize", pageSize)));
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentPreviewPageResponse>(response)
            : null;
    }

    /// <summary>
    /// The request goes in the POST body. Any failure yields null, with no error text read.
    /// </summary>
    public async Task<OnlineAssessmentDocumentImportResponse?> ImportOnlineAssessmentDocumentAsync(OnlineAssessmentDocumentRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/online-assessments/import-question-paper", request);
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentDocumentImportResponse>(response)
            : null;
    }

    /// <summary>
    /// This POST sends no body. A failed status yields null rather than an error message.
    /// </summary>
    public async Task<OnlineAssessmentPublishResponse?> PublishOnlineAssessmentAsync(long assessmentId)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/online-assessments/{assessmentId}/publish");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentPublishResponse>(response)
            : null;
    }

    /// <summary>
    /// This POST sends no body. Failure returns the server's error text in the second slot, so
    /// callers can show why an attempt could not start.
    /// </summary>
    public async Task<(OnlineAssessmentAttemptResponse? Attempt, string? Error)> StartOnlineAssessmentAsync(long assessmentId)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/online-assessments/{assessmentId}/attempts");
        if (!response.IsSuccessStatusCode)
        {
            return (null, await ReadErrorMessageAsync(response));
        }

        return (await ReadEnvelopeAsync<OnlineAssessmentAttemptResponse>(response), null);
    }

    /// <summary>
    /// Null once every question is answered, and when the attempt cannot be read.
    /// </summary>
    public async Task<OnlineAssessmentQuestionResponse?> GetCurrentOnlineAssessmentQuestionAsync(long attemptId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/online-assessments/attempts/{attemptId}/current-question");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentQuestionResponse>(response)
            : null;
    }

    /// <summary>
    /// The chosen option id is wrapped in SubmitOnlineAssessmentAnswerRequest. The attempt id and
    /// attempt-question id form the path, so one call answers exactly one question.
    /// </summary>
    public async Task<OnlineAssessmentAnswerResponse?> SubmitOnlineAssessmentAnswerAsync(long attemptId, long attemptQuestionId, long optionId)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/online-assessments/attempts/{attemptId}/questions/{attemptQuestionId}/answer", new SubmitOnlineAssessmentAnswerRequest(optionId));
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentAnswerResponse>(response)
            : null;
    }

    /// <summary>
    /// This POST sends no body. A failed status yields null.
    /// </summary>
    public async Task<OnlineAssessmentResultResponse?> SubmitOnlineAssessmentAsync(long attemptId)
    {
        var response = await SendAsync(HttpMethod.Post, $"api/v1/online-assessments/attempts/{attemptId}/submit");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentResultResponse>(response)
            : null;
    }

    /// <summary>
    /// A failed load returns null.
    /// </summary>
    public async Task<OnlineAssessmentIntelligenceResponse?> GetOnlineAssessmentIntelligenceAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/online-assessments/intelligence");
        return response.IsSuccessStatusCode
            ? await ReadEnvelopeAsync<OnlineAssessmentIntelligenceResponse>(response)
            : null;
    }

    /// <summary>
    /// The question is posted to the question-bank route. The pair carries the saved question or a
    /// message.
    /// </summary>
    public Task<(AssessmentBankQuestionResponse? Question, string? Error)> SaveAssessmentBankQuestionAsync(SaveAssessmentBankQuestionRequest request) =>
        SendWithStatusAsync<AssessmentBankQuestionResponse>(HttpMethod.Post, "api/v1/online-assessments/question-bank", request);

    /// <summary>
    /// The blueprint is posted to the blueprints route. The pair carries the saved blueprint or a
    /// message.
    /// </summary>
    public Task<(AssessmentBlueprintResponse? Blueprint, string? Error)> SaveAssessmentBlueprintAsync(SaveAssessmentBlueprintRequest request) =>
        SendWithStatusAsync<AssessmentBlueprintResponse>(HttpMethod.Post, "api/v1/online-assessments/blueprints", request);

    /// <summary>
    /// The request goes to the generate sub-route of blueprints. The pair carries the generation
    /// result or a message.
    /// </summary>
    public Task<(BlueprintGenerationResponse? Generation, string? Error)> GenerateBlueprintAssessmentAsync(GenerateBlueprintAssessmentRequest request) =>
        SendWithStatusAsync<BlueprintGenerationResponse>(HttpMethod.Post, "api/v1/online-assessments/blueprints/generate", request);

    /// <summary>
    /// The assessment id in the path selects what is sent for moderation.
    /// </summary>
    public Task<(AssessmentModerationResponse? Moderation, string? Error)> SubmitAssessmentModerationAsync(long assessmentId, SubmitAssessmentModerationRequest request) =>
        SendWithStatusAsync<AssessmentModerationResponse>(HttpMethod.Post, $"api/v1/online-assessments/{assessmentId}/moderation", request);

    /// <summary>
    /// Decisions are keyed by revision id, not by assessment id.
    /// </summary>
    public Task<(AssessmentModerationResponse? Moderation, string? Error)> DecideAssessmentModerationAsync(long revisionId, DecideAssessmentModerationRequest request) =>
        SendWithStatusAsync<AssessmentModerationResponse>(HttpMethod.Post, $"api/v1/online-assessments/moderation/{revisionId}/decision", request);

    /// <summary>
    /// The payload is a collection carried through SendWithStatusAsync like the single results. A
    /// null collection here means no payload, not an empty list.
    /// </summary>
    public Task<(IReadOnlyCollection<AssessmentRemediationResponse>? Remediations, string? Error)> GenerateAssessmentRemediationAsync(long attemptId, GenerateAssessmentRemediationRequest request) =>
        SendWithStatusAsync<IReadOnlyCollection<AssessmentRemediationResponse>>(HttpMethod.Post, $"api/v1/online-assessments/attempts/{attemptId}/remediation", request);

    /// <summary>
    /// The assessment id is in the path. The pair carries the scheduled notification or a message.
    /// </summary>
    public Task<(AssessmentNotificationResponse? Notification, string? Error)> ScheduleAssessmentNotificationAsync(long assessmentId, ScheduleAssessmentNotificationRequest request) =>
        SendWithStatusAsync<AssessmentNotificationResponse>(HttpMethod.Post, $"api/v1/online-assessments/{assessmentId}/notifications", request);
}
