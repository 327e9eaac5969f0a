/*
 * Wires the exam workflow HTTP endpoints (datesheet drafts, schedule edits, marks, approval,
 * eligibility, admit cards, seating and report cards) onto a route group. Each lambda forwards its
 * route values, body and caller identity to IExamManagementService and wraps the result in an
 * ApiEnvelope. Failures are translated per route: ArgumentException becomes 400 with
 * validation_error, selected SqlException numbers become 409 with a route-specific code or 403 via
 * Results.Forbid, and InvalidOperationException becomes 404 or 409 depending on the route.
 * Exceptions that no catch filter matches leave the lambda unhandled. Routes that act for a user
 * pass EndpointAuth.CurrentUserId and a role-derived privilege flag, so any per-user narrowing is
 * done by the service.
 */
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Authorization;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    /// <summary>
    /// Registers the datesheet, mark, eligibility, seating and report-card routes on the exams
    /// group. Each route also needs its academics.examinations permission.
    /// </summary>
    private static IEndpointRouteBuilder MapExaminationWorkflowRoutes(RouteGroupBuilder group)
    {
        // The builder is returned at the end so the caller can keep chaining. A RouteGroupBuilder
        // is itself an IEndpointRouteBuilder, so app is the same group object and not a copy.
        var app = group;
        // Tagging the group puts the Academics tag on every endpoint mapped on it below, because
        // group conventions apply to all endpoints the group holds.
        group.WithTags("Academics");

        // The filter on SqlException.Number matches only 51020, 51021 and 51022, and any other SQL
        // error number skips this catch and propagates. The endpoint needs both the delete
        // permission and the Roles.Admin policy, and both must pass.
        group.MapPost("/schedule/draft/delete", async (DatesheetScopeRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.DeleteDraftDatesheetAsync(request, cancellationToken);
                // The envelope message comes from the service result, so the wording the client
                // sees is decided by the service rather than here.
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51020 or 51021 or 51022) { return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "delete")
        .RequireAuthorization("Roles.Admin")
        .WithName("DeleteExamDatesheetDraft")
        .WithSummary("Delete draft datesheet");

        // Create and update share this POST, and the service decides which one happens; the reply
        // carries a fixed message either way. Only ArgumentException is mapped, so SQL errors from
        // the save are not turned into a 409 on this route.
        group.MapPost("/subject-teacher-assignments", async (SaveSubjectTeacherAssignmentRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SaveSubjectTeacherAssignmentAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(result, "Subject teacher assignment saved.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "create")
        .RequireAuthorization("Roles.Admin")
        .WithName("SaveSubjectTeacherAssignment")
        .WithSummary("Create or update subject teacher assignment");

        // The {examId:long} constraint rejects non-numeric ids during routing, so a path like
        // /schedule/abc never reaches the lambda. The conflict filter here accepts 51000, 51020
        // and 51021, which is a different set from the delete routes, where it is 51020 to 51022.
        group.MapPut("/schedule/{examId:long}", async (long examId, CreateExamScheduleRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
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

        // Delete takes no body, and an ArgumentException from the service is not caught on this
        // route, unlike on the draft-delete route.
        group.MapDelete("/schedule/{examId:long}", async (long examId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.DeleteScheduleAsync(examId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51020 or 51021 or 51022) { return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "delete")
        .RequireAuthorization("Roles.Admin")
        .WithName("DeleteExamSchedule")
        .WithSummary("Delete scheduled exam");

        // When publishing, only SQL error 51021 is turned into a conflict; 51020 and 51022 pass
        // through uncaught on this route.
        group.MapPut("/schedule/{examId:long}/publish", async (long examId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.PublishScheduleAsync(examId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51021) { return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "publish")
        .RequireAuthorization("Roles.Admin")
        .WithName("PublishExamSchedule")
        .WithSummary("Publish scheduled exam");

        // Only SuperAdmin counts as privileged for this listing, while the roster route below also
        // admits Admin and Examiner. The service receives the user id and the flag and does the
        // narrowing, and no try block surrounds the call.
        group.MapGet("/marks/available-exams", async (HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetMarkEntryExamsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamScheduleResponse>>(result, "Available mark-entry exams loaded."));
        })
        .RequirePermission("academics", "examinations", "view")
        .RequireAuthorization("Roles.Marks")
        .WithName("GetMarkEntryExams")
        .WithSummary("List exams available for mark entry");

        // SQL error 51020 becomes a bare 403 through Results.Forbid, which uses the authentication
        // handler's forbid behaviour and carries no ApiEnvelope body. An InvalidOperationException
        // becomes a 404 with not_found.
        group.MapGet("/{examId:long}/marks", async (long examId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                // Examiner is counted only on this read route. The save and lock routes below
                // count just SuperAdmin and Admin, so an Examiner may load a roster yet is passed
                // as unprivileged when writing or locking marks.
                var isPrivileged = context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin") || context.User.IsInRole("Examiner");
                var result = await service.GetMarkRosterAsync(examId, EndpointAuth.CurrentUserId(context), isPrivileged, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamMarkRosterResponse>(result, "Mark roster loaded."));
            }
            catch (InvalidOperationException exception) { return Results.NotFound(new ApiEnvelope<string>("not_found", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
      .RequirePermission("academics", "examinations", "update")
      .RequireAuthorization("Roles.Marks")
      .WithName("GetExamMarkRoster")
      .WithSummary("Load mark roster");

        group.MapPut("/{examId:long}/marks", async (long examId, SaveExamMarksRequest request, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var isPrivileged = context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin");
                // The with expression copies the body and overwrites ExamId with the route value,
                // so a body naming exam 7 that is posted to /12/marks is saved against exam 12.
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

        // Three SQL numbers are handled separately: 51002 and 51005 each become a 409 with its own
        // code, and 51020 becomes 403. Each filter matches exactly one number, so the order of the
        // catch clauses does not change the outcome.
        group.MapPost("/{examId:long}/marks/lock", async (long examId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var isPrivileged = context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin");
                var result = await service.LockMarksAsync(examId, EndpointAuth.CurrentUserId(context), isPrivileged, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51002) { return Results.Conflict(new ApiEnvelope<string>("exam_not_completed", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51005) { return Results.Conflict(new ApiEnvelope<string>("no_draft_marks", exception.Message, false)); }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51020) { return Results.Forbid(); }
        })
      .RequirePermission("academics", "examinations", "publish")
      .WithName("LockExamMarks")
      .WithSummary("Lock exam marks");

        // approvedByStaffId is not in the route template, so minimal APIs bind it from the query
        // string. Without ?approvedByStaffId= it arrives as null and is passed to the service as
        // null.
        group.MapPost("/{examId:long}/approve", async (long examId, long? approvedByStaffId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.ApproveResultsAsync(examId, approvedByStaffId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51003) { return Results.Conflict(new ApiEnvelope<string>("marks_not_submitted", exception.Message, false)); }
        })
      .RequirePermission("academics", "examinations", "approve")
      .RequireAuthorization("Roles.Examiner")
      .WithName("ApproveExamResults")
      .WithSummary("Approve exam results");

        // There is no try block and no user context here, so every holder of the view permission
        // gets the same eligibility list for the term, and any exception propagates.
        group.MapGet("/terms/{examTermId:long}/eligibility", async (long examTermId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetEligibilityAsync(examTermId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamEligibilityResponse>>(result, "Exam eligibility loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetExamEligibility").WithSummary("List exam eligibility");

        group.MapGet("/terms/{examTermId:long}/subject-eligibility-rules", async (long examTermId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            // The privileged flag here is SuperAdmin or Admin; Examiner is not counted.
            var result = await service.GetSubjectEligibilityRulesAsync(examTermId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<SubjectEligibilityRuleResponse>>(result, "Subject eligibility rules loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetSubjectEligibilityRules").WithSummary("Load subject eligibility rules");

        // Unlike SaveMarks, the exam id travels as a separate argument instead of being written
        // into the request record.
        group.MapPut("/{examId:long}/subject-eligibility-rule", async (long examId, SaveSubjectEligibilityRuleRequest request, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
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

        group.MapGet("/{examId:long}/subject-eligibility/students", async (long examId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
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

        // Both ids come from the path and the body carries only the change. The same 400 and 403
        // mapping as the rule save applies.
        group.MapPut("/{examId:long}/subject-eligibility/students/{studentId:long}", async (long examId, long studentId, UpdateSubjectEligibilityRequest request, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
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

        // ArgumentException is not caught here, so SQL error 51020, which becomes 403, is the only
        // failure with a mapped response.
        group.MapPost("/terms/{examTermId:long}/students/{studentId:long}/admit-card/reissue", async (long examTermId, long studentId, HttpContext context, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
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

        // As with marks, the route's examTermId replaces any ExamTermId in the body before the
        // service sees it. The reply carries the evaluated eligibility rows rather than a workflow
        // message.
        group.MapPost("/terms/{examTermId:long}/admit-cards/generate", async (long examTermId, GenerateAdmitCardsRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.GenerateAdmitCardsAsync(request with { ExamTermId = examTermId }, cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamEligibilityResponse>>(result, "Eligibility evaluated and admit cards generated.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
        })
        .RequirePermission("academics", "examinations", "publish")
        .RequireAuthorization("Roles.Admin")
        .WithName("EvaluateExamEligibility")
        .WithSummary("Generate eligibility and admit cards");

        group.MapGet("/{examId:long}/seating", async (long examId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetSeatingPlanAsync(examId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamSeatResponse>>(result, "Seating plan loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetSeatingPlan").WithSummary("List seating plan");

        // InvalidOperationException maps to 409 capacity_error on this route, whereas on the
        // roster route the same exception type means 404. The mapping is therefore set per route
        // and is not shared.
        group.MapPost("/seating/generate", async (GenerateSeatingPlanRequest request, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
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
      .RequireAuthorization("Roles.Admin")
      .WithName("GenerateSeatingPlan")
      .WithSummary("Generate seating plan");

        group.MapGet("/terms/{examTermId:long}/report-cards", async (long examTermId, [FromServices] IExamManagementService service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetReportCardsAsync(examTermId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamReportCardResponse>>(result, "Report cards loaded."));
        }).RequirePermission("academics", "examinations", "view").WithName("GetReportCards").WithSummary("List report cards");

        // campusId, gradeLevelId and sectionId are absent from the template, so they bind from the
        // query string as optional filters, and each one left out is passed as null.
        group.MapGet("/terms/{examTermId:long}/report-cards/print", async (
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

        // Returning the group keeps the caller working with the same builder that now holds all
        // the routes above and the tag applied to them.
        return app;
    }
}
