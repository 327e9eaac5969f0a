/*
 * Exposes HTTP handlers for recipient groups, study material documents, curriculum standards and
 * lesson plans. Each handler takes the caller's user id from EndpointAuth.CurrentUserId and role
 * flags from the request's user, hands them to an injected service, and wraps the result in an
 * ApiEnvelope with a payload, a message and a success flag. Write handlers turn ArgumentException
 * and InvalidOperationException into 400 responses whose payload is a short error code and whose
 * message is the exception text; any other exception propagates unchanged. The manage and review
 * flags are passed to the services, and no handler here refuses a request based on them.
 */
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Communication.Application;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    private sealed partial class ExamEndpointHandlers
    {
        internal async Task<IResult> ListRecipientGroups(HttpContext context, [FromServices] IEngagementClient engagement, CancellationToken cancellationToken)
        {
            // Only the SuperAdmin role flag is sent, not the lesson-plan manage or review flags,
            // so the engagement client decides which groups this user may see.
            var groups = await engagement.GetRecipientGroupsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            // Inactive groups are dropped here, after loading, so the response has only active
            // ones; if none are active the response is still 200 with an empty array.
            var activeGroups = groups.Where(group => group.IsActive).ToArray();
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<RecipientGroupResponse>>(activeGroups, "Recipient groups loaded.", true));
        }

        internal async Task<IResult> GetStudyMaterialDocument(long materialId, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            var document = await service.GetStudyMaterialDocumentAsync(materialId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            // A missing document gives a bare 404 with no envelope, unlike GetLessonPlan below; a
            // found one is returned as a file with its stored content type and file name.
            return document is null
                ? Results.NotFound()
                : Results.File(document.Content, document.ContentType, document.FileName);
        }

        internal async Task<IResult> CreateStudyMaterial(CreateStudyMaterialRequest request, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            // ArgumentNullException derives from ArgumentException, so null-argument failures also
            // come back as invalid_request.
            try
            {
                var created = await service.CreateStudyMaterialAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(created, "Study material created.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
            catch (InvalidOperationException ex)
            {
                // Every InvalidOperationException from CreateStudyMaterialAsync is reported as
                // staff_link_required, whatever its actual message says.
                return Results.BadRequest(new ApiEnvelope<string>("staff_link_required", ex.Message, false));
            }
        }

        internal async Task<IResult> GetLessonPlannerDashboard(HttpContext context, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            // The dashboard gets both the manage and review flags, so one user can hold either,
            // both or neither capability.
            var dashboard = await service.GetDashboardAsync(EndpointAuth.CurrentUserId(context), CanManageLessonPlans(context), CanReviewLessonPlans(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<LessonPlanDashboardResponse>(dashboard, "Lesson planner dashboard loaded.", true));
        }

        /// <summary>
        /// No HttpContext is taken, so the standards list does not depend on who calls; null
        /// subject or grade filters are passed through as they are.
        /// </summary>
        internal async Task<IResult> GetCurriculumStandards(long? subjectId, long? gradeLevelId, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            var standards = await service.GetStandardsAsync(subjectId, gradeLevelId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<CurriculumStandardResponse>>(standards, "Curriculum standards loaded.", true));
        }

        /// <summary>
        /// The caller's identity is not passed, so a saved standard carries no creator from this
        /// handler.
        /// </summary>
        internal async Task<IResult> CreateCurriculumStandard(CreateCurriculumStandardRequest request, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            try
            {
                var standard = await service.CreateStandardAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CurriculumStandardResponse>(standard, "Curriculum standard saved.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("standard_error", ex.Message, false));
            }
        }

        internal async Task<IResult> GetLessonPlans(long? campusId, long? gradeLevelId, long? subjectId, string? status, DateTime? fromDate, DateTime? toDate, int take, HttpContext context, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            // Only ArgumentException is caught here, so an InvalidOperationException from
            // GetPlansAsync is not turned into a 400.
            try
            {
                // All filters, the take count and both permission flags go to the service, which
                // applies them.
                var plans = await service.GetPlansAsync(campusId, gradeLevelId, subjectId, status, fromDate, toDate, take, EndpointAuth.CurrentUserId(context), CanManageLessonPlans(context), CanReviewLessonPlans(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LessonPlanSummaryResponse>>(plans, "Lesson plans loaded.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
        }

        internal async Task<IResult> GetLessonPlan(long lessonPlanId, HttpContext context, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            var plan = await service.GetPlanAsync(lessonPlanId, EndpointAuth.CurrentUserId(context), CanManageLessonPlans(context), CanReviewLessonPlans(context), cancellationToken);
            // A null plan yields a 404 that keeps the envelope shape, with not_found as the
            // payload.
            return plan is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "Lesson plan was not found.", false))
                : Results.Ok(new ApiEnvelope<LessonPlanDetailResponse>(plan, "Lesson plan loaded.", true));
        }

        internal async Task<IResult> SaveLessonPlan(SaveLessonPlanRequest request, HttpContext context, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            try
            {
                // Saving passes only the manage flag; the review flag plays no part in create or
                // update.
                var saved = await service.SavePlanAsync(request, EndpointAuth.CurrentUserId(context), CanManageLessonPlans(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<LessonPlanSaveResponse>(saved, "Lesson plan saved.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("lesson_plan_error", ex.Message, false));
            }
        }

        /// <summary>
        /// bumpDays is passed as given to DuplicatePlanAsync, so this handler sets no range or sign
        /// for it.
        /// </summary>
        internal async Task<IResult> DuplicateLessonPlan(long lessonPlanId, int bumpDays, HttpContext context, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            try
            {
                // Only InvalidOperationException is caught, so an ArgumentException from
                // duplication propagates instead of becoming invalid_request.
                var duplicated = await service.DuplicatePlanAsync(lessonPlanId, bumpDays, EndpointAuth.CurrentUserId(context), CanManageLessonPlans(context), CanReviewLessonPlans(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<LessonPlanSaveResponse>(duplicated, "Lesson plan duplicated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("lesson_plan_error", ex.Message, false));
            }
        }

        internal async Task<IResult> SubmitLessonPlan(long lessonPlanId, HttpContext context, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            try
            {
                // Submission returns no entity; on success the payload is the fixed word
                // submitted.
                await service.SubmitPlanAsync(lessonPlanId, EndpointAuth.CurrentUserId(context), CanManageLessonPlans(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<string>("submitted", "Lesson plan submitted for review.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("lesson_plan_error", ex.Message, false));
            }
        }

        internal async Task<IResult> ReviewLessonPlan(long lessonPlanId, ReviewLessonPlanRequest request, HttpContext context, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            try
            {
                // Reviewing passes only the review flag, the reverse of submit and delete, which
                // pass only the manage flag.
                await service.ReviewPlanAsync(lessonPlanId, request, EndpointAuth.CurrentUserId(context), CanReviewLessonPlans(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<string>("reviewed", "Lesson plan review recorded.", true));
            }
            catch (ArgumentException ex)
            {
                // ArgumentException from the review request maps to invalid_request, apart from
                // the lesson_plan_error code used for InvalidOperationException.
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("lesson_plan_error", ex.Message, false));
            }
        }

        internal async Task<IResult> DeleteLessonPlan(long lessonPlanId, HttpContext context, [FromServices] ILessonPlannerService service, CancellationToken cancellationToken)
        {
            try
            {
                // Deletion passes the manage flag only; as with submit, a failure the service
                // signals with InvalidOperationException becomes lesson_plan_error.
                await service.DeletePlanAsync(lessonPlanId, EndpointAuth.CurrentUserId(context), CanManageLessonPlans(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<string>("deleted", "Lesson plan deleted.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("lesson_plan_error", ex.Message, false));
            }
        }
    }
}
