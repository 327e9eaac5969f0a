/*
 * Maps the exam endpoints of the academics API onto a route builder supplied by the caller: exam
 * terms, exams, grade schemes and bands, marks, the dashboard, reporting data, halls, the schedule
 * and the intelligent datesheet workflow. Each handler resolves IAcademicService or
 * IExamManagementService from DI, forwards route, query and body values, and wraps the result in
 * an ApiEnvelope with success true and HTTP 200. Chosen failures become error envelopes: listed
 * SQL error numbers turn into 409 or 404 carrying the database message, ArgumentException into
 * 400, and InvalidOperationException during generation into 409. Any other exception propagates
 * out of the handler.
 */
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    /// <summary>
    /// Registers the exam setup, hall and schedule routes on the exams group. Read routes require
    /// "AcademicsRead" and mutating routes "AcademicsManage", except the preview.
    /// </summary>
    private static IEndpointRouteBuilder MapExamSetupRoutes(IEndpointRouteBuilder endpoints)
    {
        // Paths here are relative, because routes are added only to the builder passed in, so the
        // final URL depends on that group. All three filters are optional. An absent query value
        // binds as null and is handed to the service unchanged, so the service decides how null
        // narrows or widens the overview.
        endpoints.MapGet("/overview", async (
            [FromQuery] long? campusId,
            [FromQuery] long? gradeLevelId,
            [FromQuery] long? examTermId,
            HttpContext context,
            [FromServices] IAcademicService service,
            CancellationToken cancellationToken) =>
        {
            // The caller's id and a SuperAdmin role check are read from the HttpContext on every
            // request and passed down. This handler does no filtering by user itself, so any
            // scoping by campus or role happens in GetExamOverviewAsync.
            var data = await service.GetExamOverviewAsync(campusId, gradeLevelId, examTermId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<ExamOverviewResponse>(data, "Exam overview loaded.", true));
        })
            .RequireAuthorization("AcademicsRead")
            .Produces<ApiEnvelope<ExamOverviewResponse>>(StatusCodes.Status200OK);

        // Creating a term returns the service's created-entity response. Only a SqlException
        // numbered 51013 is translated, and every other exception escapes the handler.
        endpoints.MapPost("/terms", async ([FromBody] CreateExamTermRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.CreateExamTermAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(data, "Exam term created.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number == 51013)
            {
                // The error code string is fixed, but the message text is the database's own. For
                // example, a SqlException with Number 51013 becomes HTTP 409 whose data is
                // "exam_term_scheme_conflict", whose message is ex.Message, and whose success flag
                // is false.
                return Results.Conflict(new ApiEnvelope<string>("exam_term_scheme_conflict", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<AcademicEntityCreatedResponse>>(StatusCodes.Status200OK);

        // The term id comes from the path and the body reuses CreateExamTermRequest, and the
        // ':long' constraint means a non-numeric segment does not match this route. Update
        // recognises more error numbers than create (51010, 51011 and 51013) and reports all of
        // them under the single code "exam_term_conflict".
        endpoints.MapPut("/terms/{examTermId:long}", async (long examTermId, [FromBody] CreateExamTermRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.UpdateExamTermAsync(examTermId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamMutationResponse>(data, "Exam term updated.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 51010 or 51011 or 51013)
            {
                return Results.Conflict(new ApiEnvelope<string>("exam_term_conflict", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<ExamMutationResponse>>(StatusCodes.Status200OK);

        // Delete maps 51010 and 51011 to 409 but not 51013, so a 51013 raised here propagates even
        // though the update route converts it.
        endpoints.MapDelete("/terms/{examTermId:long}", async (long examTermId, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.DeleteExamTermAsync(examTermId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamMutationResponse>(data, "Exam term deleted.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 51010 or 51011)
            {
                return Results.Conflict(new ApiEnvelope<string>("exam_term_conflict", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<ExamMutationResponse>>(StatusCodes.Status200OK);

        // Exam creation has no catch block, so any database or validation exception from
        // CreateExamAsync leaves the handler untranslated.
        endpoints.MapPost("/", async ([FromBody] CreateExamRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            var data = await service.CreateExamAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(data, "Exam created.", true));
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<AcademicEntityCreatedResponse>>(StatusCodes.Status200OK);

        // Exam update and delete share the error numbers 51010 and 51012 and the code
        // "exam_conflict". The term routes also treat 51010 as a conflict, so a change in what the
        // database raises under that number affects both kinds of route.
        endpoints.MapPut("/{examId:long}", async (long examId, [FromBody] CreateExamRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.UpdateExamAsync(examId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamMutationResponse>(data, "Exam updated.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 51010 or 51012)
            {
                return Results.Conflict(new ApiEnvelope<string>("exam_conflict", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<ExamMutationResponse>>(StatusCodes.Status200OK);

        endpoints.MapDelete("/{examId:long}", async (long examId, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.DeleteExamAsync(examId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamMutationResponse>(data, "Exam deleted.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 51010 or 51012)
            {
                return Results.Conflict(new ApiEnvelope<string>("exam_conflict", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<ExamMutationResponse>>(StatusCodes.Status200OK);

        // Grade scales and grade schemes are read separately. Neither read takes a filter, and
        // each returns the service's collection as is.
        endpoints.MapGet("/grade-scales", async ([FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            var data = await service.GetExamGradeScalesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamGradeScaleResponse>>(data, "Exam grade scales loaded.", true));
        })
            .RequireAuthorization("AcademicsRead")
            .Produces<ApiEnvelope<IReadOnlyCollection<ExamGradeScaleResponse>>>(StatusCodes.Status200OK);

        endpoints.MapGet("/grade-schemes", async ([FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            var data = await service.GetExamGradeSchemesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamGradeSchemeResponse>>(data, "Exam grade schemes loaded.", true));
        })
            .RequireAuthorization("AcademicsRead")
            .Produces<ApiEnvelope<IReadOnlyCollection<ExamGradeSchemeResponse>>>(StatusCodes.Status200OK);

        // SQL Server errors 2601 and 2627 are duplicate-key violations on a unique index or
        // constraint. Every such violation gets the fixed message below rather than ex.Message,
        // whatever key caused it.
        endpoints.MapPost("/grade-schemes", async ([FromBody] CreateExamGradeSchemeRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.CreateExamGradeSchemeAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(data, "Exam grade scheme created.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 2601 or 2627)
            {
                return Results.Conflict(new ApiEnvelope<string>("grade_scheme_conflict", "A grade scheme with this name already exists for the selected academic year and campus.", false));
            }
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<AcademicEntityCreatedResponse>>(StatusCodes.Status200OK);

        // The 'with' expression copies the body record and overwrites GradeSchemeId with the path
        // value, so the route id always wins over any id sent in the body before
        // ReplaceExamGradeScaleAsync sees it.
        endpoints.MapPut("/grade-schemes/{gradeSchemeId:long}/bands", async (long gradeSchemeId, [FromBody] ReplaceExamGradeScaleRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            var data = await service.ReplaceExamGradeScaleAsync(request with { GradeSchemeId = gradeSchemeId }, cancellationToken);
            return Results.Ok(new ApiEnvelope<ExamMutationResponse>(data, "Grade bands replaced.", true));
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<ExamMutationResponse>>(StatusCodes.Status200OK);

        // Single bands can also be created and updated one at a time through the grade-scales
        // routes. No exceptions are mapped on these two routes.
        endpoints.MapPost("/grade-scales", async ([FromBody] CreateExamGradeScaleRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            var data = await service.CreateExamGradeScaleAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(data, "Exam grade band created.", true));
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<AcademicEntityCreatedResponse>>(StatusCodes.Status200OK);

        endpoints.MapPut("/grade-scales/{gradeScaleId:long}", async (long gradeScaleId, [FromBody] CreateExamGradeScaleRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            var data = await service.UpdateExamGradeScaleAsync(gradeScaleId, request, cancellationToken);
            return Results.Ok(new ApiEnvelope<ExamMutationResponse>(data, "Exam grade band updated.", true));
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<ExamMutationResponse>>(StatusCodes.Status200OK);

        // Deleting a band maps error 51014 to HTTP 404 with code "grade_band_not_found". It is the
        // only route here that answers not-found instead of conflict.
        endpoints.MapDelete("/grade-scales/{gradeScaleId:long}", async (long gradeScaleId, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.DeleteExamGradeScaleAsync(gradeScaleId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamMutationResponse>(data, "Exam grade band deleted.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number == 51014)
            {
                return Results.NotFound(new ApiEnvelope<string>("grade_band_not_found", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<ExamMutationResponse>>(StatusCodes.Status200OK);

        // Marks are posted one at a time under the manage policy. The reply uses the same
        // created-entity shape as the other create routes.
        endpoints.MapPost("/marks", async ([FromBody] CreateExamMarkRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken) =>
        {
            var data = await service.CreateExamMarkAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(data, "Exam mark saved.", true));
        })
            .RequireAuthorization("AcademicsManage")
            .Produces<ApiEnvelope<AcademicEntityCreatedResponse>>(StatusCodes.Status200OK);

        // From here on the handlers use IExamManagementService instead of IAcademicService. The
        // dashboard takes no filters, so only the caller's id and SuperAdmin flag reach
        // GetDashboardAsync.
        endpoints.MapGet("/dashboard", async (
            HttpContext context,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetDashboardAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<ExamDashboardResponse>(data, "Exam dashboard loaded.", true));
        })
            .RequireAuthorization("AcademicsRead");

        // Both filters are optional and are passed along with the caller's identity. Query values
        // bind by name, so their order in the lambda does not matter.
        endpoints.MapGet("/reports/data", async (
            [FromQuery] long? examTermId,
            [FromQuery] long? campusId,
            HttpContext context,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetReportSnapshotAsync(examTermId, campusId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<ExamReportSnapshotResponse>(data, "Exam reporting data loaded.", true));
        })
            .RequireAuthorization("AcademicsRead");

        // Hall listing takes an optional campusId plus the caller's identity, like the other read
        // routes.
        endpoints.MapGet("/halls", async (
            [FromQuery] long? campusId,
            HttpContext context,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetHallsAsync(campusId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamHallResponse>>(data, "Exam halls loaded.", true));
        })
            .RequireAuthorization("AcademicsRead");

        // Hall creation turns ArgumentException, including subclasses such as
        // ArgumentNullException, into a 400 "validation_error" carrying the exception's message.
        // Database exceptions are not caught here.
        endpoints.MapPost("/halls", async (
            [FromBody] SaveExamHallRequest request,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.CreateHallAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(data, "Exam hall created.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage");

        // Unlike create, this handler catches no exceptions. Its response reuses
        // AcademicEntityCreatedResponse rather than a mutation response.
        endpoints.MapPut("/halls/{examHallId:long}", async (
            long examHallId,
            [FromBody] SaveExamHallRequest request,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.UpdateHallAsync(examHallId, request, cancellationToken);
            return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(data, "Exam hall updated.", true));
        })
            .RequireAuthorization("AcademicsManage");

        // Deleting a hall calls DeleteHallAsync. The success message comes from the service, so
        // wording changes belong there.
        endpoints.MapDelete("/halls/{examHallId:long}", async (
            long examHallId,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.DeleteHallAsync(examHallId, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(data, data.Message, true));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number is 51030 or 51031)
            {
                // Error numbers 51030 and 51031 both become 409 "hall_conflict" with the database
                // message.
                return Results.Conflict(new ApiEnvelope<string>("hall_conflict", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage");

        // All four filters are optional and independent at this layer. For example, a request with
        // only sectionId=5 sends null for term, campus and grade level and 5 for section, so any
        // consistency checks between them are left to GetScheduleAsync.
        endpoints.MapGet("/schedule", async (
            [FromQuery] long? examTermId,
            [FromQuery] long? campusId,
            [FromQuery] long? gradeLevelId,
            [FromQuery] long? sectionId,
            HttpContext context,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetScheduleAsync(examTermId, campusId, gradeLevelId, sectionId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamScheduleResponse>>(data, "Exam schedule loaded.", true));
        })
            .RequireAuthorization("AcademicsRead");

        // Creating a schedule entry separates two failures: ArgumentException gives 400 and SQL
        // error 51000 gives 409 "schedule_conflict". The order of the catch blocks does not
        // matter, since SqlException is not an ArgumentException.
        endpoints.MapPost("/schedule", async (
            [FromBody] CreateExamScheduleRequest request,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.CreateScheduleAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(data, "Exam scheduled.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number == 51000)
            {
                return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage");

        // Preview is reachable with only the read policy. It returns 200 with success true even
        // when CanGenerate is false, so clients must inspect CanGenerate rather than the status
        // code or success flag.
        endpoints.MapPost("/schedule/intelligent/preview", async (
            [FromBody] IntelligentDatesheetRequest request,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.PreviewIntelligentDatesheetAsync(request, cancellationToken);
                // When CanGenerate is true the message is "Datesheet preview generated."; when
                // false it is "Datesheet setup requires attention.". The payload is passed through
                // the same way in both cases.
                return Results.Ok(new ApiEnvelope<IntelligentDatesheetResponse>(data, data.CanGenerate ? "Datesheet preview generated." : "Datesheet setup requires attention.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsRead");

        // Generate takes the same request type as preview but needs the manage policy.
        // InvalidOperationException maps to 409 "generation_blocked", kept apart from the 400
        // given for ArgumentException.
        endpoints.MapPost("/schedule/intelligent/generate", async (
            [FromBody] IntelligentDatesheetRequest request,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.GenerateIntelligentDatesheetAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(data, data.Message, true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
            catch (InvalidOperationException ex)
            {
                return Results.Conflict(new ApiEnvelope<string>("generation_blocked", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage");

        // Publishing uses a DatesheetScopeRequest. SQL error 51021 becomes 409
        // "schedule_conflict", the same code string schedule creation uses for 51000, so clients
        // cannot tell the two apart by code alone.
        endpoints.MapPost("/schedule/publish", async (
            [FromBody] DatesheetScopeRequest request,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.PublishDatesheetAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(data, data.Message, true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException ex) when (ex.Number == 51021)
            {
                return Results.Conflict(new ApiEnvelope<string>("schedule_conflict", ex.Message, false));
            }
        })
            .RequireAuthorization("AcademicsManage");

        // Returning the same builder lets the caller chain further mappings onto it.
        return endpoints;
    }
}
