namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    public static IEndpointRouteBuilder MapAcademicsEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        var h = ExamEndpointHandlers.Instance;
        var group = app.MapGroup($"{apiRoutePrefix}/exams")
            .RequireAuthorization("Roles.Academics");

        group.MapGet("/terms", h.GetExamTerms);
        MapExamSetupRoutes(group);
        MapExaminationWorkflowRoutes(group);
        var generateReportCards = group.MapPost("/terms/{examTermId:long}/report-cards/generate", h.GenerateReportCards);
        generateReportCards.RequireAuthorization("Roles.Admin");
        var publishReportCards = group.MapPost("/terms/{examTermId:long}/report-cards/publish", h.PublishReportCards);
        publishReportCards.RequireAuthorization("Roles.Admin");
        group.MapGet("/terms/{examTermId:long}/analytics", h.GetExamAnalytics);

        var onlineGroup = app.MapGroup($"{apiRoutePrefix}/online-assessments")
            .RequireAuthorization("OnlineAssessment.View");
        onlineGroup.MapGet("/", h.GetOnlineAssessments);
        var assessmentAnalytics = onlineGroup.MapGet("/analytics", h.GetOnlineAssessmentAnalytics);
        assessmentAnalytics.RequireAuthorization("OnlineAssessment.Manage");
        var intelligence = onlineGroup.MapGet("/intelligence", h.GetAssessmentIntelligence);
        intelligence.RequireAuthorization("OnlineAssessment.Manage");
        var upsertQuestionBank = onlineGroup.MapPost("/question-bank", h.SaveQuestionBankQuestion);
        upsertQuestionBank.RequireAuthorization("OnlineAssessment.Manage");
        var upsertBlueprint = onlineGroup.MapPost("/blueprints", h.SaveAssessmentBlueprint);
        upsertBlueprint.RequireAuthorization("OnlineAssessment.Manage");
        var generateBlueprint = onlineGroup.MapPost("/blueprints/generate", h.GenerateBlueprintAssessment);
        generateBlueprint.RequireAuthorization("OnlineAssessment.Manage");
        var submitModeration = onlineGroup.MapPost("/{assessmentId:long}/moderation", h.SubmitAssessmentModeration);
        submitModeration.RequireAuthorization("OnlineAssessment.Manage");
        var decideModeration = onlineGroup.MapPost("/moderation/{revisionId:long}/decision", h.DecideAssessmentModeration);
        decideModeration.RequireAuthorization("Academics.OnlineAssessment.Moderate");
        var generateRemediation = onlineGroup.MapPost("/attempts/{attemptId:long}/remediation", h.GenerateAssessmentRemediation);
        generateRemediation.RequireAuthorization("OnlineAssessment.Manage");
        var scheduleNotification = onlineGroup.MapPost("/{assessmentId:long}/notifications", h.ScheduleAssessmentNotification);
        scheduleNotification.RequireAuthorization("OnlineAssessment.Manage");
        var getAssessment = onlineGroup.MapGet("/{assessmentId:long}", h.GetOnlineAssessmentPaper);
        getAssessment.RequireAuthorization("OnlineAssessment.Manage");
        onlineGroup.MapGet("/{assessmentId:long}/preview-page", h.GetAssessmentPreviewPage);
        var upsertAssessment = onlineGroup.MapPost("/", h.SaveOnlineAssessment);
        upsertAssessment.RequireAuthorization("OnlineAssessment.Manage");
        var importDocument = onlineGroup.MapPost("/import-question-paper", h.ImportOnlineAssessmentDocument);
        importDocument.RequireAuthorization("OnlineAssessment.Manage");
        var publishAssessment = onlineGroup.MapPost("/{assessmentId:long}/publish", h.PublishOnlineAssessment);
        publishAssessment.RequireAuthorization("Academics.OnlineAssessment.Publish");
        var startAttempt = onlineGroup.MapPost("/{assessmentId:long}/attempts", h.StartAssessmentAttempt);
        startAttempt.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var currentQuestion = onlineGroup.MapGet("/attempts/{attemptId:long}/current-question", h.GetCurrentQuestion);
        currentQuestion.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var submitAnswer = onlineGroup.MapPost("/attempts/{attemptId:long}/questions/{attemptQuestionId:long}/answer", h.SubmitOnlineAssessmentAnswer);
        submitAnswer.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var submitAttempt = onlineGroup.MapPost("/attempts/{attemptId:long}/submit", h.SubmitAssessmentAttempt);
        submitAttempt.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        onlineGroup.MapGet("/attempts/{attemptId:long}/result", h.GetOnlineAssessmentResult);

        var identityCards = app.MapGroup($"{apiRoutePrefix}/identity-cards")
            .RequireAuthorization("Roles.Admin");
        identityCards.MapGet("/templates", h.GetIdentityCardTemplates);
        identityCards.MapPost("/templates", h.SaveIdentityCardTemplate);
        identityCards.MapDelete("/templates/{templateId:long}", h.DeleteIdentityCardTemplate);
        identityCards.MapGet("/students", h.GetPrintableIdentityCardStudents);

        var schoolDocuments = app.MapGroup($"{apiRoutePrefix}/school-documents")
            .RequireAuthorization("Roles.Admin");
        schoolDocuments.MapPost("/issue", h.IssueSchoolDocument);

        var timetables = app.MapGroup($"{apiRoutePrefix}/timetables")
            .RequireAuthorization("Roles.TimetableView");
        timetables.MapGet("/current", h.GetTimetable);
        timetables.MapGet("/reports/data", h.GetTimetableReportRows);
        timetables.MapGet("/teacher-subject-crosstab", h.GetTeacherSubjectCrosstab);
        timetables.MapGet("/teacher-period-crossover", h.GetTeacherPeriodCrossover);
        timetables.MapGet("/free-period-matching", h.GetFreePeriodMatching);
        timetables.MapPut("/free-period-matching/assign", h.AssignFreePeriodSlot)
            .RequireAuthorization("Roles.Admin");
        timetables.MapGet("/campus-working-days", h.GetCampusWorkingDays);
        timetables.MapPut("/campus-working-days", h.SaveCampusWorkingDays);
        timetables.MapPut("/teacher-subject-crosstab/allocation", h.ReplaceTeacherSubjectAllocation)
            .RequireAuthorization("Roles.Admin");
        timetables.MapPost("/teacher-subject-crosstab/auto-generate", h.AutoGenerateTimetable)
            .RequireAuthorization("Roles.Admin");
        timetables.MapPost("/", h.CreateTimetable);
        timetables.MapPost("/slots", h.CreateTimetableSlot);
        timetables.MapPost("/{timetableId:long}/generate-slots", h.GenerateTimetableSlots);
        timetables.MapPut("/slots/{slotId:long}", h.UpdateTimetableSlot);

        var studyMaterials = app.MapGroup($"{apiRoutePrefix}/study-materials")
            .RequireAuthorization("Roles.StudyView");
        studyMaterials.MapGet("/", h.GetStudyMaterials);
        studyMaterials.MapGet("/recipient-groups", h.ListRecipientGroups).RequireAuthorization("Roles.StudyManage");
        studyMaterials.MapGet("/{materialId:long}/document", h.GetStudyMaterialDocument);
        studyMaterials.MapPost("/", h.CreateStudyMaterial).RequireAuthorization("Roles.StudyManage");

        var lessonPlans = app.MapGroup($"{apiRoutePrefix}/lesson-plans")
            .RequireAuthorization("Roles.Academics");
        lessonPlans.MapGet("/dashboard", h.GetLessonPlannerDashboard);
        lessonPlans.MapGet("/standards", h.GetCurriculumStandards);
        lessonPlans.MapPost("/standards", h.CreateCurriculumStandard)
            .RequireAuthorization("Roles.Admin");
        lessonPlans.MapGet("/", h.GetLessonPlans);
        lessonPlans.MapGet("/{lessonPlanId:long}", h.GetLessonPlan);
        lessonPlans.MapPost("/", h.SaveLessonPlan);
        lessonPlans.MapPost("/{lessonPlanId:long}/duplicate", h.DuplicateLessonPlan);
        lessonPlans.MapPost("/{lessonPlanId:long}/submit", h.SubmitLessonPlan);
        lessonPlans.MapPost("/{lessonPlanId:long}/review", h.ReviewLessonPlan);
        lessonPlans.MapDelete("/{lessonPlanId:long}", h.DeleteLessonPlan);

        return app;
    }
}
