/*
 * Registers the attendance HTTP routes under "{apiRoutePrefix}/attendance", all behind the
 * "Roles.Attendance" authorization policy. Each handler gets IAttendanceService from dependency
 * injection and passes it route and query values. Read handlers that are scoped to a caller also
 * pass context.CurrentUserId() and whether the user is in the "SuperAdmin" role. Every successful
 * result is wrapped in an ApiEnvelope with a fixed message. Only the crosstab, section-marking
 * read and section-marking save handlers turn an ArgumentException into a 400 response; the other
 * handlers let exceptions propagate.
 */
using System.Security.Claims;
using BelbeTro.Attendance.Application;
using BelbeTro.Attendance.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Shared.Infrastructure.Time;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

public static class AttendanceEndpoints
{
    /// <summary>
    /// Returns the same builder so registrations can be chained. The prefix is inserted as given,
    /// so "/api" produces routes such as "/api/attendance/crosstab".
    /// </summary>
    public static IEndpointRouteBuilder MapAttendanceEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // The policy is attached to the group, so every route added to it, including any new ones,
        // requires it.
        var group = app.MapGroup($"{apiRoutePrefix}/attendance")
            .RequireAuthorization("Roles.Attendance");

        group.MapGet("/dashboard-summary", async (
                HttpContext context,
                [FromServices] IAttendanceService service,
                [FromServices] IClock clock,
                CancellationToken cancellationToken) =>
        {
            // Today is taken as the UTC calendar date from the injected clock rather than local
            // time. For example, 23:30 UTC on a given day counts as that day, even where local
            // time has already moved to the next day.
            var response = await service.GetDashboardSummaryAsync(
                DateOnly.FromDateTime(clock.UtcNow),
                context.CurrentUserId(),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<AttendanceDashboardSummaryResponse>(response, "Attendance dashboard summary loaded."));
        });

        // campusId, startDate and endDate are bound from the query string. Minimal API binding
        // rejects the request before this handler runs if any of them is missing or cannot be
        // parsed.
        group.MapGet("/crosstab", async (
                long campusId,
                DateOnly startDate,
                DateOnly endDate,
                HttpContext context,
                [FromServices] IAttendanceService service,
                CancellationToken cancellationToken) =>
        {
            try
            {
                var response = await service.GetCrosstabAsync(
                    campusId,
                    startDate,
                    endDate,
                    context.CurrentUserId(),
                    context.User.IsInRole("SuperAdmin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<AttendanceCrosstabResponse>(response, "Attendance crosstab loaded."));
            }
            catch (ArgumentException exception)
            {
                // The error envelope carries "invalid_request" as its payload and the exception
                // message as its text. It passes false as a third argument, while the success
                // envelopes use only two arguments.
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", exception.Message, false));
            }
        });

        group.MapGet("/marking-options", async (
                HttpContext context,
                [FromServices] IAttendanceService service,
                CancellationToken cancellationToken) =>
        {
            var response = await service.GetMarkingSectionOptionsAsync(
                context.CurrentUserId(),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<AttendanceSectionFilterOptionResponse>>(response, "Attendance marking options loaded."));
        });

        group.MapGet("/absence-types", async (
                [FromServices] IAttendanceService service,
                CancellationToken cancellationToken) =>
        {
            var response = await service.GetAbsenceTypesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<AbsenceTypeResponse>>(response, "Absence types loaded."));
        });

        // There is no catch here, so an exception from saving the absence type is not mapped to a
        // 400 response.
        group.MapPost("/absence-types", async (
                CreateAbsenceTypeRequest request,
                [FromServices] IAttendanceService service,
                CancellationToken cancellationToken) =>
        {
            var response = await service.CreateAbsenceTypeAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<AbsenceTypeResponse>(response, "Absence type saved."));
        });

        // sectionId comes from the route, where the long constraint means a non-numeric segment
        // does not match this route. campusId, gradeLevelId and attendanceDate come from the query
        // string.
        group.MapGet("/sections/{sectionId:long}/marking", async (
                long sectionId,
                long campusId,
                long gradeLevelId,
                DateOnly attendanceDate,
                HttpContext context,
                [FromServices] IAttendanceService service,
                CancellationToken cancellationToken) =>
        {
            try
            {
                var response = await service.GetSectionAttendanceAsync(
                    campusId,
                    gradeLevelId,
                    sectionId,
                    attendanceDate,
                    context.CurrentUserId(),
                    context.User.IsInRole("SuperAdmin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<SectionAttendanceResponse>(response, "Section attendance loaded."));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", exception.Message, false));
            }
        });

        // Unlike the GET for the same path, the save receives neither the caller id nor the
        // SuperAdmin flag.
        group.MapPut("/sections/{sectionId:long}/marking", async (
                long sectionId,
                SaveSectionAttendanceRequest request,
                [FromServices] IAttendanceService service,
                CancellationToken cancellationToken) =>
        {
            try
            {
                // The route id overrides the body. For example, a PUT to /sections/7/marking with
                // a body SectionId of 9 saves a copy with SectionId 7, and the request is reused
                // unchanged only when the two ids already match.
                var normalized = request.SectionId == sectionId ? request : request with { SectionId = sectionId };
                var response = await service.SaveSectionAttendanceAsync(normalized, cancellationToken);
                return Results.Ok(new ApiEnvelope<SaveSectionAttendanceResponse>(response, "Section attendance saved."));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_request", exception.Message, false));
            }
        });

        // This handler has no ArgumentException handling, so a rejected request surfaces as an
        // unhandled error rather than a 400 response.
        group.MapPost("/student-sessions", async (
                MarkAttendanceRequest request,
                [FromServices] IAttendanceService service,
                CancellationToken cancellationToken) =>
        {
            var response = await service.MarkStudentAttendanceAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<AttendanceResultResponse>(response, "Attendance recorded."));
        });

        return app;
    }
}
