/*
 * Registers HTTP endpoints under a caller-supplied route prefix, forwards each request to service
 * clients, and wraps the results in ApiEnvelope responses. Admission routes require the
 * "Roles.Admin" policy and go through IStudentLifecycleClient.Admissions. The student summary and
 * student lookup routes require "Roles.StudentAccess" and use IStudentLifecycleClient.Students and
 * IFinanceClient.Accounting. A null or false result from a client becomes a 404 with a "not_found"
 * payload. The list and detail routes pass the caller's user id and SuperAdmin role flag to the
 * client along with the query.
 */
using BelbeTro.Admissions.Contracts;
using BelbeTro.Api.Services;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

public static class AdmissionsStudentsEndpoints
{
    /// <summary>
    /// Returns the same builder so calls can be chained. apiRoutePrefix is interpolated as given,
    /// so "/api" yields routes such as "/api/admissions/drafts".
    /// </summary>
    public static IEndpointRouteBuilder MapAdmissionsStudentsEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        var admissions = app.MapGroup($"{apiRoutePrefix}/admissions").RequireAuthorization("Roles.Admin");
        // Answers 200 with whatever CreateDraftAsync returns, since this handler has no not-found
        // branch.
        admissions.MapPost("/drafts", async (SubmitAdmissionRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var result = await lifecycle.Admissions.CreateDraftAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<AdmissionSummaryResponse>(result, "Admission draft saved.", true));
        });
        // The :long constraint means a non-numeric id does not match this route at all. A null
        // result from UpdateDraftAsync is reported as 404.
        admissions.MapPut("/requests/{admissionRequestId:long}", async (long admissionRequestId, SubmitAdmissionRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var result = await lifecycle.Admissions.UpdateDraftAsync(admissionRequestId, request, cancellationToken);
            return result is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "Admission request not found.", false))
                : Results.Ok(new ApiEnvelope<AdmissionSummaryResponse>(result, "Admission draft updated.", true));
        });
        // Only request.Status is forwarded. A false result from SetStatusAsync is reported as 404
        // and is not told apart from any other cause.
        admissions.MapPut("/requests/{admissionRequestId:long}/status", async (long admissionRequestId, SetAdmissionStatusRequest request, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var updated = await lifecycle.Admissions.SetStatusAsync(admissionRequestId, request.Status, cancellationToken);
            return updated
                ? Results.Ok(new ApiEnvelope<string>("updated", "Admission status updated.", true))
                : Results.NotFound(new ApiEnvelope<string>("not_found", "Admission request not found.", false));
        });
        admissions.MapGet("/requests", async (long? campusId, string? campusName, string? status, string? search, int skip, int take, HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            // Negative skip becomes 0, and a take of zero or less becomes 50, so skip=-5&take=0
            // reaches the client as skip 0, take 50. No upper bound on take is applied here. The
            // caller's id and SuperAdmin membership are passed along with the filters.
            var rows = await lifecycle.Admissions.GetRequestsAsync(
                campusId,
                campusName,
                status,
                search,
                skip < 0 ? 0 : skip,
                take <= 0 ? 50 : take,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<AdmissionGridRowResponse>>(rows, "Admission requests loaded.", true));
        });
        // Passes the same caller id and SuperAdmin flag as the list route. A null result becomes
        // 404.
        admissions.MapGet("/requests/{admissionRequestId:long}", async (long admissionRequestId, HttpContext context, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var item = await lifecycle.Admissions.GetRequestByIdAsync(
                admissionRequestId,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return item is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "Admission request not found.", false))
                : Results.Ok(new ApiEnvelope<AdmissionDetailResponse>(item, "Admission details loaded.", true));
        });

        var students = app.MapGroup($"{apiRoutePrefix}/students").RequireAuthorization("Roles.StudentAccess");
        // Always answers 200 with the summary as returned, with no not-found branch.
        students.MapGet("/{studentId:long}", async (long studentId, [FromServices] IStudentLifecycleClient lifecycle, CancellationToken cancellationToken) =>
        {
            var summary = await lifecycle.Students.GetSummaryAsync(studentId, cancellationToken);
            return Results.Ok(new ApiEnvelope<BelbeTro.Students.Contracts.StudentSummaryResponse>(summary, "Student summary loaded.", true));
        });

        var lookups = app.MapGroup($"{apiRoutePrefix}/lookups").RequireAuthorization("Roles.StudentAccess");
        // A take of zero or less defaults to 25 here, unlike the 50 used by the admission list.
        lookups.MapGet("/students", async (string? search, int take, [FromServices] IFinanceClient finance, CancellationToken cancellationToken) =>
        {
            var rows = await finance.Accounting.SearchStudentsAsync(search, take <= 0 ? 25 : take, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<BelbeTro.Finance.Contracts.StudentLookupResponse>>(rows, "Student lookup loaded.", true));
        });
        return app;
    }
}
