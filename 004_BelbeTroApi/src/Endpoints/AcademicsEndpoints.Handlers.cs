/*
 * Decides lesson-plan rights from the caller's claims, and declares typed delegate fields for the
 * exam, online assessment, identity card, school document, timetable and lesson plan endpoint
 * handlers. The two permission checks read the SuperAdmin role and a permission list that
 * EndpointAuth takes from the ClaimsPrincipal, and review rights include manage rights.
 * GetExamTerms is an instance method on the nested handler class, reached through the shared
 * Instance. Its parameter list matches the ExamTermsRoute field type, so it can be stored there.
 * It reads the caller's id and SuperAdmin role from the HttpContext, passes them with its input to
 * an injected service, and wraps the result in an ApiEnvelope inside a 200 OK.
 */
using System.Security.Claims;
using BelbeTro.Academics.Contracts;
using BelbeTro.Academics.Application;
using BelbeTro.Api.Services;
using BelbeTro.Communication.Application;
using BelbeTro.Communication.Contracts;
using BelbeTro.Identity.Application;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Http.Json;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.SignalR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.AspNetCore.StaticFiles;
using Microsoft.Extensions.Options;

namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    /// <summary>
    /// Grants manage rights to the SuperAdmin role, or to a caller whose permission list holds
    /// Academics.LessonPlan.ManageAll in any letter case. Because of OrdinalIgnoreCase,
    /// academics.lessonplan.manageall also matches. Because || short-circuits, the permission list
    /// is never read for a SuperAdmin.
    /// </summary>
    internal static bool CanManageLessonPlans(HttpContext context)
        => context.User.IsInRole("SuperAdmin")
           || EndpointAuth.CurrentPermissions(context.User).Contains("Academics.LessonPlan.ManageAll", StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Review is allowed whenever manage is, so a SuperAdmin or a ManageAll holder can review
    /// without holding Academics.LessonPlan.Review. For a caller with neither right, the permission
    /// list is read twice, once inside CanManageLessonPlans and again here, and both matches ignore
    /// case.
    /// </summary>
    internal static bool CanReviewLessonPlans(HttpContext context)
        => CanManageLessonPlans(context)
           || EndpointAuth.CurrentPermissions(context.User).Contains("Academics.LessonPlan.Review", StringComparer.OrdinalIgnoreCase);

    [Serializable]
    private sealed partial class ExamEndpointHandlers
    {
        /// <summary>
        /// The fields from here use IAcademicService. A nullable long lets a filter be left out, in
        /// which case the handler receives null rather than zero, as GetExamTerms does with
        /// campusId.
        /// </summary>
        public static Func<long?, HttpContext, IAcademicService, CancellationToken, Task<IResult>> ExamTermsRoute;
        public static Func<long?, long?, long?, HttpContext, IAcademicService, CancellationToken, Task<IResult>> ExamTermScopedRoute;
        public static Func<CreateExamTermRequest, IAcademicService, CancellationToken, Task<IResult>> CreateExamTermRoute;
        public static Func<long, CreateExamTermRequest, IAcademicService, CancellationToken, Task<IResult>> UpdateExamTermRoute;
        public static Func<long, IAcademicService, CancellationToken, Task<IResult>> DeleteExamTermRoute;
        public static Func<CreateExamRequest, IAcademicService, CancellationToken, Task<IResult>> CreateExamRoute;
        public static Func<long, CreateExamRequest, IAcademicService, CancellationToken, Task<IResult>> UpdateExamRoute;
        public static Func<long, IAcademicService, CancellationToken, Task<IResult>> DeleteExamRoute;
        public static Func<IAcademicService, CancellationToken, Task<IResult>> ExamListRoute;
        public static Func<IAcademicService, CancellationToken, Task<IResult>> ExamSummaryRoute;
        public static Func<CreateExamGradeSchemeRequest, IAcademicService, CancellationToken, Task<IResult>> CreateGradeSchemeRoute;
        public static Func<long, ReplaceExamGradeScaleRequest, IAcademicService, CancellationToken, Task<IResult>> ReplaceGradeScaleRoute;
        public static Func<CreateExamGradeScaleRequest, IAcademicService, CancellationToken, Task<IResult>> CreateGradeScaleRoute;
        public static Func<long, CreateExamGradeScaleRequest, IAcademicService, CancellationToken, Task<IResult>> UpdateGradeScaleRoute;
        public static Func<long, IAcademicService, CancellationToken, Task<IResult>> DeleteGradeScaleRoute;
        public static Func<CreateExamMarkRequest, IAcademicService, CancellationToken, Task<IResult>> CreateExamMarkRoute;
        /// <summary>
        /// From here on, the delegates for exam halls, schedules, datesheets, marks, eligibility,
        /// admit cards, seating and report cards take IExamManagementService instead of
        /// IAcademicService. A handler stored in one of them must be written against that service.
        /// </summary>
        public static Func<HttpContext, IExamManagementService, CancellationToken, Task<IResult>> ExamHallsListRoute;
        public static Func<long?, long?, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> ExamHallsFilterRoute;
        public static Func<long?, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> ExamHallsByCampusRoute;
        public static Func<SaveExamHallRequest, IExamManagementService, CancellationToken, Task<IResult>> CreateExamHallRoute;
        public static Func<long, SaveExamHallRequest, IExamManagementService, CancellationToken, Task<IResult>> UpdateExamHallRoute;
        public static Func<long, IExamManagementService, CancellationToken, Task<IResult>> DeleteExamHallRoute;
        public static Func<long?, long?, long?, long?, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> ExamSchedulesFilterRoute;
        public static Func<CreateExamScheduleRequest, IExamManagementService, CancellationToken, Task<IResult>> CreateExamScheduleRoute;
        public static Func<IntelligentDatesheetRequest, IExamManagementService, CancellationToken, Task<IResult>> GenerateDatesheetRoute;
        public static Func<IntelligentDatesheetRequest, IExamManagementService, CancellationToken, Task<IResult>> PreviewDatesheetRoute;
        public static Func<DatesheetScopeRequest, IExamManagementService, CancellationToken, Task<IResult>> PublishDatesheetRoute;
        public static Func<DatesheetScopeRequest, IExamManagementService, CancellationToken, Task<IResult>> UnpublishDatesheetRoute;
        public static Func<SaveSubjectTeacherAssignmentRequest, IExamManagementService, CancellationToken, Task<IResult>> SaveSubjectTeacherRoute;
        public static Func<long, CreateExamScheduleRequest, IExamManagementService, CancellationToken, Task<IResult>> UpdateExamScheduleRoute;
        public static Func<long, IExamManagementService, CancellationToken, Task<IResult>> DeleteExamScheduleRoute;
        public static Func<long, IExamManagementService, CancellationToken, Task<IResult>> ExamScheduleDetailRoute;
        public static Func<HttpContext, IExamManagementService, CancellationToken, Task<IResult>> ExamMarkSheetListRoute;
        public static Func<long, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> ExamMarksRoute;
        public static Func<long, SaveExamMarksRequest, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> SaveExamMarksRoute;
        public static Func<long, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> ExamMarksSummaryRoute;
        public static Func<long, long?, IExamManagementService, CancellationToken, Task<IResult>> ExamMarksByStudentRoute;
        public static Func<long, IExamManagementService, CancellationToken, Task<IResult>> ExamResultsRoute;
        public static Func<long, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> ExamResultsExportRoute;
        public static Func<long, SaveSubjectEligibilityRuleRequest, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> SaveSubjectEligibilityRoute;
        public static Func<long, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> SubjectEligibilityListRoute;
        public static Func<long, long, UpdateSubjectEligibilityRequest, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> UpdateSubjectEligibilityRoute;
        public static Func<long, long, HttpContext, IExamManagementService, CancellationToken, Task<IResult>> DeleteSubjectEligibilityRoute;
        public static Func<long, GenerateAdmitCardsRequest, IExamManagementService, CancellationToken, Task<IResult>> GenerateAdmitCardsRoute;
        public static Func<long, IExamManagementService, CancellationToken, Task<IResult>> AdmitCardsDownloadRoute;
        public static Func<GenerateSeatingPlanRequest, IExamManagementService, CancellationToken, Task<IResult>> GenerateSeatingPlanRoute;
        public static Func<long, IExamManagementService, CancellationToken, Task<IResult>> SeatingPlanRoute;
        public static Func<long, long?, long?, long?, IExamManagementService, CancellationToken, Task<IResult>> SeatingPlanFilterRoute;
        public static Func<long, GenerateReportCardsRequest, IExamManagementService, CancellationToken, Task<IResult>> GenerateReportCardsRoute;
        public static Func<long, IExamManagementService, CancellationToken, Task<IResult>> ReportCardsRoute;
        public static Func<long, IExamManagementService, CancellationToken, Task<IResult>> ReportCardDownloadRoute;
        /// <summary>
        /// The online assessment delegates are split between IOnlineAssessmentService and
        /// IOnlineAssessmentIntelligenceService. Each field names which one it takes, and a stored
        /// handler has to match it; the two are not interchangeable.
        /// </summary>
        public static Func<HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> OnlineAssessmentListRoute;
        public static Func<HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> OnlineAssessmentBankRoute;
        public static Func<HttpContext, IOnlineAssessmentIntelligenceService, CancellationToken, Task<IResult>> AssessmentIntelligenceRoute;
        public static Func<SaveAssessmentBankQuestionRequest, HttpContext, IOnlineAssessmentIntelligenceService, CancellationToken, Task<IResult>> SaveAssessmentBankQuestionRoute;
        public static Func<SaveAssessmentBlueprintRequest, HttpContext, IOnlineAssessmentIntelligenceService, CancellationToken, Task<IResult>> SaveAssessmentBlueprintRoute;
        public static Func<GenerateBlueprintAssessmentRequest, HttpContext, IOnlineAssessmentIntelligenceService, CancellationToken, Task<IResult>> GenerateBlueprintAssessmentRoute;
        public static Func<long, SubmitAssessmentModerationRequest, HttpContext, IOnlineAssessmentIntelligenceService, CancellationToken, Task<IResult>> SubmitAssessmentModerationRoute;
        public static Func<long, DecideAssessmentModerationRequest, HttpContext, IOnlineAssessmentIntelligenceService, CancellationToken, Task<IResult>> DecideAssessmentModerationRoute;
        public static Func<long, GenerateAssessmentRemediationRequest, HttpContext, IOnlineAssessmentIntelligenceService, CancellationToken, Task<IResult>> GenerateAssessmentRemediationRoute;
        public static Func<long, ScheduleAssessmentNotificationRequest, HttpContext, IOnlineAssessmentIntelligenceService, CancellationToken, Task<IResult>> ScheduleAssessmentNotificationRoute;
        public static Func<long, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> OnlineAssessmentDetailRoute;
        public static Func<long, int, int, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> OnlineAssessmentPagedRoute;
        public static Func<SaveOnlineAssessmentRequest, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> SaveOnlineAssessmentRoute;
        /// <summary>
        /// This is the only route delegate that returns IResult directly rather than a Task. It
        /// receives neither a service nor a CancellationToken, so a handler stored here gets just
        /// the request object and cannot await anything.
        /// </summary>
        public static Func<OnlineAssessmentDocumentRequest, IResult> OnlineAssessmentDocumentRoute;
        public static Func<long, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> PublishOnlineAssessmentRoute;
        public static Func<long, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> CloseOnlineAssessmentRoute;
        public static Func<long, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> OnlineAssessmentResultsRoute;
        public static Func<long, long, SubmitOnlineAssessmentAnswerRequest, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> SubmitOnlineAssessmentAnswerRoute;
        public static Func<long, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> StartOnlineAssessmentRoute;
        public static Func<long, HttpContext, IOnlineAssessmentService, CancellationToken, Task<IResult>> FinishOnlineAssessmentRoute;
        /// <summary>
        /// The identity card delegates take IIdentityCardService. The search delegate takes three
        /// optional ids, a string and an optional int, in that order, and a handler must declare
        /// them in the same order.
        /// </summary>
        public static Func<IIdentityCardService, CancellationToken, Task<IResult>> IdentityCardTemplatesRoute;
        public static Func<SaveIdentityCardTemplateRequest, HttpContext, IIdentityCardService, CancellationToken, Task<IResult>> SaveIdentityCardTemplateRoute;
        public static Func<long, IIdentityCardService, CancellationToken, Task<IResult>> IdentityCardDetailRoute;
        public static Func<long?, long?, long?, string, int?, IIdentityCardService, CancellationToken, Task<IResult>> IdentityCardSearchRoute;
        /// <summary>
        /// The school document, student period, free period, working day, teacher allocation and
        /// timetable delegates go back to IAcademicService.
        /// </summary>
        public static Func<IssueSchoolDocumentRequest, HttpContext, IAcademicService, CancellationToken, Task<IResult>> IssueSchoolDocumentRoute;
        public static Func<long, long, long?, HttpContext, IAcademicService, CancellationToken, Task<IResult>> SchoolDocumentsRoute;
        public static Func<long?, long?, HttpContext, IAcademicService, CancellationToken, Task<IResult>> StudentDocumentsRoute;
        public static Func<long, HttpContext, IAcademicService, CancellationToken, Task<IResult>> StudentDocumentDetailRoute;
        public static Func<long, int?, HttpContext, IAcademicService, CancellationToken, Task<IResult>> StudentPeriodRoute;
        public static Func<long, HttpContext, IAcademicService, CancellationToken, Task<IResult>> TeacherSlotDetailRoute;
        public static Func<AssignFreePeriodSlotRequest, IAcademicService, CancellationToken, Task<IResult>> AssignFreePeriodSlotRoute;
        public static Func<long, HttpContext, IAcademicService, CancellationToken, Task<IResult>> FreePeriodSlotDetailRoute;
        public static Func<SaveCampusWorkingDaysRequest, HttpContext, IAcademicService, CancellationToken, Task<IResult>> SaveCampusWorkingDaysRoute;
        public static Func<ReplaceTeacherSubjectAllocationRequest, IAcademicService, CancellationToken, Task<IResult>> ReplaceTeacherAllocationRoute;
        public static Func<AutoGenerateTimetableRequest, HttpContext, IAcademicService, CancellationToken, Task<IResult>> AutoGenerateTimetableRoute;
        public static Func<CreateTimetableRequest, IAcademicService, CancellationToken, Task<IResult>> CreateTimetableRoute;
        public static Func<CreateTimetableSlotRequest, IAcademicService, CancellationToken, Task<IResult>> CreateTimetableSlotRoute;
        public static Func<long, GenerateTimetableSlotsRequest, IAcademicService, CancellationToken, Task<IResult>> GenerateTimetableSlotsRoute;
        public static Func<long, UpdateTimetableSlotRequest, IAcademicService, CancellationToken, Task<IResult>> UpdateTimetableSlotRoute;
        /// <summary>
        /// Unlike the four optional ids before it, this int parameter is not nullable, so a handler
        /// stored here always receives a value and cannot tell an omitted one from its default.
        /// </summary>
        public static Func<long?, long?, long?, long?, int, HttpContext, IAcademicService, CancellationToken, Task<IResult>> TimetableFilterRoute;
        /// <summary>
        /// This field is a filter, not an endpoint. It maps one RecipientGroupResponse to true or
        /// false, which fits a LINQ Where over a sequence of recipient groups.
        /// </summary>
        public static Func<RecipientGroupResponse, bool> RecipientGroupPredicate;
        public static Func<HttpContext, IEngagementClient, CancellationToken, Task<IResult>> EngagementClientRoute;
        public static Func<long, HttpContext, IAcademicService, CancellationToken, Task<IResult>> AcademicItemDetailRoute;
        public static Func<CreateStudyMaterialRequest, HttpContext, IAcademicService, CancellationToken, Task<IResult>> CreateStudyMaterialRoute;
        /// <summary>
        /// The lesson planner delegates take ILessonPlannerService. Most of them also carry the
        /// HttpContext, which is what CanManageLessonPlans and CanReviewLessonPlans need to read
        /// the caller's role and permissions.
        /// </summary>
        public static Func<HttpContext, ILessonPlannerService, CancellationToken, Task<IResult>> LessonPlansListRoute;
        public static Func<long?, long?, ILessonPlannerService, CancellationToken, Task<IResult>> LessonPlanFilterRoute;
        public static Func<CreateCurriculumStandardRequest, ILessonPlannerService, CancellationToken, Task<IResult>> CreateCurriculumStandardRoute;
        public static Func<long?, long?, long?, string, DateTime?, DateTime?, int, HttpContext, ILessonPlannerService, CancellationToken, Task<IResult>> LessonPlanSearchRoute;
        public static Func<long, HttpContext, ILessonPlannerService, CancellationToken, Task<IResult>> LessonPlanDetailRoute;
        public static Func<SaveLessonPlanRequest, HttpContext, ILessonPlannerService, CancellationToken, Task<IResult>> SaveLessonPlanRoute;
        public static Func<long, int, HttpContext, ILessonPlannerService, CancellationToken, Task<IResult>> LessonPlanVersionRoute;
        public static Func<long, HttpContext, ILessonPlannerService, CancellationToken, Task<IResult>> SubmitLessonPlanRoute;
        public static Func<long, ReviewLessonPlanRequest, HttpContext, ILessonPlannerService, CancellationToken, Task<IResult>> ReviewLessonPlanRoute;
        public static Func<long, HttpContext, ILessonPlannerService, CancellationToken, Task<IResult>> LessonPlanArchiveRoute;

        /// <summary>
        /// This single shared object gives the static code a target for instance handlers. For
        /// example, Instance.GetExamTerms converts to an ExamTermsRoute delegate because its
        /// parameter list matches that field's type.
        /// </summary>
        public static readonly ExamEndpointHandlers Instance = new ExamEndpointHandlers();

        /// <summary>
        /// Loads the exam terms for the caller. The SuperAdmin role is decided here from the
        /// claims, and only the resulting flag and the caller's id reach the service together with
        /// campusId, which is passed on unchanged even when null. [FromServices] makes the service
        /// come from dependency injection rather than from the request.
        /// </summary>
        internal async Task<IResult> GetExamTerms(long? campusId, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            // The CancellationToken is passed through so the service can observe cancellation
            // while it loads the terms.
            var terms = await service.GetExamTermsAsync(campusId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            // Wraps the collection in an ApiEnvelope together with a fixed message and the literal
            // true, and Results.Ok sends it with status 200. An empty collection still gives 200,
            // with an empty list inside the envelope.
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ExamTermResponse>>(terms, "Exam terms loaded.", true));
        }
    }
}
