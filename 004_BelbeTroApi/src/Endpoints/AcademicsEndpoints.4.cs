using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Authorization;
using BelbeTro.Shared.Contracts;
using BelbeTro.Shared.Http;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    public static IEndpointRouteBuilder MapAcademicsEndpoints(this IEndpointRouteBuilder app)
    {
        var group = app.MapGroup("/api/v1/academics")
            .WithTags("Academics")
            .RequireAuthorization();

        group.MapPost("/examinations/datesheets", async (CreateDatesheetRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreateDatesheetAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
        })
      .RequirePermission("academics", "examinations", "create")
      .WithName("CreateDatesheet")
      .WithSummary("Create exam datesheet");

        group.MapGet("/examinations/datesheets", async (long examTermId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetDatesheetsAsync(examTermId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamDatesheetResponse>>(result, "Datesheets loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetExamDatesheets").WithSummary("List exam datesheets");

        group.MapPost("/examinations/datesheets/delete-draft", async (DatesheetScopeRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.DeleteDraftDatesheetAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51020 or 51021 or 51022) { return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "delete")
        .WithName("DeleteExamDatesheetDraft")
        .WithSummary("Delete draft datesheet");

        group.MapPost("/examinations/schedules", async (CreateExamScheduleRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.ScheduleExamAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(result, "Exam scheduled.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51000 or 51020 or 51021 or 51022)
            {
                return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", exception.Message, false));
            }
        })
      .RequirePermission("academics", "examinations", "create")
      .WithName("ScheduleExam")
      .WithSummary("Create scheduled exam");

        group.MapPost("/examinations/subject-teacher-assignments", async (SaveSubjectTeacherAssignmentRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SaveSubjectTeacherAssignmentAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(result, "Subject teacher assignment saved.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "create")
        .WithName("SaveSubjectTeacherAssignment")
        .WithSummary("Create or update subject teacher assignment");

        group.MapPut("/examinations/{examId:long}/schedule", async (long examId, CreateExamScheduleRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.UpdateScheduleAsync(examId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(result, "Scheduled exam updated.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51000 or 51020 or 51021)
            {
                return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", exception.Message, false));
            }
        })
        .RequirePermission("academics", "examinations", "update")
        .WithName("UpdateExamSchedule")
        .WithSummary("Update scheduled exam");

        group.MapPost("/examinations/{examId:long}/schedule/delete", async (long examId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.DeleteScheduleAsync(examId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51020 or 51021 or 51022) { return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "delete")
        .WithName("DeleteExamSchedule")
        .WithSummary("Delete scheduled exam");

        group.MapPost("/examinations/{examId:long}/publish", async (long examId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.PublishScheduleAsync(examId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51021) { return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "publish")
        .WithName("PublishExamSchedule")
        .WithSummary("Publish scheduled exam");

        group.MapGet("/examinations/mark-entry", async (HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetMarkEntryExamsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamScheduleResponse>>(result, "Available mark-entry exams loaded."));
        })
        .RequirePermission("academics", "examinations", "view")
        .WithName("GetMarkEntryExams")
        .WithSummary("List exams available for mark entry");

        group.MapGet("/examinations/{examId:long}/marks", async (long examId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var isPrivileged = context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin") || context.User.IsInRole("Examiner");
                var result = await service.GetMarkRosterAsync(examId, EndpointAuth.CurrentUserId(context), isPrivileged, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamMarkRosterResponse>(result, "Mark roster loaded."));
            }
            catch (InvalidOperationException exception) { return Results.NotFound(new ApiEnvelope<string>("not_found", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
      .RequirePermission("academics", "examinations", "update")
      .WithName("GetExamMarkRoster")
      .WithSummary("Load mark roster");

        group.MapPost("/examinations/{examId:long}/marks", async (long examId, SaveExamMarksRequest request, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var isPrivileged = context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin");
                var result = await service.SaveMarksAsync(request with { ExamId = examId }, EndpointAuth.CurrentUserId(context), isPrivileged, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51001) { return Results.Conflict(new ApiEnvelope<string>("marks_locked", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
      .RequirePermission("academics", "examinations", "update")
      .WithName("SaveExamMarks")
      .WithSummary("Save exam marks");

        group.MapPost("/examinations/{examId:long}/lock-marks", async (long examId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var isPrivileged = context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin");
                var result = await service.LockMarksAsync(examId, EndpointAuth.CurrentUserId(context), isPrivileged, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51002) { return Results.Conflict(new ApiEnvelope<string>("exam_not_completed", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
      .RequirePermission("academics", "examinations", "publish")
      .WithName("LockExamMarks")
      .WithSummary("Lock exam marks");

        group.MapPost("/examinations/{examId:long}/approve-results", async (long examId, long? approvedByStaffId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.ApproveResultsAsync(examId, approvedByStaffId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51003) { return Results.Conflict(new ApiEnvelope<string>("marks_not_submitted", exception.Message, false)); }
        })
      .RequirePermission("academics", "examinations", "approve")
      .WithName("ApproveExamResults")
      .WithSummary("Approve exam results");

        group.MapGet("/examinations/eligibility", async (long examTermId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetEligibilityAsync(examTermId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamEligibilityResponse>>(result, "Exam eligibility loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetExamEligibility").WithSummary("List exam eligibility");

        group.MapGet("/examinations/{examTermId:long}/subject-eligibility", async (long examTermId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetSubjectEligibilityRulesAsync(examTermId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<SubjectEligibilityRuleResponse>>(result, "Subject eligibility rules loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetSubjectEligibilityRules").WithSummary("Load subject eligibility rules");

        group.MapPost("/examinations/{examId:long}/subject-eligibility-rules", async (long examId, SaveSubjectEligibilityRuleRequest request, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SaveSubjectEligibilityRuleAsync(examId, request, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
        .RequirePermission("academics", "examinations", "create")
        .WithName("SaveSubjectEligibilityRule")
        .WithSummary("Save an exam-level subject eligibility rule");

        group.MapGet("/examinations/{examId:long}/subject-eligibility-students", async (long examId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.GetSubjectEligibilityStudentsAsync(examId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<SubjectEligibilityStudentResponse>>(result, "Subject eligibility students loaded."));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
        .RequirePermission("academics", "examinations", "view")
        .WithName("GetSubjectEligibilityStudents")
        .WithSummary("Load eligible students for a scheduled exam");

        group.MapPost("/examinations/{examId:long}/subject-eligibility/{studentId:long}", async (long examId, long studentId, UpdateSubjectEligibilityRequest request, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.UpdateSubjectEligibilityAsync(examId, studentId, request, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
        .RequirePermission("academics", "examinations", "approve")
        .WithName("UpdateSubjectEligibility")
        .WithSummary("Issue or restrict subject eligibility approval");

        group.MapPost("/examinations/{examTermId:long}/students/{studentId:long}/reissue-admit-card", async (long examTermId, long studentId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.ReissueAdmitCardAsync(examTermId, studentId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
        .RequirePermission("academics", "examinations", "create")
        .WithName("ReissueAdmitCard")
        .WithSummary("Reissue an admit card after approval recovery");

        group.MapPost("/examinations/{examTermId:long}/eligibility/evaluate", async (long examTermId, GenerateAdmitCardsRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.GenerateAdmitCardsAsync(request with { ExamTermId = examTermId }, cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamEligibilityResponse>>(result, "Eligibility evaluated and admit cards generated.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "publish")
        .WithName("EvaluateExamEligibility")
        .WithSummary("Generate eligibility and admit cards");

        group.MapGet("/examinations/{examId:long}/seating", async (long examId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetSeatingPlanAsync(examId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamSeatResponse>>(result, "Seating plan loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetSeatingPlan").WithSummary("List seating plan");

        group.MapPost("/examinations/seating/generate", async (GenerateSeatingPlanRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.GenerateSeatingPlanAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamSeatResponse>>(result, "Seating plan generated.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (InvalidOperationException exception) { return Results.Conflict(new ApiEnvelope<string>("capacity_error", exception.Message, false)); }
        })
      .RequirePermission("academics", "examinations", "create")
      .WithName("GenerateSeatingPlan")
      .WithSummary("Generate seating plan");

        group.MapGet("/examinations/report-cards", async (long examTermId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetReportCardsAsync(examTermId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamReportCardResponse>>(result, "Report cards loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetReportCards").WithSummary("List report cards");

        group.MapGet("/examinations/report-cards/printable", async (
            long examTermId,
            long? campusId,
            long? gradeLevelId,
            long? sectionId,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            var result = await service.GetPrintableReportCardsAsync(examTermId, campusId, gradeLevelId, sectionId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<PrintableResultCardResponse>>(result, "Printable report cards loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetPrintableReportCards").WithSummary("Get printable result card snapshots");

        return app;
    }
}
