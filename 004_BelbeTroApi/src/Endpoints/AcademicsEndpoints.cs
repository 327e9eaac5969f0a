using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.AdminSettings.Application;
using BelbeTro.Api.Infrastructure.Users;
using BelbeTro.Communication.Application;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Contracts.Results;

namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    public static IEndpointRouteBuilder MapAcademicsEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        var group = app.MapGroup($"{apiRoutePrefix}/exams")
            .RequireAuthorization("Roles.Academics");

        group.MapGet("/terms", async (long? schoolId, HttpContext http, IAcademicService exams, CancellationToken ct) =>
            UsersEndpointHelpers.ActorSchoolId(http) is { } actorSchoolId and > 0
                ? Results.Ok((await exams.ListExamTermsAsync(actorSchoolId, ct)).ToList())
                : Results.Ok((await exams.ListExamTermsAsync(schoolId, ct)).ToList()));
        group.MapGet("/overview", async (long? schoolId, long? academicSessionId, long? examTermId, HttpContext http, IAcademicService exams, CancellationToken ct) =>
            UsersEndpointHelpers.ActorSchoolId(http) is { } actorSchoolId and > 0
                ? Results.Ok(await exams.GetExamOverviewAsync(actorSchoolId, academicSessionId, examTermId, ct))
                : Results.Ok(await exams.GetExamOverviewAsync(schoolId, academicSessionId, examTermId, ct)));
        group.MapPost("/terms", async (CreateExamTermRequest request, IAcademicService exams, CancellationToken ct) => (await exams.UpsertExamTermAsync(null, request, ct)).ToResult());
        group.MapPut("/terms/{examTermId:long}", async (long examTermId, CreateExamTermRequest request, IAcademicService exams, CancellationToken ct) => (await exams.UpsertExamTermAsync(examTermId, request, ct)).ToResult());
        group.MapDelete("/terms/{examTermId:long}", async (long examTermId, IAcademicService exams, CancellationToken ct) => (await exams.DeleteExamTermAsync(examTermId, ct)).ToResult());
        group.MapPost("/", async (CreateExamRequest request, IAcademicService exams, CancellationToken ct) => (await exams.CreateExamAsync(request, ct)).ToResult());
        group.MapPut("/{examId:long}", async (long examId, CreateExamRequest request, IAcademicService exams, CancellationToken ct) => (await exams.UpdateExamAsync(examId, request, ct)).ToResult());
        group.MapDelete("/{examId:long}", async (long examId, IAcademicService exams, CancellationToken ct) => (await exams.DeleteExamAsync(examId, ct)).ToResult());
        group.MapGet("/grade-scales", async (IAcademicService exams, CancellationToken ct) =>
            Results.Ok(await exams.ListExamGradeScalesAsync(null, ct)));
        group.MapGet("/grade-schemes", async (IAcademicService exams, CancellationToken ct) =>
            Results.Ok((await exams.ListExamGradeSchemesAsync(null, ct)).ToList()));
        group.MapPost("/grade-schemes", async (CreateExamGradeSchemeRequest request, IAcademicService exams, CancellationToken ct) => (await exams.CreateExamGradeSchemeAsync(request, ct)).ToResult());
        group.MapPut("/grade-schemes/{gradeSchemeId:long}/bands", async (long gradeSchemeId, ReplaceExamGradeScaleRequest request, IAcademicService exams, CancellationToken ct) => (await exams.ReplaceExamGradeSchemeBandsAsync(gradeSchemeId, request, ct)).ToResult());
        group.MapPost("/grade-scales", async (CreateExamGradeScaleRequest request, IAcademicService exams, CancellationToken ct) => (await exams.CreateExamGradeScaleAsync(request, ct)).ToResult());
        group.MapPut("/grade-scales/{gradeScaleId:long}", async (long gradeScaleId, CreateExamGradeScaleRequest request, IAcademicService exams, CancellationToken ct) => (await exams.UpdateExamGradeScaleAsync(gradeScaleId, request, ct)).ToResult());
        group.MapDelete("/grade-scales/{gradeScaleId:long}", async (long gradeScaleId, IAcademicService exams, CancellationToken ct) => (await exams.DeleteExamGradeScaleAsync(gradeScaleId, ct)).ToResult());
        group.MapPost("/marks", async (CreateExamMarkRequest request, IAcademicService exams, CancellationToken ct) => (await exams.UpsertExamMarkAsync(request, ct)).ToResult());
        group.MapGet("/dashboard", async (HttpContext http, IExamManagementService examManagement, CancellationToken ct) =>
            UsersEndpointHelpers.ActorSchoolId(http) is { } actorSchoolId and > 0
                ? Results.Ok(await examManagement.GetOperationsDashboardAsync(actorSchoolId, ct))
                : Results.Ok(await examManagement.GetOperationsDashboardAsync(null, ct)));
        group.MapGet("/reports/data", async (long? schoolId, long? examTermId, HttpContext http, IExamManagementService examManagement, CancellationToken ct) =>
            UsersEndpointHelpers.ActorSchoolId(http) is { } actorSchoolId and > 0
                ? Results.Ok((await examManagement.GetConsolidatedMarkSheetReportAsync(actorSchoolId, examTermId, ct)).ToList())
                : Results.Ok((await examManagement.GetConsolidatedMarkSheetReportAsync(schoolId, examTermId, ct)).ToList()));
        group.MapGet("/halls", async (long? schoolId, HttpContext http, IExamManagementService examManagement, CancellationToken ct) =>
            UsersEndpointHelpers.ActorSchoolId(http) is { } actorSchoolId and > 0
                ? Results.Ok((await examManagement.ListExamHallsAsync(actorSchoolId, ct)).ToList())
                : Results.Ok((await examManagement.ListExamHallsAsync(schoolId, ct)).ToList()));
        var manageHalls = group.MapPost("/halls", async (SaveExamHallRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.SaveExamHallAsync(null, request, ct)).ToResult());
        manageHalls.RequireAuthorization("Roles.Admin");
        var manageHallsById = group.MapPut("/halls/{examHallId:long}", async (long examHallId, SaveExamHallRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.SaveExamHallAsync(examHallId, request, ct)).ToResult());
        manageHallsById.RequireAuthorization("Roles.Admin");
        var deleteHalls = group.MapDelete("/halls/{examHallId:long}", async (long examHallId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.DeleteExamHallAsync(examHallId, ct)).ToResult());
        deleteHalls.RequireAuthorization("Roles.Admin");
        group.MapGet("/schedule", async (long? schoolId, long? academicSessionId, long? examTermId, long? examId, HttpContext http, IExamManagementService examManagement, CancellationToken ct) =>
            UsersEndpointHelpers.ActorSchoolId(http) is { } actorSchoolId and > 0
                ? Results.Ok((await examManagement.ListExamSchedulesAsync(actorSchoolId, academicSessionId, examTermId, examId, ct)).ToList())
                : Results.Ok((await examManagement.ListExamSchedulesAsync(schoolId, academicSessionId, examTermId, examId, ct)).ToList()));
        group.MapPost("/schedule", async (CreateExamScheduleRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.CreateExamScheduleAsync(request, ct)).ToResult());
        group.MapPost("/schedule/intelligent/preview", async (IntelligentDatesheetRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.PreviewIntelligentDatesheetAsync(request, ct)).ToResult());
        var generateIntelligentDatesheet = group.MapPost("/schedule/intelligent/generate", async (IntelligentDatesheetRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GenerateIntelligentDatesheetAsync(request, ct)).ToResult());
        generateIntelligentDatesheet.RequireAuthorization("Roles.Admin");
        var publishDatesheet = group.MapPost("/schedule/publish", async (DatesheetScopeRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.PublishDatesheetAsync(request, ct)).ToResult());
        publishDatesheet.RequireAuthorization("Roles.Admin");
        var discardDraftDatesheet = group.MapPost("/schedule/draft/delete", async (DatesheetScopeRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.DiscardDraftDatesheetAsync(request, ct)).ToResult());
        discardDraftDatesheet.RequireAuthorization("Roles.Admin");
        var assignSubject = group.MapPost("/subject-teacher-assignments", async (SaveSubjectTeacherAssignmentRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.UpsertSubjectTeacherAssignmentAsync(request, ct)).ToResult());
        assignSubject.RequireAuthorization("Roles.Admin");
        group.MapPut("/schedule/{examId:long}", async (long examId, CreateExamScheduleRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.UpdateExamScheduleAsync(examId, request, ct)).ToResult());
        var deleteSchedule = group.MapDelete("/schedule/{examId:long}", async (long examId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.DeleteExamScheduleAsync(examId, ct)).ToResult());
        deleteSchedule.RequireAuthorization("Roles.Admin");
        var publishExamAgendaItem = group.MapPut("/schedule/{examId:long}/publish", async (long examId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.PublishExamAgendaItemAsync(examId, ct)).ToResult());
        publishExamAgendaItem.RequireAuthorization("Roles.Admin");
        var availableExams = group.MapGet("/marks/available-exams", async (HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.ListMarkEntryOptionsAsync(UsersEndpointHelpers.ActorSchoolId(http), ct)).ToResult());
        availableExams.RequireAuthorization("Roles.Marks");
        var getMarks = group.MapGet("/{examId:long}/marks", async (long examId, HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GetExamMarkSheetAsync(UsersEndpointHelpers.ActorSchoolId(http), examId, ct)).ToResult());
        getMarks.RequireAuthorization("Roles.Marks");
        var saveMarks = group.MapPut("/{examId:long}/marks", async (long examId, SaveExamMarksRequest request, HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.SaveExamMarksAsync(examId, request, http, ct)).ToResult());
        saveMarks.RequireAuthorization("Roles.Academics");
        var lockMarks = group.MapPost("/{examId:long}/marks/lock", async (long examId, HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.LockExamMarksAsync(examId, http, ct)).ToResult());
        lockMarks.RequireAuthorization("Roles.Academics");
        var approveResult = group.MapPost("/{examId:long}/approve", async (long examId, long? examTermId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.ApproveExamResultAsync(examId, examTermId, ct)).ToResult());
        approveResult.RequireAuthorization("Roles.Examiner");
        group.MapGet("/terms/{examTermId:long}/eligibility", async (long examTermId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GetExamEligibilityAsync(examTermId, ct)).ToResult());
        var subjectEligibilityRules = group.MapGet("/terms/{examTermId:long}/subject-eligibility-rules", async (long examTermId, HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.ListSubjectEligibilityRulesAsync(UsersEndpointHelpers.EnforcedSchoolId(http, 0), examTermId, ct)).ToResult());
        subjectEligibilityRules.RequireAuthorization("Roles.Academics");
        var saveSubjectEligibilityRule = group.MapPut("/{examId:long}/subject-eligibility-rule", async (long examId, SaveSubjectEligibilityRuleRequest request, HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.UpsertSubjectEligibilityRuleAsync(UsersEndpointHelpers.EnforcedSchoolId(http, request.SchoolId), examId, request, ct)).ToResult());
        saveSubjectEligibilityRule.RequireAuthorization("Roles.Academics");
        var subjectEligibilityStudents = group.MapGet("/{examId:long}/subject-eligibility/students", async (long examId, HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.ListSubjectEligibilityReportAsync(UsersEndpointHelpers.ActorSchoolId(http), examId, ct)).ToResult());
        subjectEligibilityStudents.RequireAuthorization("Roles.Academics");
        var updateSubjectEligibility = group.MapPut("/{examId:long}/subject-eligibility/students/{studentId:long}", async (long examId, long studentId, UpdateSubjectEligibilityRequest request, HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.UpsertStudentSubjectEligibilityAsync(UsersEndpointHelpers.ActorSchoolId(http), examId, studentId, request, ct)).ToResult());
        updateSubjectEligibility.RequireAuthorization("Roles.Academics");
        var reissueAdmitCard = group.MapPost("/terms/{examTermId:long}/students/{studentId:long}/admit-card/reissue", async (long examTermId, long studentId, HttpContext http, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.ReissueAdmitCardAsync(UsersEndpointHelpers.ActorSchoolId(http), examTermId, studentId, ct)).ToResult());
        reissueAdmitCard.RequireAuthorization("Roles.Academics");
        var generateAdmitCards = group.MapPost("/terms/{examTermId:long}/admit-cards/generate", async (long examTermId, GenerateAdmitCardsRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GenerateAdmitCardsAsync(examTermId, request, ct)).ToResult());
        generateAdmitCards.RequireAuthorization("Roles.Admin");
        group.MapGet("/{examId:long}/seating", async (long examId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GetExamSeatingPlanAsync(examId, ct)).ToResult());
        var generateSeatingPlan = group.MapPost("/seating/generate", async (GenerateSeatingPlanRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GenerateSeatingPlanAsync(request, ct)).ToResult());
        generateSeatingPlan.RequireAuthorization("Roles.Admin");
        group.MapGet("/terms/{examTermId:long}/report-cards", async (long examTermId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.ListReportCardsAsync(examTermId, ct)).ToResult());
        group.MapGet("/terms/{examTermId:long}/report-cards/print", async (long examTermId, long? academicYearId, long? classId, long? sectionId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GetReportCardPrintDataAsync(examTermId, academicYearId, classId, sectionId, ct)).ToResult());
        var generateReportCards = group.MapPost("/terms/{examTermId:long}/report-cards/generate", async (long examTermId, GenerateReportCardsRequest request, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GenerateReportCardsAsync(examTermId, request, ct)).ToResult());
        generateReportCards.RequireAuthorization("Roles.Admin");
        var publishReportCards = group.MapPost("/terms/{examTermId:long}/report-cards/publish", async (long examTermId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.PublishReportCardsAsync(examTermId, ct)).ToResult());
        publishReportCards.RequireAuthorization("Roles.Admin");
        group.MapGet("/terms/{examTermId:long}/analytics", async (long examTermId, IExamManagementService examManagement, CancellationToken ct) => (await examManagement.GetExamAnalyticsAsync(examTermId, ct)).ToResult());

        var onlineGroup = app.MapGroup($"{apiRoutePrefix}/online-assessments")
            .RequireAuthorization("OnlineAssessment.View");
        onlineGroup.MapGet("/", async (HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.ListAssessmentsAsync(http, ct)).ToResult());
        var assessmentAnalytics = onlineGroup.MapGet("/analytics", async (HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.GetAssessmentAnalyticsAsync(http, ct)).ToResult());
        assessmentAnalytics.RequireAuthorization("OnlineAssessment.Manage");
        var intelligence = onlineGroup.MapGet("/intelligence", async (HttpContext http, IOnlineAssessmentIntelligenceService intelligenceService, CancellationToken ct) => (await intelligenceService.GetGovernanceSnapshotAsync(http, ct)).ToResult());
        intelligence.RequireAuthorization("OnlineAssessment.Manage");
        var upsertQuestionBank = onlineGroup.MapPost("/question-bank", async (SaveAssessmentBankQuestionRequest request, HttpContext http, IOnlineAssessmentIntelligenceService intelligenceService, CancellationToken ct) => (await intelligenceService.UpsertBankQuestionAsync(request, http, ct)).ToResult());
        upsertQuestionBank.RequireAuthorization("OnlineAssessment.Manage");
        var upsertBlueprint = onlineGroup.MapPost("/blueprints", async (SaveAssessmentBlueprintRequest request, HttpContext http, IOnlineAssessmentIntelligenceService intelligenceService, CancellationToken ct) => (await intelligenceService.UpsertBlueprintAsync(request, http, ct)).ToResult());
        upsertBlueprint.RequireAuthorization("OnlineAssessment.Manage");
        var generateBlueprint = onlineGroup.MapPost("/blueprints/generate", async (GenerateBlueprintAssessmentRequest request, HttpContext http, IOnlineAssessmentIntelligenceService intelligenceService, CancellationToken ct) => (await intelligenceService.GenerateBlueprintAssessmentAsync(request, http, ct)).ToResult());
        generateBlueprint.RequireAuthorization("OnlineAssessment.Manage");
        var submitModeration = onlineGroup.MapPost("/{assessmentId:long}/moderation", async (long assessmentId, SubmitAssessmentModerationRequest request, HttpContext http, IOnlineAssessmentIntelligenceService intelligenceService, CancellationToken ct) => (await intelligenceService.SubmitModerationAsync(assessmentId, request, http, ct)).ToResult());
        submitModeration.RequireAuthorization("OnlineAssessment.Manage");
        var decideModeration = onlineGroup.MapPost("/moderation/{revisionId:long}/decision", async (long revisionId, DecideAssessmentModerationRequest request, HttpContext http, IOnlineAssessmentIntelligenceService intelligenceService, CancellationToken ct) => (await intelligenceService.DecideModerationAsync(revisionId, request, http, ct)).ToResult());
        decideModeration.RequireAuthorization("Academics.OnlineAssessment.Moderate");
        var generateRemediation = onlineGroup.MapPost("/attempts/{attemptId:long}/remediation", async (long attemptId, GenerateAssessmentRemediationRequest request, HttpContext http, IOnlineAssessmentIntelligenceService intelligenceService, CancellationToken ct) => (await intelligenceService.GenerateRemediationAsync(attemptId, request, http, ct)).ToResult());
        generateRemediation.RequireAuthorization("OnlineAssessment.Manage");
        var scheduleNotification = onlineGroup.MapPost("/{assessmentId:long}/notifications", async (long assessmentId, ScheduleAssessmentNotificationRequest request, HttpContext http, IOnlineAssessmentIntelligenceService intelligenceService, CancellationToken ct) => (await intelligenceService.ScheduleNotificationAsync(assessmentId, request, http, ct)).ToResult());
        scheduleNotification.RequireAuthorization("OnlineAssessment.Manage");
        var getAssessment = onlineGroup.MapGet("/{assessmentId:long}", async (long assessmentId, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.GetAssessmentAsync(assessmentId, http, ct)).ToResult());
        getAssessment.RequireAuthorization("OnlineAssessment.Manage");
        onlineGroup.MapGet("/{assessmentId:long}/preview-page", async (long assessmentId, int page, int pageSize, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.GetPreviewQuestionPageAsync(assessmentId, http, page, pageSize, ct)).ToResult());
        var upsertAssessment = onlineGroup.MapPost("/", async (SaveOnlineAssessmentRequest request, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.UpsertAssessmentAsync(request, http, ct)).ToResult());
        upsertAssessment.RequireAuthorization("OnlineAssessment.Manage");
        var importDocument = onlineGroup.MapPost("/import-question-paper", (OnlineAssessmentDocumentRequest request) => Results.Ok(ApiResult<DocumentQuestionImportPreview>.Success(new(
            request.FileName ?? "quiz-import", request.ContentType ?? "application/octet-stream", null, "Document parsing is enabled by configuring the external import worker."))));
        importDocument.RequireAuthorization("OnlineAssessment.Manage");
        var publishAssessment = onlineGroup.MapPost("/{assessmentId:long}/publish", async (long assessmentId, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.PublishAssessmentAsync(assessmentId, http, ct)).ToResult());
        publishAssessment.RequireAuthorization("Academics.OnlineAssessment.Publish");
        var startAttempt = onlineGroup.MapPost("/{assessmentId:long}/attempts", async (long assessmentId, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.StartAttemptAsync(assessmentId, http, ct)).ToResult());
        startAttempt.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var currentQuestion = onlineGroup.MapGet("/attempts/{attemptId:long}/current-question", async (long attemptId, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.GetCurrentQuestionAsync(attemptId, http, ct)).ToResult());
        currentQuestion.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var submitAnswer = onlineGroup.MapPost("/attempts/{attemptId:long}/questions/{attemptQuestionId:long}/answer", async (long attemptId, long attemptQuestionId, SubmitOnlineAssessmentAnswerRequest request, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.SubmitAnswerAsync(attemptId, attemptQuestionId, request, http, ct)).ToResult());
        submitAnswer.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var submitAttempt = onlineGroup.MapPost("/attempts/{attemptId:long}/submit", async (long attemptId, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.SubmitAttemptAsync(attemptId, http, ct)).ToResult());
        submitAttempt.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        onlineGroup.MapGet("/attempts/{attemptId:long}/result", async (long attemptId, HttpContext http, IOnlineAssessmentService assessments, CancellationToken ct) =>
            (await assessments.GetAttemptResultAsync(attemptId, http, ct)).ToResult());

        var identityCards = app.MapGroup($"{apiRoutePrefix}/identity-cards")
            .RequireAuthorization("Roles.Admin");
        identityCards.MapGet("/templates", async (IIdentityCardService service, CancellationToken ct) => (await service.ListTemplatesAsync(ct)).ToResult());
        identityCards.MapPost("/templates", async (SaveIdentityCardTemplateRequest request, HttpContext http, IIdentityCardService service, CancellationToken ct) => (await service.UpsertTemplateAsync(request, http, ct)).ToResult());
        identityCards.MapDelete("/templates/{templateId:long}", async (long templateId, IIdentityCardService service, CancellationToken ct) => (await service.DeleteTemplateAsync(templateId, ct)).ToResult());
        identityCards.MapGet("/students", async (long? schoolId, long? academicYearId, long? studentId, string? status, int? take, IIdentityCardService service, CancellationToken ct) => (await service.ListStudentsAsync(schoolId, academicYearId, studentId, ApiRequestParser.TryParseEnum<IdentityCardStatus>(status), take, ct)).ToResult());

        var schoolDocuments = app.MapGroup($"{apiRoutePrefix}/school-documents")
            .RequireAuthorization("Roles.Admin");
        schoolDocuments.MapPost("/issue", async (IssueSchoolDocumentRequest request, HttpContext http, IAcademicService service, CancellationToken ct) => (await service.IssueSchoolDocumentAsync(request, http, ct)).ToResult());

        var timetables = app.MapGroup($"{apiRoutePrefix}/timetables")
            .RequireAuthorization("Roles.TimetableView");
        timetables.MapGet("/current", async (long schoolId, long academicSessionId, long? classId, HttpContext http, IAcademicService timetableService, CancellationToken ct) => (await timetableService.GetCurrentMasterTimetableAsync(schoolId, academicSessionId, UsersEndpointHelpers.ActorSchoolId(http), ct)).ToResult());
        timetables.MapGet("/reports/data", async (long? schoolId, long? academicSessionId, HttpContext http, IAcademicService timetableService, CancellationToken ct) => (await timetableService.ListTimetableReportDataAsync(schoolId, academicSessionId, UsersEndpointHelpers.ActorSchoolId(http), ct)).ToResult());
        timetables.MapGet("/teacher-subject-crosstab", async (long academicSessionId, HttpContext http, IAcademicService timetableService, CancellationToken ct) => (await timetableService.GetTeacherSubjectCrosstabAsync(academicSessionId, UsersEndpointHelpers.ActorSchoolId(http), ct)).ToResult());
        timetables.MapGet("/teacher-period-crossover", async (long academicSessionId, int? periodNumber, HttpContext http, IAcademicService timetableService, CancellationToken ct) => (await timetableService.GetTeacherPeriodCrossoverAsync(academicSessionId, periodNumber, UsersEndpointHelpers.ActorSchoolId(http), ct)).ToResult());
        timetables.MapGet("/free-period-matching", async (long academicSessionId, HttpContext http, IAcademicService timetableService, CancellationToken ct) => (await timetableService.ListFreePeriodMatchingAsync(academicSessionId, UsersEndpointHelpers.ActorSchoolId(http), ct)).ToResult());
        timetables.MapPut("/free-period-matching/assign", async (AssignFreePeriodSlotRequest request, IAcademicService timetableService, CancellationToken ct) => (await timetableService.AssignFreePeriodMatchAsync(request, ct)).ToResult())
            .RequireAuthorization("Roles.Admin");
        timetables.MapGet("/campus-working-days", async (long schoolId, HttpContext http, IAcademicService timetableService, CancellationToken ct) => (await timetableService.ListCampusWorkingDaysAsync(schoolId, UsersEndpointHelpers.ActorSchoolId(http), ct)).ToResult());
        timetables.MapPut("/campus-working-days", async (SaveCampusWorkingDaysRequest request, HttpContext http, IAcademicService timetableService, CancellationToken ct) => (await timetableService.ReplaceCampusWorkingDaysAsync(request, UsersEndpointHelpers.ActorSchoolId(http), ct)).ToResult());
        timetables.MapPut("/teacher-subject-crosstab/allocation", async (ReplaceTeacherSubjectAllocationRequest request, IAcademicService timetableService, CancellationToken ct) => (await timetableService.ReplaceTeacherSubjectAllocationAsync(request, ct)).ToResult())
            .RequireAuthorization("Roles.Admin");
        timetables.MapPost("/teacher-subject-crosstab/auto-generate", async (AutoGenerateTimetableRequest request, HttpContext http, IAcademicService timetableService, CancellationToken ct) => (await timetableService.AutoGenerateCrosstabTimetableAsync(request, UsersEndpointHelpers.ActorSchoolId(http), UsersEndpointHelpers.CurrentUserName(http), ct)).ToResult())
            .RequireAuthorization("Roles.Admin");
        timetables.MapPost("/", async (CreateTimetableRequest request, IAcademicService timetableService, CancellationToken ct) => (await timetableService.CreateMasterTimetableAsync(request, ct)).ToResult());
        timetables.MapPost("/slots", async (CreateTimetableSlotRequest request, IAcademicService timetableService, CancellationToken ct) => (await timetableService.CreateTimetableSlotAsync(request, ct)).ToResult());
        timetables.MapPost("/{timetableId:long}/generate-slots", async (long timetableId, GenerateTimetableSlotsRequest request, IAcademicService timetableService, CancellationToken ct) => (await timetableService.GenerateTimetableSlotsAsync(timetableId, request, ct)).ToResult());
        timetables.MapPut("/slots/{slotId:long}", async (long slotId, UpdateTimetableSlotRequest request, IAcademicService timetableService, CancellationToken ct) => (await timetableService.UpdateTimetableSlotAsync(slotId, request, ct)).ToResult());

        var studyMaterials = app.MapGroup($"{apiRoutePrefix}/study-materials")
            .RequireAuthorization("Roles.StudyView");
        studyMaterials.MapGet("/", async (long? schoolId, long? classId, long? sectionId, long? subjectId, int take, HttpContext http, IAcademicService studyService, CancellationToken ct) => (await studyService.ListStudyMaterialsAsync(schoolId, classId, sectionId, subjectId, take, http, ct)).ToResult());
        studyMaterials.MapGet("/recipient-groups", async (HttpContext http, IEngagementClient engagementClient, CancellationToken ct) => (await engagementClient.ListRecipientGroupsAsync(http, ct))).RequireAuthorization("Roles.StudyManage");
        studyMaterials.MapGet("/{materialId:long}/document", async (long materialId, HttpContext http, IAcademicService studyService, CancellationToken ct) => (await studyService.GetStudyMaterialDocumentAsync(materialId, http, ct)).ToResult());
        studyMaterials.MapPost("/", async (CreateStudyMaterialRequest request, HttpContext http, IAcademicService studyService, CancellationToken ct) => (await studyService.CreateStudyMaterialAsync(request, http, ct)).ToResult()).RequireAuthorization("Roles.StudyManage");

        var lessonPlans = app.MapGroup($"{apiRoutePrefix}/lesson-plans")
            .RequireAuthorization("Roles.Academics");
        lessonPlans.MapGet("/dashboard", async (HttpContext http, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.GetDashboardAsync(http, ct)).ToResult());
        lessonPlans.MapGet("/standards", async (long? schoolId, long? academicSessionId, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.ListStandardsAsync(schoolId, academicSessionId, ct)).ToResult());
        lessonPlans.MapPost("/standards", async (CreateCurriculumStandardRequest request, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.CreateStandardAsync(request, ct)).ToResult())
            .RequireAuthorization("Roles.Admin");
        lessonPlans.MapGet("/", async (long? schoolId, long? subjectId, long? academicSessionId, string? status, DateTime? fromDate, DateTime? toDate, int take, HttpContext http, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.ListLessonPlansAsync(schoolId, subjectId, academicSessionId, status, fromDate, toDate, take, http, ct)).ToResult());
        lessonPlans.MapGet("/{lessonPlanId:long}", async (long lessonPlanId, HttpContext http, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.GetLessonPlanAsync(lessonPlanId, http, ct)).ToResult());
        lessonPlans.MapPost("/", async (SaveLessonPlanRequest request, HttpContext http, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.SaveLessonPlanAsync(request, http, ct)).ToResult());
        lessonPlans.MapPost("/{lessonPlanId:long}/duplicate", async (long lessonPlanId, int periods, HttpContext http, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.DuplicateLessonPlanAsync(lessonPlanId, periods, http, ct)).ToResult());
        lessonPlans.MapPost("/{lessonPlanId:long}/submit", async (long lessonPlanId, HttpContext http, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.SubmitLessonPlanAsync(lessonPlanId, http, ct)).ToResult());
        lessonPlans.MapPost("/{lessonPlanId:long}/review", async (long lessonPlanId, ReviewLessonPlanRequest request, HttpContext http, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.ReviewLessonPlanAsync(lessonPlanId, request, http, ct)).ToResult());
        lessonPlans.MapDelete("/{lessonPlanId:long}", async (long lessonPlanId, HttpContext http, ILessonPlannerService lessonPlanner, CancellationToken ct) => (await lessonPlanner.DeleteLessonPlanAsync(lessonPlanId, http, ct)).ToResult());

        return app;
    }
}
