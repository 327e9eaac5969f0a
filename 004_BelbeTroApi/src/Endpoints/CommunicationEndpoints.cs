/*
 * Registers the HTTP routes for parent engagement, the noticeboard, leave, communication
 * administration, broadcasts, homework assignments and recipient groups, all under one shared
 * route prefix. Each handler reads the caller's id and roles or permission claims from the
 * HttpContext. It passes them, with the bound request body or route values, to
 * ICommunicationService, ILeaveClient or IAdminSettingsService, then wraps the result in an
 * ApiEnvelope of data, message and success flag. Authorization is layered: a group's policy
 * applies to every route in it, and many routes add their own policy on top, so both must pass.
 * Failures are translated per route: ArgumentException becomes 400, and chosen SqlException
 * numbers become 403, 404 or 409, while anything not caught propagates.
 */
using BelbeTro.AdminSettings.Application;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Communication.Application;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

/// <summary>
/// Static holder for a single extension method; it keeps no state, so all data reaches the handlers
/// through their bound parameters and injected services.
/// </summary>
public static class CommunicationEndpoints
{
    /// <summary>
    /// Builds every route by interpolating apiRoutePrefix in front of a fixed path, so a prefix of
    /// "/api" gives "/api/parent-engagement/dashboard". The same builder is returned for chaining.
    /// </summary>
    public static IEndpointRouteBuilder MapCommunicationEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // RequireRole passes when the user holds at least one of the listed roles, and every route
        // mapped on this group inherits the check.
        var engagement = app.MapGroup($"{apiRoutePrefix}/parent-engagement").RequireAuthorization(policy =>
            policy.RequireRole("Parent", "Teacher", "Principal", "Admin", "SuperAdmin"));

        engagement.MapGet("/dashboard", async (
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Parents and Teachers get false here, and SuperAdmin, Admin or Principal get true;
            // the service receives only this flag plus the user id and decides what the dashboard
            // contains.
            var isAdministrator = context.User.IsInRole("SuperAdmin") ||
                                  context.User.IsInRole("Admin") ||
                                  context.User.IsInRole("Principal");
            // EndpointAuth.CurrentUserId reads the caller's id from the authenticated user and is
            // passed to the service so results can be scoped to that person.
            var result = await service.GetParentEngagementDashboardAsync(
                EndpointAuth.CurrentUserId(context),
                isAdministrator,
                cancellationToken);
            // Every successful response uses the same envelope shape: the payload, a
            // human-readable message and true as the success flag.
            return Results.Ok(new ApiEnvelope<ParentEngagementDashboardResponse>(result, "Parent engagement dashboard loaded.", true));
        });

        // Sending uses the same administrator flag as the dashboard, so the service can apply
        // different rules for staff with oversight and for ordinary participants.
        engagement.MapPost("/messages", async (
            SendParentEngagementMessageRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // The administrator flag is computed inside the try so the whole call, including
                // role checks, shares the exception mapping below.
                var isAdministrator = context.User.IsInRole("SuperAdmin") ||
                                      context.User.IsInRole("Admin") ||
                                      context.User.IsInRole("Principal");
                var result = await service.SendParentEngagementMessageAsync(
                    request,
                    EndpointAuth.CurrentUserId(context),
                    isAdministrator,
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Message saved.", true));
            }
            catch (ArgumentException exception)
            {
                // Validation failures carry the fixed code "validation_error" as the envelope data
                // and the exception message as the text, with success set to false.
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51040 or 51041 or 51042)
            {
                return Results.Forbid();
            }
        });

        // The route-level role requirement is added to the group's policy, so the caller must pass
        // both; an Admin without the Parent or Teacher role is refused even though the group
        // admits Admin.
        engagement.MapPost("/whatsapp", async (
            QueueParentTeacherWhatsAppRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Unlike the messages route, no administrator flag is passed; only the request and
                // the current user id decide who receives the queued message.
                var result = await service.QueueParentTeacherWhatsAppAsync(
                    request,
                    EndpointAuth.CurrentUserId(context),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(
                    result,
                    "WhatsApp message queued for the other conversation participant.",
                    true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51040 or 51041)
            {
                return Results.Forbid();
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51043 or 51044)
            {
                return Results.Conflict(new ApiEnvelope<string>("whatsapp_unavailable", exception.Message, false));
            }
        }).RequireAuthorization(policy => policy.RequireRole("Parent", "Teacher"));

        // The notices group carries no role list of its own; instead it uses the named policy
        // applied on the next line.
        var notices = app.MapGroup($"{apiRoutePrefix}/notices");
        // Every notice route requires the "Roles.NoticeView" policy; the options and create routes
        // add "Roles.NoticeManage" on top.
        notices.RequireAuthorization("Roles.NoticeView");

        // take is a non-nullable int, so the request is rejected with 400 by parameter binding
        // when it is omitted; management is optional.
        notices.MapGet("/", async (
            [FromQuery] bool? management,
            [FromQuery] int take,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Only the SuperAdmin role widens notice visibility here; Admin and Principal are
            // treated like any other user by this flag.
            var isSuperAdmin = context.User.IsInRole("SuperAdmin");
            // An omitted management query parameter becomes false, so the default listing is the
            // ordinary reader view.
            var result = await service.GetNoticesAsync(EndpointAuth.CurrentUserId(context), isSuperAdmin, management ?? false, take, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<NoticeboardPostResponse>>(result, "Noticeboard items loaded.", true));
        });

        notices.MapGet("/unread-count", async (
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // The unread count is scoped the same way as the listing: the current user id plus the
            // SuperAdmin flag.
            var count = await service.GetUnreadNoticeCountAsync(
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<int>(count, "Unread notice count loaded.", true));
        });

        // The long route constraint means a non-numeric id does not match this route at all, so
        // such a request never reaches the handler.
        notices.MapPost("/{noticeId:long}/seen", async (
            long noticeId,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // The service reports whether a notice was marked; false covers any case it refuses or
            // cannot find.
            var marked = await service.MarkNoticeReadAsync(
                noticeId,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            // A marked notice returns 204 with no body, and an unmarked one returns 404.
            return marked ? Results.NoContent() : Results.NotFound();
        });

        // Feeds the notice audience picker and needs both the group's view policy and
        // "Roles.NoticeManage". The five lookups are started before any is awaited, so they run
        // concurrently.
        notices.MapGet("/options", async (
            HttpContext context,
            [FromServices] IAdminSettingsService adminSettings,
            [FromServices] ICommunicationService communication,
            CancellationToken cancellationToken) =>
        {
            var userId = EndpointAuth.CurrentUserId(context);
            var isSuperAdmin = context.User.IsInRole("SuperAdmin");
            // Academic years and grades take no user id, so they are the same for every caller,
            // while campuses, sections and groups are scoped by user and SuperAdmin flag.
            var academicYearsTask = adminSettings.GetAcademicYearOptionsAsync(cancellationToken);
            var campusesTask = adminSettings.GetCampusOptionsAsync(userId, isSuperAdmin, cancellationToken);
            var gradesTask = adminSettings.GetGradeOptionsAsync(cancellationToken);
            var sectionsTask = adminSettings.GetCascadingSectionOptionsAsync(userId, isSuperAdmin, cancellationToken);
            var groupsTask = communication.GetRecipientGroupsAsync(userId, isSuperAdmin, cancellationToken);
            // WhenAll waits for all five lookups and rethrows if any of them faulted, so no
            // partial options object is returned.
            await Task.WhenAll(academicYearsTask, campusesTask, gradesTask, sectionsTask, groupsTask);
            // The payload is an anonymous object, so the envelope is typed as object and the
            // property names below become the JSON field names.
            return Results.Ok(new ApiEnvelope<object>(new
            {
                academicYears = await academicYearsTask,
                campuses = await campusesTask,
                grades = await gradesTask,
                sections = await sectionsTask,
                groups = (await groupsTask).Where(group => group.IsActive).ToArray()
            }, "Notice audience options loaded.", true));
        }).RequireAuthorization("Roles.NoticeManage");

        // Publishing requires both the group's view policy and "Roles.NoticeManage"; the author is
        // the current user.
        notices.MapPost("/", async (
            CreateNoticeboardPostRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.CreateNoticeboardPostAsync(
                    request,
                    EndpointAuth.CurrentUserId(context),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Notice published.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51140)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Roles.NoticeManage");

        // Every leave route requires the "Leave.Access" policy; create, decision and the
        // review-based flags add further checks.
        var leave = app.MapGroup($"{apiRoutePrefix}/leave").RequireAuthorization("Leave.Access");

        // The type list needs no user context, so every caller with leave access sees the same
        // types.
        leave.MapGet("/types", async ([FromServices] ILeaveClient service, CancellationToken cancellationToken) =>
        {
            var result = await service.GetLeaveTypesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LeaveTypeResponse>>(result, "Leave types loaded.", true));
        });

        leave.MapGet("/requests", async ([FromQuery] int take, HttpContext context, [FromServices] ILeaveClient service, CancellationToken cancellationToken) =>
        {
            // CurrentPermissions supplies the caller's permission strings, which the next lines
            // compare case-insensitively.
            var permissions = EndpointAuth.CurrentPermissions(context.User);
            // Any permission starting with "Leave.Review" counts, such as "Leave.ReviewTeacher" or
            // "Leave.ReviewHr", as well as exact "Leave.Admin" or "Leave.ViewDepartment"; for
            // example a caller holding only "leave.reviewhod" gets true.
            var isAdmin = context.User.IsInRole("SuperAdmin") ||
                          permissions.Any(permission =>
                              permission.Equals("Leave.Admin", StringComparison.OrdinalIgnoreCase) ||
                              permission.Equals("Leave.ViewDepartment", StringComparison.OrdinalIgnoreCase) ||
                              permission.StartsWith("Leave.Review", StringComparison.OrdinalIgnoreCase));
            // take is required by binding as in the notices listing; the admin flag lets the
            // service widen the list beyond the caller's own requests.
            var result = await service.GetLeaveRequestsAsync(take, EndpointAuth.CurrentUserId(context), isAdmin, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LeaveRequestResponse>>(result, "Leave requests loaded.", true));
        });

        leave.MapGet("/balances", async (
            [FromQuery] long? staffId,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            // This check is narrower than the requests listing: only SuperAdmin, "Leave.Admin" or
            // "Leave.ReviewHr" qualify, and HasClaim matches the claim value exactly and
            // case-sensitively.
            var canReadAnyStaff = context.User.IsInRole("SuperAdmin") ||
                                  context.User.HasClaim("permission", "Leave.Admin") ||
                                  context.User.HasClaim("permission", "Leave.ReviewHr");
            // staffId is optional and passed as given; whether it is honoured for another person
            // depends on canReadAnyStaff inside the service.
            var result = await service.GetLeaveBalancesAsync(
                EndpointAuth.CurrentUserId(context),
                staffId,
                canReadAnyStaff,
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LeaveBalanceResponse>>(result, "Leave balances loaded.", true));
        });

        // module is a non-nullable string, so omitting it fails binding with 400; every other
        // filter is optional.
        leave.MapGet("/balance-report", async (
            [FromQuery] string module,
            [FromQuery] long? gradeLevelId,
            [FromQuery] long? sectionId,
            [FromQuery] string? search,
            [FromQuery] long? targetId,
            [FromQuery] int? year,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            // Only "student" or "staff" are accepted, in any letter case; anything else returns
            // 400 with the code "invalid_module".
            if (!module.Equals("student", StringComparison.OrdinalIgnoreCase) &&
                !module.Equals("staff", StringComparison.OrdinalIgnoreCase))
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_module", "Module must be either student or staff.", false));
            }

            // A null year does not match this pattern, so it passes here and is defaulted later;
            // for example year=1999 or year=2101 returns 400.
            if (year is < 2000 or > 2100)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_year", "Year must be between 2000 and 2100.", false));
            }

            var permissions = EndpointAuth.CurrentPermissions(context.User);
            // Uses the same broad admin test as the requests listing, so any "Leave.Review…"
            // permission widens the report.
            var isAdmin = context.User.IsInRole("SuperAdmin") ||
                          permissions.Any(permission =>
                              permission.Equals("Leave.Admin", StringComparison.OrdinalIgnoreCase) ||
                              permission.Equals("Leave.ViewDepartment", StringComparison.OrdinalIgnoreCase) ||
                              permission.StartsWith("Leave.Review", StringComparison.OrdinalIgnoreCase));
            // The module is lowercased before the call, so "STAFF" reaches the service as "staff".
            var result = await service.GetLeaveBalanceReportAsync(
                module.ToLowerInvariant(),
                EndpointAuth.CurrentUserId(context),
                isAdmin,
                gradeLevelId,
                sectionId,
                search,
                targetId,
                year ?? DateTime.UtcNow.Year,
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LeaveBalanceReportRowResponse>>(result, "Leave balance report loaded.", true));
        });

        // Evidence access is decided by the service from the caller id and CanReviewAnyLeave; a
        // refusal arrives as SQL error 51036.
        leave.MapGet("/requests/{leaveRequestId:long}/documents", async (
            long leaveRequestId,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.GetLeaveDocumentsAsync(
                    leaveRequestId,
                    EndpointAuth.CurrentUserId(context),
                    EndpointAuth.CanReviewAnyLeave(context.User),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LeaveDocumentResponse>>(result, "Leave evidence loaded.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51036)
            {
                // A refused evidence request returns a bare 403 without an envelope.
                return Results.Forbid();
            }
        });

        leave.MapGet("/documents/{leaveDocumentId:long}", async (
            long leaveDocumentId,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            // A null result covers both a missing document and one the caller may not see, and
            // both become 404.
            var document = await service.GetLeaveDocumentContentAsync(
                leaveDocumentId,
                EndpointAuth.CurrentUserId(context),
                EndpointAuth.CanReviewAnyLeave(context.User),
                cancellationToken);
            // Range processing is off, so the whole file is always sent in one response; the
            // homework document route below enables it.
            return document is null
                ? Results.NotFound()
                : Results.File(document.Content, document.ContentType, document.FileName, enableRangeProcessing: false);
        });

        leave.MapGet("/requests/{leaveRequestId:long}/history", async (
            long leaveRequestId,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // History uses the same access inputs and the same 51036 mapping as the documents
                // list.
                var result = await service.GetLeaveHistoryAsync(
                    leaveRequestId,
                    EndpointAuth.CurrentUserId(context),
                    EndpointAuth.CanReviewAnyLeave(context.User),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LeaveHistoryResponse>>(result, "Leave history loaded.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51036)
            {
                return Results.Forbid();
            }
        });

        leave.MapPost("/requests", async (
            CreateLeaveRequestRequest request,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Only SuperAdmin or an exact "Leave.Admin" claim counts here, so reviewers
                // without admin rights submit as ordinary staff.
                var isAdmin = context.User.IsInRole("SuperAdmin") ||
                              context.User.HasClaim("permission", "Leave.Admin");
                var result = await service.CreateLeaveRequestAsync(
                    request,
                    EndpointAuth.CurrentUserId(context),
                    isAdmin,
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Leave request submitted.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is >= 51034 and <= 51047)
            {
                return Results.Conflict(new ApiEnvelope<string>("leave_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Leave.Submit");

        // Needs "Leave.Review" on top of "Leave.Access". The outcome depends on which review
        // stages the caller holds, passed as a LeaveReviewAccess value.
        leave.MapPost("/requests/{leaveRequestId:long}/decision", async (
            long leaveRequestId,
            DecideLeaveRequestRequest request,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var permissions = EndpointAuth.CurrentPermissions(context.User);
                // The first flag is admin (SuperAdmin or "Leave.Admin"); the next four are the
                // teacher, HOD, HR and principal review permissions, each matched by exact name
                // ignoring case, not by prefix.
                var access = new LeaveReviewAccess(
                    context.User.IsInRole("SuperAdmin") ||
                    permissions.Contains("Leave.Admin", StringComparer.OrdinalIgnoreCase),
                    permissions.Contains("Leave.ReviewTeacher", StringComparer.OrdinalIgnoreCase),
                    permissions.Contains("Leave.ReviewHod", StringComparer.OrdinalIgnoreCase),
                    permissions.Contains("Leave.ReviewHr", StringComparer.OrdinalIgnoreCase),
                    permissions.Contains("Leave.ReviewPrincipal", StringComparer.OrdinalIgnoreCase));
                var result = await service.DecideLeaveRequestAsync(
                    leaveRequestId,
                    request,
                    EndpointAuth.CurrentUserId(context),
                    access,
                    cancellationToken);
                // The message is built from the returned status, so a result with Status
                // "Approved" gives "Leave request approved.".
                return Results.Ok(new ApiEnvelope<LeaveDecisionResponse>(result, "Leave request " + result.Status.ToLowerInvariant() + ".", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51031)
            {
                return Results.NotFound(new ApiEnvelope<string>("not_found", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51032 or 51033 or 51037 or 51038)
            {
                return Results.Conflict(new ApiEnvelope<string>("workflow_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Leave.Review");

        // Proxy responses add no policy beyond "Leave.Access"; only the caller id is sent, and the
        // service decides whether this user is the named proxy.
        leave.MapPost("/requests/{leaveRequestId:long}/proxy-response", async (
            long leaveRequestId,
            RespondLeaveProxyRequest request,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.RespondLeaveProxyAsync(
                    leaveRequestId,
                    request,
                    EndpointAuth.CurrentUserId(context),
                    cancellationToken);
                // The message follows the Accept flag the client sent, not a value read back from
                // the result.
                return Results.Ok(
                    new ApiEnvelope<LeaveDecisionResponse>(
                        result,
                        request.Accept ? "Proxy coverage accepted." : "Proxy coverage declined.",
                        true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51031)
            {
                // Unlike the decision route, a missing request here returns 404 with no envelope.
                return Results.NotFound();
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51032 ||
                (exception.Number >= 51039 && exception.Number <= 51040))
            {
                return Results.Conflict(new ApiEnvelope<string>("proxy_conflict", exception.Message, false));
            }
        });

        // Every communication-admin route requires the "Roles.Admin" policy and acts without
        // narrowing by the caller's own scope.
        var communication = app.MapGroup($"{apiRoutePrefix}/communication-admin").RequireAuthorization("Roles.Admin");
        communication.MapGet("/leave-types", async ([FromServices] ILeaveClient service, CancellationToken cancellationToken) =>
        {
            // Loads the settings view of leave types, a different service call from the plain type
            // list under the leave group.
            var result = await service.GetLeaveTypeSettingsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LeaveTypeResponse>>(result, "Leave type settings loaded.", true));
        });

        communication.MapPost("/leave-types", async (SaveLeaveTypeRequest request, [FromServices] ILeaveClient service, CancellationToken cancellationToken) =>
        {
            try
            {
                // A null id tells SaveLeaveTypeAsync to create; the update route below passes the
                // route id through the same method.
                var result = await service.SaveLeaveTypeAsync(null, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<LeaveTypeResponse>(result, "Leave type created.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 2601 or 2627)
            {
                return Results.Conflict(new ApiEnvelope<string>("duplicate_code", "Leave type code already exists.", false));
            }
        });

        communication.MapPut("/leave-types/{leaveTypeId:long}", async (
            long leaveTypeId,
            SaveLeaveTypeRequest request,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Same save path as creation, with the route id selecting the row to update and
                // the same duplicate-code mapping.
                var result = await service.SaveLeaveTypeAsync(leaveTypeId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<LeaveTypeResponse>(result, "Leave type updated.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 2601 or 2627)
            {
                return Results.Conflict(new ApiEnvelope<string>("duplicate_code", "Leave type code already exists.", false));
            }
        });

        communication.MapGet("/staff-leave-entitlements", async (
            [FromQuery] int? year,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            // The year is defaulted before validation, so an omitted year always passes and only
            // explicit years outside 2000–2100 are rejected.
            var effectiveYear = year ?? DateTime.UtcNow.Year;
            if (effectiveYear is < 2000 or > 2100)
            {
                return Results.BadRequest(new ApiEnvelope<string>("invalid_year", "Year must be between 2000 and 2100.", false));
            }

            var result = await service.GetStaffLeaveEntitlementsAsync(effectiveYear, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StaffLeaveEntitlementResponse>>(result, "Staff leave entitlements loaded.", true));
        });

        communication.MapPut("/staff-leave-entitlements", async (
            SaveStaffLeaveEntitlementRequest request,
            HttpContext context,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // The current user id is passed with the entitlement so the service can record who
                // made the change.
                var result = await service.SaveStaffLeaveEntitlementAsync(
                    request,
                    EndpointAuth.CurrentUserId(context),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<StaffLeaveEntitlementResponse>(result, "Staff leave entitlement saved.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        });

        communication.MapGet("/leave-requests", async (
            [FromQuery] int take,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            // Passes no user id and true for the admin flag, so the list is not narrowed to the
            // caller; take is still required by binding.
            var result = await service.GetLeaveRequestsAsync(take, null, true, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<LeaveRequestResponse>>(result, "Leave requests loaded.", true));
        });

        communication.MapDelete("/leave-requests/{leaveRequestId:long}", async (
            long leaveRequestId,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            // false from the service becomes 404 and true becomes 204.
            var deleted = await service.DeleteLeaveRequestAsync(leaveRequestId, cancellationToken);
            return deleted ? Results.NoContent() : Results.NotFound();
        });

        // This route and the other admin create routes through website settings have no try/catch,
        // so a service exception is not turned into 400 or 409 by these handlers.
        communication.MapPost("/public-threads", async (
            CreatePublicMessageThreadRequest request,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // No caller id is passed, so the service receives only the request body.
            var result = await service.CreatePublicMessageThreadAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Public message thread created.", true));
        });

        communication.MapPost("/public-replies", async (
            CreatePublicMessageReplyRequest request,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            var result = await service.CreatePublicMessageReplyAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Public message reply created.", true));
        });

        communication.MapPost("/leave-requests", async (
            CreateLeaveRequestRequest request,
            [FromServices] ILeaveClient service,
            CancellationToken cancellationToken) =>
        {
            // Creates a leave request with no current user and the admin flag set. This differs
            // from the staff route, which passes the caller and a computed flag and maps errors.
            var result = await service.CreateLeaveRequestAsync(request, null, true, cancellationToken);
            return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Leave request created.", true));
        });

        communication.MapPost("/media-assets", async (
            CreateMediaAssetRequest request,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // The media asset request is forwarded as is, with no user id.
            var result = await service.CreateMediaAssetAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Media asset created.", true));
        });

        communication.MapPost("/noticeboard-posts", async (
            CreateNoticeboardPostRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Calls the same CreateNoticeboardPostAsync as the notices POST route, but under
            // "Roles.Admin" and without mapping SQL error 51140.
            var result = await service.CreateNoticeboardPostAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Noticeboard post created.", true));
        });

        communication.MapPost("/gallery-items", async (
            CreateGalleryItemRequest request,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // The gallery item request is forwarded unchanged.
            var result = await service.CreateGalleryItemAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Gallery item created.", true));
        });

        communication.MapPost("/website-settings", async (
            CreateWebsiteSettingRequest request,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // The website setting request is forwarded unchanged, and the reply reuses the shared
            // created-entity response type.
            var result = await service.CreateWebsiteSettingAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<CommunicationEntityCreatedResponse>(result, "Website setting created.", true));
        });

        // Mapped directly on the app rather than a group, so the only checks are the
        // "Communication.Broadcast.ViewDelivery" policy and the SuperAdmin flag passed to the
        // service.
        app.MapGet($"{apiRoutePrefix}/communication/reports/data", async (
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            var result = await service.GetCommunicationReportSnapshotAsync(
                EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(
                new ApiEnvelope<CommunicationReportSnapshotResponse>(
                    result,
                    "Communication reporting data loaded.",
                    true));
        }).RequireAuthorization("Communication.Broadcast.ViewDelivery");

        // The broadcasts group holds only the default policy; each route below names the
        // permission policy it needs.
        var broadcasts = app.MapGroup($"{apiRoutePrefix}/communication/broadcasts");
        // With no arguments, RequireAuthorization applies the app's default authorization policy
        // to every broadcast route.
        broadcasts.RequireAuthorization();

        broadcasts.MapGet("/", async (
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Approvers and viewers, or SuperAdmin, get the wider approval view; the flag is
            // computed separately from the route's policy and passed to the service.
            var hasApprovalView = context.User.IsInRole("SuperAdmin") ||
                context.User.HasClaim("permission", "Communication.Broadcast.Approve") ||
                context.User.HasClaim("permission", "Communication.Broadcast.View");
            var result = await service.GetBroadcastsAsync(EndpointAuth.CurrentUserId(context), hasApprovalView, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<BroadcastResponse>>(result, "Broadcasts loaded.", true));
        }).RequireAuthorization("Communication.Broadcast.View");

        broadcasts.MapGet("/{broadcastId:long}", async (
            long broadcastId,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            var hasApprovalView = context.User.IsInRole("SuperAdmin") ||
                context.User.HasClaim("permission", "Communication.Broadcast.Approve") ||
                context.User.HasClaim("permission", "Communication.Broadcast.View");
            // The same approval-view flag scopes the single-item lookup; null becomes 404.
            var broadcast = await service.GetBroadcastAsync(broadcastId, EndpointAuth.CurrentUserId(context), hasApprovalView, cancellationToken);
            return broadcast is null
                ? Results.NotFound()
                : Results.Ok(new ApiEnvelope<BroadcastResponse>(broadcast, "Broadcast loaded.", true));
        }).RequireAuthorization("Communication.Broadcast.View");

        broadcasts.MapPost("/", async (
            SaveBroadcastRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // A null id creates a new draft, authored by the current user.
                var result = await service.SaveBroadcastAsync(null, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BroadcastResponse>(result, "Broadcast draft saved.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51101 or 51102)
            {
                return Results.Conflict(new ApiEnvelope<string>("broadcast_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Broadcast.Create");

        broadcasts.MapPut("/{broadcastId:long}", async (
            long broadcastId,
            SaveBroadcastRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Updates the draft named by the route id through the same save method.
                var result = await service.SaveBroadcastAsync(broadcastId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BroadcastResponse>(result, "Broadcast draft updated.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51101 or 51102)
            {
                return Results.Conflict(new ApiEnvelope<string>("broadcast_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Broadcast.Create");

        broadcasts.MapPost("/{broadcastId:long}/submit", async (
            long broadcastId,
            BroadcastDecisionRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Only RowVersion is read from the body; it is passed with the id so the service
                // can detect a broadcast changed since the client loaded it.
                var result = await service.SubmitBroadcastAsync(broadcastId, request.RowVersion, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BroadcastResponse>(result, "Broadcast submitted for approval.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51106)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51103)
            {
                return Results.Conflict(new ApiEnvelope<string>("broadcast_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Broadcast.Create");

        broadcasts.MapPost("/{broadcastId:long}/decision", async (
            long broadcastId,
            BroadcastDecisionRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // The full decision body is passed, and the message is built from the new status;
                // for example "Approved" gives "Broadcast approved.".
                var result = await service.DecideBroadcastAsync(broadcastId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BroadcastResponse>(result, "Broadcast " + result.Status.ToLowerInvariant() + ".", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51104 or 51105)
            {
                return Results.Conflict(new ApiEnvelope<string>("broadcast_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Broadcast.Approve");

        broadcasts.MapPost("/{broadcastId:long}/recipients/{recipientId:long}/decision", async (
            long broadcastId,
            long recipientId,
            AttachmentDecisionRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Reviews the attachment of one recipient within one broadcast, identified by both
                // route ids.
                var result = await service.DecideBroadcastAttachmentAsync(broadcastId, recipientId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BroadcastResponse>(result, "Student attachment reviewed.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51106 or 51107)
            {
                return Results.Conflict(new ApiEnvelope<string>("broadcast_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Broadcast.Approve");

        broadcasts.MapPost("/{broadcastId:long}/queue", async (
            long broadcastId,
            BroadcastDecisionRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.QueueBroadcastAsync(broadcastId, request.RowVersion, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BroadcastResponse>(result, "Broadcast queued for delivery.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is >= 51108 and <= 51111)
            {
                return Results.Conflict(new ApiEnvelope<string>("broadcast_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Broadcast.Send");

        broadcasts.MapPost("/{broadcastId:long}/cancel", async (
            long broadcastId,
            BroadcastDecisionRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Cancelling sends only the row version and caller id, like submit and queue.
                var result = await service.CancelBroadcastAsync(broadcastId, request.RowVersion, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BroadcastResponse>(result, "Broadcast cancelled.", true));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 51112 or 51113)
            {
                return Results.Conflict(new ApiEnvelope<string>("broadcast_conflict", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Broadcast.Cancel");

        broadcasts.MapGet("/providers", async (
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Listing provider configurations needs the send permission, while saving one needs
            // "Communication.Settings.Manage".
            var result = await service.GetBroadcastProviderConfigurationsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<BroadcastProviderConfigurationResponse>>(result, "Broadcast provider configurations loaded.", true));
        }).RequireAuthorization("Communication.Broadcast.Send");

        // channel is an unconstrained route string, passed to the service and echoed into the
        // message, so "Email" gives "Email provider configuration saved.".
        broadcasts.MapPut("/providers/{channel}", async (
            string channel,
            SaveBroadcastProviderConfigurationRequest request,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SaveBroadcastProviderConfigurationAsync(channel, request, cancellationToken);
                return Results.Ok(
                    new ApiEnvelope<BroadcastProviderConfigurationResponse>(
                        result,
                        channel + " provider configuration saved.",
                        true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Settings.Manage");

        // Homework routes share the "Roles.AssignmentView" policy; options and every write add
        // "Roles.AssignmentManage".
        var homework = app.MapGroup($"{apiRoutePrefix}/communication/homework-assignments");
        homework.RequireAuthorization("Roles.AssignmentView");

        homework.MapGet("/", async (
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Listing is scoped by caller id and the SuperAdmin flag only.
            var result = await service.GetHomeworkAssignmentsAsync(
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<HomeworkAssignmentResponse>>(result, "Assignments loaded.", true));
        });

        // Same concurrent pattern as the notice options, with subjects added as a sixth lookup;
        // only active groups are returned.
        homework.MapGet("/options", async (
            HttpContext context,
            [FromServices] IAdminSettingsService adminSettings,
            [FromServices] ICommunicationService communication,
            CancellationToken cancellationToken) =>
        {
            var userId = EndpointAuth.CurrentUserId(context);
            var isSuperAdmin = context.User.IsInRole("SuperAdmin");
            var academicYearsTask = adminSettings.GetAcademicYearOptionsAsync(cancellationToken);
            var campusesTask = adminSettings.GetCampusOptionsAsync(userId, isSuperAdmin, cancellationToken);
            var gradesTask = adminSettings.GetGradeOptionsAsync(cancellationToken);
            var sectionsTask = adminSettings.GetCascadingSectionOptionsAsync(userId, isSuperAdmin, cancellationToken);
            var subjectsTask = adminSettings.GetSubjectsAsync(cancellationToken);
            var groupsTask = communication.GetRecipientGroupsAsync(userId, isSuperAdmin, cancellationToken);
            await Task.WhenAll(academicYearsTask, campusesTask, gradesTask, sectionsTask, subjectsTask, groupsTask);
            return Results.Ok(new ApiEnvelope<object>(new
            {
                academicYears = await academicYearsTask,
                campuses = await campusesTask,
                grades = await gradesTask,
                sections = await sectionsTask,
                subjects = await subjectsTask,
                groups = (await groupsTask).Where(group => group.IsActive).ToArray()
            }, "Assignment options loaded.", true));
        }).RequireAuthorization("Roles.AssignmentManage");

        homework.MapGet("/{homeworkId:long}", async (
            long homeworkId,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // A null result becomes 404, covering both a missing assignment and one outside the
            // caller's scope.
            var result = await service.GetHomeworkAssignmentAsync(
                homeworkId,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return result is null
                ? Results.NotFound()
                : Results.Ok(new ApiEnvelope<HomeworkAssignmentResponse>(result, "Assignment loaded.", true));
        });

        homework.MapGet("/{homeworkId:long}/document", async (
            long homeworkId,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // The same scope inputs decide document access; null becomes 404.
            var result = await service.GetHomeworkAssignmentDocumentAsync(
                homeworkId,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin"),
                cancellationToken);
            return result is null
                ? Results.NotFound()
                : Results.File(result.Content, result.ContentType, result.FileName, enableRangeProcessing: true);
        });

        homework.MapPost("/", async (
            SaveHomeworkAssignmentRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Here SuperAdmin or Admin counts as elevated, and Principal does not, unlike the
                // parent-engagement routes.
                var result = await service.SaveHomeworkAssignmentAsync(
                    null,
                    request,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<HomeworkAssignmentResponse>(result, "Assignment created.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("assignment_error", exception.Message, false));
            }
        }).RequireAuthorization("Roles.AssignmentManage");

        homework.MapPut("/{homeworkId:long}", async (
            long homeworkId,
            SaveHomeworkAssignmentRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SaveHomeworkAssignmentAsync(
                    homeworkId,
                    request,
                    EndpointAuth.CurrentUserId(context),
                    context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                    cancellationToken);
                return Results.Ok(new ApiEnvelope<HomeworkAssignmentResponse>(result, "Assignment updated.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (InvalidOperationException exception)
            {
                return Results.NotFound(new ApiEnvelope<string>("not_found", exception.Message, false));
            }
        }).RequireAuthorization("Roles.AssignmentManage");

        homework.MapDelete("/{homeworkId:long}", async (
            long homeworkId,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Deletion uses the same elevated flag as create and update; false becomes 404.
            var result = await service.DeleteHomeworkAssignmentAsync(
                homeworkId,
                EndpointAuth.CurrentUserId(context),
                context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin"),
                cancellationToken);
            return result ? Results.NoContent() : Results.NotFound();
        }).RequireAuthorization("Roles.AssignmentManage");

        // Recipient-group routes hold the default policy at group level and add broadcast
        // permissions per route.
        var groups = app.MapGroup($"{apiRoutePrefix}/communication/recipient-groups");
        groups.RequireAuthorization();

        groups.MapGet("/", async (
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Listing needs the broadcast view permission and is scoped by caller id and
            // SuperAdmin flag.
            var result = await service.GetRecipientGroupsAsync(EndpointAuth.CurrentUserId(context), context.User.IsInRole("SuperAdmin"), cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<RecipientGroupResponse>>(result, "Recipient groups loaded.", true));
        }).RequireAuthorization("Communication.Broadcast.View");

        groups.MapPost("/", async (
            SaveRecipientGroupRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // A null id creates a group owned by the current user; a duplicate name becomes
                // 409 with a fixed message.
                var result = await service.SaveRecipientGroupAsync(null, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<RecipientGroupResponse>(result, "Recipient group created.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 2601 or 2627)
            {
                return Results.Conflict(new ApiEnvelope<string>("duplicate_group", "A recipient group with this name already exists.", false));
            }
        }).RequireAuthorization("Communication.Broadcast.Create");

        groups.MapPut("/{recipientGroupId:long}", async (
            long recipientGroupId,
            SaveRecipientGroupRequest request,
            HttpContext context,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var result = await service.SaveRecipientGroupAsync(recipientGroupId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<RecipientGroupResponse>(result, "Recipient group updated.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51120)
            {
                return Results.NotFound(new ApiEnvelope<string>("not_found", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number is 2601 or 2627)
            {
                return Results.Conflict(new ApiEnvelope<string>("duplicate_group", "A recipient group with this name already exists.", false));
            }
        }).RequireAuthorization("Communication.Broadcast.Create");

        groups.MapPost("/{recipientGroupId:long}/contacts", async (
            long recipientGroupId,
            AddRecipientGroupContactRequest request,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // No caller id is passed when adding a contact; 51120 again stands for an unknown
                // group and becomes 404.
                var result = await service.AddRecipientGroupContactAsync(recipientGroupId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<RecipientGroupMemberResponse>(result, "Contact added to recipient group.", true));
            }
            catch (ArgumentException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
            catch (Microsoft.Data.SqlClient.SqlException exception) when (exception.Number == 51120)
            {
                return Results.NotFound(new ApiEnvelope<string>("not_found", exception.Message, false));
            }
        }).RequireAuthorization("Communication.Broadcast.Create");

        groups.MapDelete("/{recipientGroupId:long}/members/{recipientGroupMemberId:long}", async (
            long recipientGroupId,
            long recipientGroupMemberId,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Both route ids go to the service; false becomes 404.
            var deleted = await service.DeleteRecipientGroupMemberAsync(recipientGroupId, recipientGroupMemberId, cancellationToken);
            return deleted ? Results.NoContent() : Results.NotFound();
        }).RequireAuthorization("Communication.Broadcast.Create");

        groups.MapDelete("/{recipientGroupId:long}", async (
            long recipientGroupId,
            [FromServices] ICommunicationService service,
            CancellationToken cancellationToken) =>
        {
            // Deleting a whole group follows the same true-204, false-404 rule.
            var deleted = await service.DeleteRecipientGroupAsync(recipientGroupId, cancellationToken);
            return deleted ? Results.NoContent() : Results.NotFound();
        }).RequireAuthorization("Communication.Broadcast.Create");

        // Returning the builder lets the caller chain further mappings after this one.
        return app;
    }
}
