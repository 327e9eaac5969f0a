/*
 * Maps the reporting routes. It maps two management reports under a "/reporting" group guarded by
 * the "Roles.Reporting" policy, plus two self-service dashboards for students and teachers, each
 * guarded by its own role. Every handler resolves IReportingClient, passes it the caller's user id
 * and wraps the result in an ApiEnvelope. The group routes also pass whether the caller is a
 * SuperAdmin. The self routes turn a null result into a 404.
 */
using BelbeTro.Api.Services;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace BelbeTro.Api.Endpoints;

public static class ReportingEndpoints
{
    public static IEndpointRouteBuilder MapReportingEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // The policy applies only to routes mapped on reporting; the two self dashboards further
        // down are mapped on app and do not inherit it.
        var reporting = app.MapGroup(apiRoutePrefix + "/reporting").RequireAuthorization("Roles.Reporting");

        reporting.MapGet("/summary", async (
            HttpContext context,
            [Microsoft.AspNetCore.Mvc.FromServices] IReportingClient reportingClient,
            CancellationToken cancellationToken) =>
        {
            // The endpoint does no filtering of its own. It passes the user id and a SuperAdmin
            // role flag, and the reporting client decides what the summary contains.
            var summary = await reportingClient.Reports.GetSummaryAsync(
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            // Unlike the self dashboards, there is no null check here; whatever the client returns
            // is wrapped as-is.
            return Results.Ok(new ApiEnvelope<BelbeTro.Reporting.Contracts.ReportingSummaryResponse>(summary, "Reporting summary loaded."));
        });
        reporting.MapGet("/management-dashboard", async (
            HttpContext context,
            [Microsoft.AspNetCore.Mvc.FromServices] IReportingClient reportingClient,
            CancellationToken cancellationToken) =>
        {
            // The management dashboard follows the same pattern as the summary: the user id and
            // SuperAdmin flag go in, and the result is wrapped without a null check.
            var dashboard = await reportingClient.Reports.GetManagementDashboardAsync(
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<BelbeTro.Reporting.Contracts.ManagementDashboardResponse>(dashboard, "Management dashboard loaded."));
        });
        // The route sits directly under the prefix, so with "/api/v1" it becomes
        // "/api/v1/students/self/dashboard". It requires the Student role instead of the reporting
        // policy.
        app.MapGet(apiRoutePrefix + "/students/self/dashboard", async (
            HttpContext context,
            [Microsoft.AspNetCore.Mvc.FromServices] IReportingClient reportingClient,
            CancellationToken cancellationToken) =>
        {
            var dashboard = await reportingClient.Reports.GetStudentDashboardAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            // A null result means the caller's account has no active student record. It becomes a
            // 404 with code student_not_found instead of an empty success.
            return dashboard is null
                ? Results.NotFound(new ApiEnvelope<string>("student_not_found", "The signed-in account is not linked to an active student.", false))
                : Results.Ok(new ApiEnvelope<BelbeTro.Reporting.Contracts.StudentDashboardResponse>(dashboard, "Student dashboard loaded."));
        }).RequireAuthorization(policy => policy.RequireRole("Student"));
        // This route mirrors the student dashboard for staff: it is mapped outside the reporting
        // group and gated by the Teacher role.
        app.MapGet(apiRoutePrefix + "/teachers/self/dashboard", async (
            HttpContext context,
            [Microsoft.AspNetCore.Mvc.FromServices] IReportingClient reportingClient,
            CancellationToken cancellationToken) =>
        {
            var dashboard = await reportingClient.Reports.GetTeacherDashboardAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            // A null result is reported as a 404 with code teacher_not_found, meaning the account
            // is not linked to an active staff record.
            return dashboard is null
                ? Results.NotFound(new ApiEnvelope<string>("teacher_not_found", "The signed-in account is not linked to an active staff record.", false))
                : Results.Ok(new ApiEnvelope<BelbeTro.Reporting.Contracts.TeacherDashboardResponse>(dashboard, "Teacher dashboard loaded."));
        }).RequireAuthorization(policy => policy.RequireRole("Teacher"));

        return app;
    }
}
