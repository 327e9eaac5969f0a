/*
 * Serves HTTP handlers for timetables, campus working days, teacher allocation, identity cards,
 * school documents, online assessment results and study materials. Each handler passes its inputs
 * to an injected service and wraps the outcome in an ApiEnvelope that carries data or a short
 * code, a message and a success flag. Handlers that act for a caller pass the id from
 * EndpointAuth.CurrentUserId and a role flag so the service can scope the work. Failures are
 * mapped by exception type: ArgumentException becomes 400, TimetableConflictException and two SQL
 * error numbers become 409, and InvalidOperationException becomes 400 or 404 depending on the
 * handler. Where a handler checks for it, a null or false service result is answered with 404.
 */
using BelbeTro.Academics.Application;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Api.Endpoints;

public static partial class AcademicsEndpoints
{
    private sealed partial class ExamEndpointHandlers
    {
        /// <summary>
        /// Returns the result of one attempt; any null from the service, whatever its cause, is
        /// reported with the same 404 result_not_found envelope.
        /// </summary>
        internal async Task<IResult> GetOnlineAssessmentResult(long attemptId, HttpContext context, [FromServices] IOnlineAssessmentService service, CancellationToken cancellationToken)
        {
            // Unlike the other handlers here, which pass only the SuperAdmin role, this one also
            // grants the wider view to Admin; either role sets canViewAll to true.
            var canViewAll = context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin");
            var result = await service.GetResultAsync(attemptId, EndpointAuth.CurrentUserId(context), canViewAll, cancellationToken);
            return result is null
                ? Results.NotFound(new ApiEnvelope<string>("result_not_found", "The assessment result was not found.", false))
                : Results.Ok(new ApiEnvelope<OnlineAssessmentResultResponse>(result, "Assessment result loaded.", true));
        }

        /// <summary>
        /// Lists every identity card template with no caller id, role flag or error mapping, so any
        /// exception from the service propagates out of the handler.
        /// </summary>
        internal async Task<IResult> GetIdentityCardTemplates([FromServices] IIdentityCardService service, CancellationToken cancellationToken)
        {
            var templates = await service.GetTemplatesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<IdentityCardTemplateResponse>>(templates, "Identity card templates loaded.", true));
        }

        /// <summary>
        /// Saves a template for the caller, whose id goes to the service along with the request.
        /// </summary>
        internal async Task<IResult> SaveIdentityCardTemplate(SaveIdentityCardTemplateRequest request, HttpContext context, [FromServices] IIdentityCardService service, CancellationToken cancellationToken)
        {
            try
            {
                var template = await service.SaveTemplateAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<IdentityCardTemplateResponse>(template, "Identity card template saved.", true));
            }
            catch (ArgumentException ex)
            {
                // Both catches answer 400 and differ only in the code string, so clients can tell
                // rejected input (invalid_request) from an InvalidOperationException raised by the
                // service (identity_card_error).
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("identity_card_error", ex.Message, false));
            }
        }

        /// <summary>
        /// Deletes a template by id; the success body is the fixed code deleted rather than the
        /// removed template.
        /// </summary>
        internal async Task<IResult> DeleteIdentityCardTemplate(long templateId, [FromServices] IIdentityCardService service, CancellationToken cancellationToken)
        {
            try
            {
                await service.DeleteTemplateAsync(templateId, cancellationToken);
                return Results.Ok(new ApiEnvelope<string>("deleted", "Identity card template deleted.", true));
            }
            catch (InvalidOperationException ex)
            {
                // An InvalidOperationException here is answered with 400, not 404, so the status
                // alone does not tell a missing template from another refusal.
                return Results.BadRequest(new ApiEnvelope<string>("identity_card_error", ex.Message, false));
            }
        }

        /// <summary>
        /// Lists students for card printing, filtered by optional campus, grade, section and search
        /// text.
        /// </summary>
        internal async Task<IResult> GetPrintableIdentityCardStudents(long? campusId, long? gradeLevelId, long? sectionId, string? search, int? take, [FromServices] IIdentityCardService service, CancellationToken cancellationToken)
        {
            // A missing take becomes 80, while an explicit value, including 0 or a negative
            // number, is passed through unchanged for the service to handle.
            var students = await service.GetPrintableStudentsAsync(campusId, gradeLevelId, sectionId, search, take.GetValueOrDefault(80), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<IdentityCardStudentResponse>>(students, "Identity card students loaded.", true));
        }

        /// <summary>
        /// Issues a school document for the caller and returns the created document in the
        /// envelope.
        /// </summary>
        internal async Task<IResult> IssueSchoolDocument(IssueSchoolDocumentRequest request, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var document = await service.IssueSchoolDocumentAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<SchoolDocumentResponse>(document, "School document issued.", true));
            }
            catch (ArgumentException ex)
            {
                // This handler labels ArgumentException as validation_error, while the identity
                // card and timetable creation handlers use invalid_request for the same exception
                // type.
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
            catch (SqlException ex) when (ex.Number is 51160 or 51161)
            {
                // The when filter lets only SQL errors numbered 51160 or 51161 become 409 with the
                // database message; any other SqlException is not caught and propagates.
                return Results.Conflict(new ApiEnvelope<string>("document_conflict", ex.Message, false));
            }
        }

        /// <summary>
        /// Loads the timetable for a campus and grade, optionally narrowed to one section; the
        /// caller id and SuperAdmin flag go to the service with the filters.
        /// </summary>
        internal async Task<IResult> GetTimetable(long campusId, long gradeLevelId, long? sectionId, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            var timetable = await service.GetTimetableAsync(campusId, gradeLevelId, sectionId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            // A null result gives a bare 404 with no envelope body, unlike the campus handlers
            // below, which send a campus_not_found envelope.
            return timetable is null
                ? Results.NotFound()
                : Results.Ok(new ApiEnvelope<TimetableResponse>(timetable, "Timetable loaded.", true));
        }

        /// <summary>
        /// Loads report rows for an optional campus and academic year; omitted filters reach the
        /// service as null, and the returned collection is sent without a null check or error
        /// mapping.
        /// </summary>
        internal async Task<IResult> GetTimetableReportRows(long? campusId, long? academicYearId, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            var rows = await service.GetTimetableReportRowsAsync(campusId, academicYearId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<TimetableReportRowResponse>>(rows, "Timetable report data loaded.", true));
        }

        /// <summary>
        /// The crosstab, crossover and free-period handlers share one shape: a null result means
        /// campus_not_found, and any exception becomes a 500 problem response.
        /// </summary>
        internal async Task<IResult> GetTeacherSubjectCrosstab(long campusId, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.GetTeacherSubjectCrosstabAsync(campusId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return result is null
                    ? Results.NotFound(new ApiEnvelope<string>("campus_not_found", "The selected campus was not found.", false))
                    : Results.Ok(new ApiEnvelope<TeacherSubjectCrosstabResponse>(result, "Teacher subject crosstab loaded.", true));
            }
            catch (Exception ex)
            {
                // GetBaseException follows InnerException down to the innermost exception, so a
                // wrapped database error shows its own message; because the catch is on Exception,
                // a cancelled request also lands here and is reported as 500.
                var message = ex.GetBaseException().Message;
                return Results.Problem(message, statusCode: 500, title: "Teacher subject crosstab failed");
            }
        }

        /// <summary>
        /// dayOfWeek is optional and passed through as given; its range is left to the service.
        /// </summary>
        internal async Task<IResult> GetTeacherPeriodCrossover(long campusId, int? dayOfWeek, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.GetTeacherPeriodCrossoverAsync(campusId, dayOfWeek, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return result is null
                    ? Results.NotFound(new ApiEnvelope<string>("campus_not_found", "The selected campus was not found.", false))
                    : Results.Ok(new ApiEnvelope<TeacherPeriodCrossoverResponse>(result, "Teacher period crossover loaded.", true));
            }
            catch (Exception ex)
            {
                // Same mapping as the crosstab handler; only the problem title differs.
                var message = ex.GetBaseException().Message;
                return Results.Problem(message, statusCode: 500, title: "Teacher period crossover failed");
            }
        }

        /// <summary>
        /// Computes free-period matching for a campus under the same null and exception handling as
        /// the two reports above.
        /// </summary>
        internal async Task<IResult> GetFreePeriodMatching(long campusId, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.GetFreePeriodMatchingAsync(campusId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return result is null
                    ? Results.NotFound(new ApiEnvelope<string>("campus_not_found", "The selected campus was not found.", false))
                    : Results.Ok(new ApiEnvelope<FreePeriodMatchingResponse>(result, "Free period matching loaded.", true));
            }
            catch (Exception ex)
            {
                var message = ex.GetBaseException().Message;
                return Results.Problem(message, statusCode: 500, title: "Free period matching failed");
            }
        }

        /// <summary>
        /// Assigns a teacher to a free slot; no caller id or role flag reaches the service, only
        /// the request.
        /// </summary>
        internal async Task<IResult> AssignFreePeriodSlot(AssignFreePeriodSlotRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.AssignFreePeriodSlotAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(result, "Teacher assigned to the period.", true));
            }
            catch (TimetableConflictException ex)
            {
                // Catch clauses are tested in order, so if TimetableConflictException derives from
                // InvalidOperationException, listing it first keeps a clash as 409 instead of 404
                // slot_not_found.
                return Results.Conflict(new ApiEnvelope<string>("timetable_conflict", ex.Message, false));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
            catch (InvalidOperationException ex)
            {
                // Any InvalidOperationException that gets this far is read as a missing slot and
                // answered with 404.
                return Results.NotFound(new ApiEnvelope<string>("slot_not_found", ex.Message, false));
            }
        }

        /// <summary>
        /// Reads the working days of one campus; a null from the service is answered as
        /// campus_not_found.
        /// </summary>
        internal async Task<IResult> GetCampusWorkingDays(long campusId, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            var result = await service.GetCampusWorkingDaysAsync(campusId, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return result is null
                ? Results.NotFound(new ApiEnvelope<string>("campus_not_found", "The selected campus was not found.", false))
                : Results.Ok(new ApiEnvelope<CampusWorkingDaysResponse>(result, "Campus working days loaded.", true));
        }

        internal async Task<IResult> SaveCampusWorkingDays(SaveCampusWorkingDaysRequest request, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                // The service returns only a bool: true sends 200 with true as data, false sends
                // 404 campus_not_found; the saved days are not echoed back.
                var saved = await service.SaveCampusWorkingDaysAsync(request, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return saved
                    ? Results.Ok(new ApiEnvelope<bool>(true, "Campus working days saved.", true))
                    : Results.NotFound(new ApiEnvelope<string>("campus_not_found", "The selected campus was not found.", false));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        }

        /// <summary>
        /// Replaces a teacher's subject allocation and sends the integer returned by the service as
        /// data; no caller id or role flag is passed.
        /// </summary>
        internal async Task<IResult> ReplaceTeacherSubjectAllocation(ReplaceTeacherSubjectAllocationRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var count = await service.ReplaceTeacherSubjectAllocationAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<int>(count, "Teacher subject allocation updated.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        }

        /// <summary>
        /// Runs automatic timetable generation; on success the envelope message is taken from
        /// result.Message rather than a fixed text.
        /// </summary>
        internal async Task<IResult> AutoGenerateTimetable(AutoGenerateTimetableRequest request, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.AutoGenerateTimetableAsync(request, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
                return Results.Ok(new ApiEnvelope<AutoGenerateTimetableResponse>(result, result.Message, true));
            }
            catch (ArgumentException ex)
            {
                // ArgumentException must sit above the general catch, since the compiler rejects a
                // catch placed after one for its base type, so invalid input gets a plain
                // validation_error envelope.
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
            catch (Exception ex)
            {
                // Every other exception, cancellation included, becomes a 400 that carries a full
                // failure response, so clients can read it with the same shape as a success.
                var message = ex.GetBaseException().Message;
                // The failure holds false, the innermost exception message, three zeros, one guide
                // item pointing to /timetable/teacher-subject-crosstab with a Try again label, and
                // an empty final collection.
                var failure = new AutoGenerateTimetableResponse(
                    false,
                    message,
                    0,
                    0,
                    0,
                    [new AutoGenerateGuideItem("Auto generate failed", message, "/timetable/teacher-subject-crosstab", "Try again")],
                    []);
                // The envelope message and the failure data carry the same text, and the
                // envelope's success flag is false.
                return Results.BadRequest(new ApiEnvelope<AutoGenerateTimetableResponse>(failure, message, false));
            }
        }

        /// <summary>
        /// Creates a timetable and, per the success message, its weekly slots in one service call;
        /// only ArgumentException is mapped, so any other failure propagates.
        /// </summary>
        internal async Task<IResult> CreateTimetable(CreateTimetableRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.CreateTimetableAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(result, "Timetable and weekly slots created.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
        }

        /// <summary>
        /// Adds a single slot; a clash reported by the service becomes 409 timetable_conflict.
        /// </summary>
        internal async Task<IResult> CreateTimetableSlot(CreateTimetableSlotRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.CreateTimetableSlotAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(result, "Timetable slot created.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
            catch (TimetableConflictException ex)
            {
                return Results.Conflict(new ApiEnvelope<string>("timetable_conflict", ex.Message, false));
            }
        }

        internal async Task<IResult> GenerateTimetableSlots(long timetableId, GenerateTimetableSlotsRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var generated = await service.GenerateTimetableSlotsAsync(timetableId, request, cancellationToken);
                // Zero generated slots still counts as success: 0 gives "All requested slots
                // already exist.", and 3 gives "3 missing slot(s) generated."
                var message = generated == 0 ? "All requested slots already exist." : $"{generated} missing slot(s) generated.";
                return Results.Ok(new ApiEnvelope<int>(generated, message, true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
        }

        /// <summary>
        /// Updates one slot and maps three failures: bad input to 400, a clash to 409, and any
        /// InvalidOperationException to 404 not_found.
        /// </summary>
        internal async Task<IResult> UpdateTimetableSlot(long slotId, UpdateTimetableSlotRequest request, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            try
            {
                var result = await service.UpdateTimetableSlotAsync(slotId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<AcademicEntityCreatedResponse>(result, "Timetable slot updated.", true));
            }
            catch (ArgumentException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", ex.Message, false));
            }
            catch (TimetableConflictException ex)
            {
                // As in AssignFreePeriodSlot, the conflict catch comes before
                // InvalidOperationException, so a clash is not reported as not_found if it derives
                // from that type.
                return Results.Conflict(new ApiEnvelope<string>("timetable_conflict", ex.Message, false));
            }
            catch (InvalidOperationException ex)
            {
                return Results.NotFound(new ApiEnvelope<string>("not_found", ex.Message, false));
            }
        }

        /// <summary>
        /// Lists study materials with optional campus, grade, section and subject filters; take is
        /// a plain int with no default here, unlike the identity card student list, and it goes
        /// straight to the service with the caller id and SuperAdmin flag.
        /// </summary>
        internal async Task<IResult> GetStudyMaterials(long? campusId, long? gradeLevelId, long? sectionId, long? subjectId, int take, HttpContext context, [FromServices] IAcademicService service, CancellationToken cancellationToken)
        {
            var materials = await service.GetStudyMaterialsAsync(campusId, gradeLevelId, sectionId, subjectId, take, EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StudyMaterialResponse>>(materials, "Study materials loaded.", true));
        }
    }
}
