/*
 * Exposes exam-term report card and analytics handlers and online assessment handlers as minimal
 * API endpoints, each resolving a service from dependency injection and wrapping its result in an
 * ApiEnvelope with a fixed success message. Handlers that scope data to the caller pass
 * EndpointAuth.CurrentUserId and an elevated flag that is true when the user has either the
 * SuperAdmin or the Admin role. Failures are turned into HTTP results per handler:
 * ArgumentException becomes 400 validation_error, InvalidOperationException becomes 400 or 409
 * depending on the handler, and SqlException is caught only for specific error numbers. The
 * handlers hold no state between calls, and any exception a handler does not catch propagates to
 * the pipeline.
 */
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Shared.Infrastructure;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    private sealed partial class ExamEndpointHandlers
    {
        /// <summary>
        /// Builds report cards for one exam term and returns the full generated collection in the
        /// envelope.
        /// </summary>
        internal async Task<IResult> GenerateReportCards(
            long examTermId,
            GenerateReportCardsRequest request,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken)
        {
            try
            {
                // The route examTermId replaces whatever ExamTermId the body carried, through a
                // with-copy of the record, so the URL always decides which term is processed.
                var result = await service.GenerateReportCardsAsync(request with { ExamTermId = examTermId }, cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamReportCardResponse>>(result, "Report cards generated.", true));
            }
            catch (SqlException exception) when (exception.Number == 51004)
            {
                // Only SQL error 51004 becomes a 409 carrying the database message. Any other
                // SqlException or exception type escapes this handler unmapped.
                return Results.Conflict(new ApiEnvelope<string>("results_not_approved", exception.Message, false));
            }
        }

        /// <summary>
        /// Has no exception mapping, so any failure in publishing reaches the pipeline as an
        /// unhandled exception.
        /// </summary>
        internal async Task<IResult> PublishReportCards(
            long examTermId,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken)
        {
            var result = await service.PublishReportCardsAsync(examTermId, cancellationToken);
            // Unlike the other handlers, the envelope message comes from the service result's
            // Message rather than from fixed text.
            return Results.Ok(new ApiEnvelope<ExamWorkflowResponse>(result, result.Message, true));
        }

        /// <summary>
        /// Loads analytics for one exam term. It takes no user context and maps no exceptions.
        /// </summary>
        internal async Task<IResult> GetExamAnalytics(
            long examTermId,
            [FromServices] IExamManagementService service,
            CancellationToken cancellationToken)
        {
            var result = await service.GetAnalyticsAsync(examTermId, cancellationToken);
            return Results.Ok(new ApiEnvelope<ExamAnalyticsResponse>(result, "Exam analytics loaded.", true));
        }

        /// <summary>
        /// Returns the summary list for the current user. Nothing is caught here, so service
        /// failures propagate.
        /// </summary>
        internal async Task<IResult> GetOnlineAssessments(
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            // SuperAdmin and Admin get the elevated view of the list here, as on the other
            // assessment endpoints.
            var result = await service.GetAssessmentsAsync(
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<OnlineAssessmentSummaryResponse>>(result, "Online assessments loaded.", true));
        }

        /// <summary>
        /// Uses the same user id and elevated flag as the list endpoint, so the analytics cover the
        /// same visibility scope as the assessments a user can list.
        /// </summary>
        internal async Task<IResult> GetOnlineAssessmentAnalytics(
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            var result = await service.GetAnalyticsAsync(
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<OnlineAssessmentAnalyticsResponse>(result, "Online assessment analytics loaded.", true));
        }

        /// <summary>
        /// Loads the intelligence summary for the caller with the same elevated-role rule. Errors
        /// are not mapped.
        /// </summary>
        internal async Task<IResult> GetAssessmentIntelligence(
            HttpContext context,
            [FromServices] IOnlineAssessmentIntelligenceService service,
            CancellationToken cancellationToken)
        {
            var result = await service.GetAsync(
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<OnlineAssessmentIntelligenceResponse>(result, "Assessment intelligence loaded.", true));
        }

        /// <summary>
        /// Saves a question bank entry on behalf of the current user. The success text reports a
        /// saved version.
        /// </summary>
        internal async Task<IResult> SaveQuestionBankQuestion(
            SaveAssessmentBankQuestionRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentIntelligenceService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.SaveBankQuestionAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<AssessmentBankQuestionResponse>(result, "Question bank version saved.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (InvalidOperationException exception) { return Results.BadRequest(new ApiEnvelope<string>("question_bank_error", exception.Message, false)); }
        }

        /// <summary>
        /// Only ArgumentException is mapped. An InvalidOperationException from the service is not
        /// caught here and propagates.
        /// </summary>
        internal async Task<IResult> SaveAssessmentBlueprint(
            SaveAssessmentBlueprintRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentIntelligenceService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.SaveBlueprintAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<AssessmentBlueprintResponse>(result, "Assessment blueprint saved.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
        }

        /// <summary>
        /// Asks the service to generate a draft assessment from a blueprint for the current user.
        /// </summary>
        internal async Task<IResult> GenerateBlueprintAssessment(
            GenerateBlueprintAssessmentRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentIntelligenceService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.GenerateAssessmentAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BlueprintGenerationResponse>(result, "Balanced assessment draft generated.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (InvalidOperationException exception) { return Results.Conflict(new ApiEnvelope<string>("blueprint_error", exception.Message, false)); }
        }

        /// <summary>
        /// Submits an assessment for moderation, passing the elevated flag so the service can apply
        /// role rules.
        /// </summary>
        internal async Task<IResult> SubmitAssessmentModeration(
            long assessmentId,
            SubmitAssessmentModerationRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentIntelligenceService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.SubmitModerationAsync(
                    assessmentId,
                    request,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<AssessmentModerationResponse>(result, "Assessment submitted for moderation.", true));
            }
            catch (InvalidOperationException exception) { return Results.Conflict(new ApiEnvelope<string>("moderation_error", exception.Message, false)); }
        }

        /// <summary>
        /// Records a moderation decision keyed by revision id, not by assessment id. No elevated
        /// flag is passed, so any role checks depend on the user id alone.
        /// </summary>
        internal async Task<IResult> DecideAssessmentModeration(
            long revisionId,
            DecideAssessmentModerationRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentIntelligenceService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.DecideModerationAsync(revisionId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<AssessmentModerationResponse>(result, "Moderation decision recorded.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (InvalidOperationException exception) { return Results.Conflict(new ApiEnvelope<string>("moderation_error", exception.Message, false)); }
        }

        /// <summary>
        /// Generates remediation for one attempt and returns a collection, so one call can yield
        /// several entries.
        /// </summary>
        internal async Task<IResult> GenerateAssessmentRemediation(
            long attemptId,
            GenerateAssessmentRemediationRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentIntelligenceService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.GenerateRemediationAsync(attemptId, request,
                    EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<AssessmentRemediationResponse>>(result, "Weak-topic remediation generated.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
        }

        /// <summary>
        /// Schedules a notification for an assessment, using the caller's id and elevated flag.
        /// </summary>
        internal async Task<IResult> ScheduleAssessmentNotification(
            long assessmentId,
            ScheduleAssessmentNotificationRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentIntelligenceService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.ScheduleNotificationAsync(assessmentId, request, EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<AssessmentNotificationResponse>(result, "Assessment notification scheduled.", true));
            }
            catch (ArgumentException exception) { return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false)); }
            catch (InvalidOperationException exception) { return Results.BadRequest(new ApiEnvelope<string>("notification_error", exception.Message, false)); }
        }

        /// <summary>
        /// Fetches the full paper for the caller.
        /// </summary>
        internal async Task<IResult> GetOnlineAssessmentPaper(
            long assessmentId,
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            var result = await service.GetAssessmentAsync(
                assessmentId,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                cancellationToken);
            // A null result becomes a bare 404 with no envelope body, so clients cannot read an
            // error code from it.
            return result is null
                ? Results.NotFound()
                : Results.Ok(new ApiEnvelope<OnlineAssessmentDetailResponse>(result, "Online assessment paper loaded.", true));
        }

        /// <summary>
        /// Returns one page of a preview, with paging values normalised before the service is
        /// called.
        /// </summary>
        internal async Task<IResult> GetAssessmentPreviewPage(
            long assessmentId,
            int page,
            int pageSize,
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            // Pages start at 1, so 0 or any negative value becomes 1. For example, page=-3
            // requests page 1.
            page = Math.Max(1, page);
            // Page size is clamped to between 1 and 50. For example, pageSize=200 becomes 50 and
            // pageSize=0 becomes 1, so a caller can never request an empty or oversized page.
            pageSize = Math.Clamp(pageSize, 1, 50);
            var result = await service.GetAssessmentPreviewPageAsync(
                assessmentId, page, pageSize,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                cancellationToken);
            // As with the full paper, null gives an envelope-less 404.
            return result is null
                ? Results.NotFound()
                : Results.Ok(new ApiEnvelope<OnlineAssessmentPreviewPageResponse>(result, "Online assessment preview page loaded.", true));
        }

        /// <summary>
        /// Saves a draft assessment as the current user, with the elevated flag.
        /// </summary>
        internal async Task<IResult> SaveOnlineAssessment(
            SaveOnlineAssessmentRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.SaveAssessmentAsync(
                    request,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<OnlineAssessmentSaveResponse>(result, "Online assessment draft saved.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (InvalidOperationException exception)
            {
                // An InvalidOperationException is reported as identity_error with status 400, not
                // 409.
                return Results.BadRequest(new ApiEnvelope<string>("identity_error", exception.Message, false));
            }
        }

        /// <summary>
        /// Parses an uploaded question paper synchronously with no service, user context or
        /// cancellation token. The result is only returned for review and is not saved.
        /// </summary>
        internal IResult ImportOnlineAssessmentDocument(OnlineAssessmentDocumentRequest request)
        {
            try
            {
                var result = OnlineAssessmentDocumentImporter.Import(request);
                // The message embeds the parsed count. For example, a QuestionCount of 12 gives
                // "12 question(s) loaded for review."
                return Results.Ok(new ApiEnvelope<OnlineAssessmentDocumentImportResponse>(result, $"{result.QuestionCount} question(s) loaded for review.", true));
            }
            catch (ArgumentException exception)
            {
                // ArgumentException must come before the general catch below, because C# rejects a
                // catch clause that an earlier clause already covers.
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Exception)
            {
                // Every other exception is replaced by a fixed message that names the accepted
                // formats, so the original exception text is never returned to the client.
                return Results.BadRequest(new ApiEnvelope<string>("document_error", "The question paper could not be read. Check that it is a valid PDF or Word .docx file.", false));
            }
        }

        /// <summary>
        /// Publishes an assessment. The success message also states that a notice was created.
        /// </summary>
        internal async Task<IResult> PublishOnlineAssessment(
            long assessmentId,
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.PublishAssessmentAsync(
                    assessmentId,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<OnlineAssessmentPublishResponse>(result, "Online assessment published and notice created.", true));
            }
            catch (SqlException exception) when (exception.Number is >= 51100 and <= 51109)
            {
                // Only SQL errors 51100 through 51109 are turned into a 409 publish_error. Numbers
                // outside that range propagate.
                return Results.Conflict(new ApiEnvelope<string>("publish_error", exception.Message, false));
            }
        }

        /// <summary>
        /// Starts an attempt for the current user. No elevated flag is passed, so this path is the
        /// same for every role.
        /// </summary>
        internal async Task<IResult> StartAssessmentAttempt(
            long assessmentId,
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.StartAttemptAsync(assessmentId, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<OnlineAssessmentAttemptResponse>(result, "Assessment attempt ready.", true));
            }
            catch (SqlException exception) when (exception.Number is >= 51110 and <= 51119)
            {
                // Errors 51110 through 51119 map to 409 here. The same range is shared by the
                // other attempt handlers below.
                return Results.Conflict(new ApiEnvelope<string>("attempt_error", exception.Message, false));
            }
        }

        /// <summary>
        /// Returns the question the attempt should show next.
        /// </summary>
        internal async Task<IResult> GetCurrentQuestion(
            long attemptId,
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.GetCurrentQuestionAsync(attemptId, EndpointAuth.CurrentUserId(context), cancellationToken);
                // A null question is still a 200 success with null data. The message "All
                // questions are complete." lets the client detect the end without treating it as
                // an error.
                return Results.Ok(new ApiEnvelope<OnlineAssessmentQuestionResponse?>(result, result is null ? "All questions are complete." : "Question loaded.", true));
            }
            catch (SqlException exception) when (exception.Number is >= 51110 and <= 51119)
            {
                // The same 51110 to 51119 range that gives 409 elsewhere is reported here as 404
                // attempt_not_found.
                return Results.NotFound(new ApiEnvelope<string>("attempt_not_found", exception.Message, false));
            }
        }

        /// <summary>
        /// Saves an answer for one question in an attempt. Both ids come from the route and the
        /// answer comes from the body.
        /// </summary>
        internal async Task<IResult> SubmitOnlineAssessmentAnswer(
            long attemptId,
            long attemptQuestionId,
            SubmitOnlineAssessmentAnswerRequest request,
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.SubmitAnswerAsync(attemptId, attemptQuestionId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                // A timed-out answer is still a 200 success. Only the message changes, so clients
                // must read TimedOut rather than the status code.
                return Results.Ok(new ApiEnvelope<OnlineAssessmentAnswerResponse>(result, result.TimedOut ? "Question time expired." : "Answer saved.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (SqlException exception) when (exception.Number is >= 51110 and <= 51119)
            {
                // Attempt-range SQL errors become 409 answer_error, while malformed answer input
                // is rejected earlier as 400.
                return Results.Conflict(new ApiEnvelope<string>("answer_error", exception.Message, false));
            }
        }

        /// <summary>
        /// Submits the whole attempt. On success, the returned result is already graded.
        /// </summary>
        internal async Task<IResult> SubmitAssessmentAttempt(
            long attemptId,
            HttpContext context,
            [FromServices] IOnlineAssessmentService service,
            CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.SubmitAttemptAsync(attemptId, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<OnlineAssessmentResultResponse>(result, "Assessment submitted and graded.", true));
            }
            catch (SqlException exception) when (exception.Number is >= 51110 and <= 51119)
            {
                // Attempt-range SQL errors give 409 submit_error. Any other failure propagates.
                return Results.Conflict(new ApiEnvelope<string>("submit_error", exception.Message, false));
            }
        }
    }
}
