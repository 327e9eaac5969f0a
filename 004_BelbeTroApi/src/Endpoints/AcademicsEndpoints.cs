/*
 * Registers the HTTP routes for exams, online assessments, identity cards, school documents,
 * timetables, study materials and lesson plans, and sends every route to a handler method on one
 * shared handler object. Each area gets its own route group under the caller's prefix, and the
 * group's authorization policy applies to all of its endpoints. Some endpoints add a second
 * requirement on top of the group policy, and a caller must satisfy both. The method only builds
 * routing metadata; nothing runs until a request matches one of the routes.
 */
namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    /// <summary>
    /// Extension method that returns the same builder so calls can be chained. With a prefix of
    /// "/api", the first route below becomes "/api/exams/terms".
    /// </summary>
    public static IEndpointRouteBuilder MapAcademicsEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // Every route binds a method group on this single instance, so any instance state it holds
        // is shared across all these routes and all requests.
        var handlers = ExamEndpointHandlers.Instance;
        // The "Roles.Academics" policy set here covers every endpoint in this group, including the
        // routes the two helper calls add below.
        var group = app.MapGroup($"{apiRoutePrefix}/exams")
            .RequireAuthorization("Roles.Academics");

        group.MapGet("/terms", handlers.GetExamTerms);
        // The helpers get the group itself rather than the app, so their routes inherit its prefix
        // and policy.
        MapExamSetupRoutes(group);
        MapExaminationWorkflowRoutes(group);
        // The ":long" constraint means a path such as "/terms/abc/report-cards/generate" does not
        // match at all. The request then gets a 404 instead of reaching the handler.
        var generateReportCards = group.MapPost("/terms/{examTermId:long}/report-cards/generate", handlers.GenerateReportCards);
        // Endpoint-level authorization adds to the group policy instead of replacing it, so
        // generating report cards needs both "Roles.Academics" and "Roles.Admin".
        generateReportCards.RequireAuthorization("Roles.Admin");
        var publishReportCards = group.MapPost("/terms/{examTermId:long}/report-cards/publish", handlers.PublishReportCards);
        publishReportCards.RequireAuthorization("Roles.Admin");
        // Analytics carries only the group policy.
        group.MapGet("/terms/{examTermId:long}/analytics", handlers.GetExamAnalytics);

        // Every online-assessment route needs "OnlineAssessment.View". Most routes below add
        // "OnlineAssessment.Manage", but moderation decisions and publishing use their own
        // policies.
        var onlineGroup = app.MapGroup($"{apiRoutePrefix}/online-assessments")
            .RequireAuthorization("OnlineAssessment.View");
        onlineGroup.MapGet("/", handlers.GetOnlineAssessments);
        var assessmentAnalytics = onlineGroup.MapGet("/analytics", handlers.GetOnlineAssessmentAnalytics);
        assessmentAnalytics.RequireAuthorization("OnlineAssessment.Manage");
        var intelligence = onlineGroup.MapGet("/intelligence", handlers.GetAssessmentIntelligence);
        intelligence.RequireAuthorization("OnlineAssessment.Manage");
        var upsertQuestionBank = onlineGroup.MapPost("/question-bank", handlers.SaveQuestionBankQuestion);
        upsertQuestionBank.RequireAuthorization("OnlineAssessment.Manage");
        var upsertBlueprint = onlineGroup.MapPost("/blueprints", handlers.SaveAssessmentBlueprint);
        upsertBlueprint.RequireAuthorization("OnlineAssessment.Manage");
        var generateBlueprint = onlineGroup.MapPost("/blueprints/generate", handlers.GenerateBlueprintAssessment);
        generateBlueprint.RequireAuthorization("OnlineAssessment.Manage");
        var submitModeration = onlineGroup.MapPost("/{assessmentId:long}/moderation", handlers.SubmitAssessmentModeration);
        submitModeration.RequireAuthorization("OnlineAssessment.Manage");
        // Submitting for moderation needs the Manage policy, but deciding on a revision needs the
        // separate Moderate policy. The decision route is keyed by revision id, not assessment id.
        var decideModeration = onlineGroup.MapPost("/moderation/{revisionId:long}/decision", handlers.DecideAssessmentModeration);
        decideModeration.RequireAuthorization("Academics.OnlineAssessment.Moderate");
        var generateRemediation = onlineGroup.MapPost("/attempts/{attemptId:long}/remediation", handlers.GenerateAssessmentRemediation);
        generateRemediation.RequireAuthorization("OnlineAssessment.Manage");
        var scheduleNotification = onlineGroup.MapPost("/{assessmentId:long}/notifications", handlers.ScheduleAssessmentNotification);
        scheduleNotification.RequireAuthorization("OnlineAssessment.Manage");
        // The literal segment in "/analytics" outranks this parameter route under route
        // precedence, and "analytics" would fail the long constraint anyway. Registration order
        // therefore does not decide which route matches.
        var getAssessment = onlineGroup.MapGet("/{assessmentId:long}", handlers.GetOnlineAssessmentPaper);
        getAssessment.RequireAuthorization("OnlineAssessment.Manage");
        // The preview page needs only the group's View policy.
        onlineGroup.MapGet("/{assessmentId:long}/preview-page", handlers.GetAssessmentPreviewPage);
        var upsertAssessment = onlineGroup.MapPost("/", handlers.SaveOnlineAssessment);
        upsertAssessment.RequireAuthorization("OnlineAssessment.Manage");
        var importDocument = onlineGroup.MapPost("/import-question-paper", handlers.ImportOnlineAssessmentDocument);
        importDocument.RequireAuthorization("OnlineAssessment.Manage");
        var publishAssessment = onlineGroup.MapPost("/{assessmentId:long}/publish", handlers.PublishOnlineAssessment);
        publishAssessment.RequireAuthorization("Academics.OnlineAssessment.Publish");
        var startAttempt = onlineGroup.MapPost("/{assessmentId:long}/attempts", handlers.StartAssessmentAttempt);
        // This is a role check rather than a named policy, so the user must be in the "Student"
        // role and also pass the group's View policy. The same pairing applies to the next three
        // attempt routes.
        startAttempt.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var currentQuestion = onlineGroup.MapGet("/attempts/{attemptId:long}/current-question", handlers.GetCurrentQuestion);
        currentQuestion.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var submitAnswer = onlineGroup.MapPost("/attempts/{attemptId:long}/questions/{attemptQuestionId:long}/answer", handlers.SubmitOnlineAssessmentAnswer);
        submitAnswer.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        var submitAttempt = onlineGroup.MapPost("/attempts/{attemptId:long}/submit", handlers.SubmitAssessmentAttempt);
        submitAttempt.RequireAuthorization(new Microsoft.AspNetCore.Authorization.AuthorizeAttribute { Roles = "Student" });
        // Fetching a result needs only the View policy, with no Student role check.
        onlineGroup.MapGet("/attempts/{attemptId:long}/result", handlers.GetOnlineAssessmentResult);

        // Every template and student-listing route here, including the template delete, is gated
        // by "Roles.Admin" alone.
        var identityCards = app.MapGroup($"{apiRoutePrefix}/identity-cards")
            .RequireAuthorization("Roles.Admin");
        identityCards.MapGet("/templates", handlers.GetIdentityCardTemplates);
        identityCards.MapPost("/templates", handlers.SaveIdentityCardTemplate);
        identityCards.MapDelete("/templates/{templateId:long}", handlers.DeleteIdentityCardTemplate);
        identityCards.MapGet("/students", handlers.GetPrintableIdentityCardStudents);

        var schoolDocuments = app.MapGroup($"{apiRoutePrefix}/school-documents")
            .RequireAuthorization("Roles.Admin");
        schoolDocuments.MapPost("/issue", handlers.IssueSchoolDocument);

        // Only free-period assignment, allocation replacement and auto-generation add
        // "Roles.Admin". The other write routes here, such as saving working days and creating or
        // updating slots, need only "Roles.TimetableView".
        var timetables = app.MapGroup($"{apiRoutePrefix}/timetables")
            .RequireAuthorization("Roles.TimetableView");
        timetables.MapGet("/current", handlers.GetTimetable);
        timetables.MapGet("/reports/data", handlers.GetTimetableReportRows);
        timetables.MapGet("/teacher-subject-crosstab", handlers.GetTeacherSubjectCrosstab);
        timetables.MapGet("/teacher-period-crossover", handlers.GetTeacherPeriodCrossover);
        timetables.MapGet("/free-period-matching", handlers.GetFreePeriodMatching);
        timetables.MapPut("/free-period-matching/assign", handlers.AssignFreePeriodSlot)
            .RequireAuthorization("Roles.Admin");
        timetables.MapGet("/campus-working-days", handlers.GetCampusWorkingDays);
        timetables.MapPut("/campus-working-days", handlers.SaveCampusWorkingDays);
        timetables.MapPut("/teacher-subject-crosstab/allocation", handlers.ReplaceTeacherSubjectAllocation)
            .RequireAuthorization("Roles.Admin");
        timetables.MapPost("/teacher-subject-crosstab/auto-generate", handlers.AutoGenerateTimetable)
            .RequireAuthorization("Roles.Admin");
        timetables.MapPost("/", handlers.CreateTimetable);
        timetables.MapPost("/slots", handlers.CreateTimetableSlot);
        timetables.MapPost("/{timetableId:long}/generate-slots", handlers.GenerateTimetableSlots);
        timetables.MapPut("/slots/{slotId:long}", handlers.UpdateTimetableSlot);

        var studyMaterials = app.MapGroup($"{apiRoutePrefix}/study-materials")
            .RequireAuthorization("Roles.StudyView");
        studyMaterials.MapGet("/", handlers.GetStudyMaterials);
        // Listing recipient groups and creating material need both "Roles.StudyView" and
        // "Roles.StudyManage". Listing materials and fetching a document need View only.
        studyMaterials.MapGet("/recipient-groups", handlers.ListRecipientGroups).RequireAuthorization("Roles.StudyManage");
        studyMaterials.MapGet("/{materialId:long}/document", handlers.GetStudyMaterialDocument);
        studyMaterials.MapPost("/", handlers.CreateStudyMaterial).RequireAuthorization("Roles.StudyManage");

        // Only creating a curriculum standard adds "Roles.Admin". Saving, duplicating, submitting,
        // reviewing and deleting lesson plans carry the group's "Roles.Academics" policy alone.
        var lessonPlans = app.MapGroup($"{apiRoutePrefix}/lesson-plans")
            .RequireAuthorization("Roles.Academics");
        lessonPlans.MapGet("/dashboard", handlers.GetLessonPlannerDashboard);
        lessonPlans.MapGet("/standards", handlers.GetCurriculumStandards);
        lessonPlans.MapPost("/standards", handlers.CreateCurriculumStandard)
            .RequireAuthorization("Roles.Admin");
        lessonPlans.MapGet("/", handlers.GetLessonPlans);
        lessonPlans.MapGet("/{lessonPlanId:long}", handlers.GetLessonPlan);
        lessonPlans.MapPost("/", handlers.SaveLessonPlan);
        lessonPlans.MapPost("/{lessonPlanId:long}/duplicate", handlers.DuplicateLessonPlan);
        lessonPlans.MapPost("/{lessonPlanId:long}/submit", handlers.SubmitLessonPlan);
        lessonPlans.MapPost("/{lessonPlanId:long}/review", handlers.ReviewLessonPlan);
        lessonPlans.MapDelete("/{lessonPlanId:long}", handlers.DeleteLessonPlan);

        // Returning the builder lets the caller chain further mapping calls.
        return app;
    }
}
