/*
 * Registers the HTTP routes for trial signup and resume, the signed-in trial workspace, trial lead
 * and customer account management, the trial journey and the implementation guide, all under the
 * given route prefix. Each handler gets its service from dependency injection and passes it route
 * values, the request body, and the caller's user id or roles read through EndpointAuth. The
 * handler then wraps the result in an ApiEnvelope with a message and a success flag. Services
 * report "not found" by returning null, which becomes 404 with a code, and most handlers turn
 * InvalidOperationException into 400. Authorization is set per route group.
 */
using BelbeTro.Identity.Customers;
using BelbeTro.Identity.Hosting;
using BelbeTro.Identity.Implementer;
using BelbeTro.Identity.Trials;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.RateLimiting;

namespace BelbeTro.Api.Endpoints;

public static class IdentityEndpoints
{
    /// <summary>
    /// Returns the same builder so the call can be chained at startup. apiRoutePrefix is placed in
    /// front of every group path, so a prefix of "/api" yields routes such as "/api/auth/trial".
    /// </summary>
    public static IEndpointRouteBuilder MapIdentityEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // The auth routes from the separate extension are mapped first and get the same prefix, so
        // they sit beside the public trial routes under "{prefix}/auth".
        app.MapIdentityAuthEndpoints(apiRoutePrefix);

        // This group has no authorization requirement of its own. Both routes on it mark
        // themselves AllowAnonymous and share the "trial-signup" rate-limit policy, so signup and
        // resume count against whatever limits that named policy sets.
        var trialPublicGroup = app.MapGroup($"{apiRoutePrefix}/auth");
        trialPublicGroup.MapPost("/trial", async (
            CreateTrialRequest request,
            [FromServices] ITrialManagementService service,
            CancellationToken cancellationToken) =>
        {
            // Only InvalidOperationException is caught, and its message is sent back to the caller
            // as the envelope message. Any other exception leaves the handler uncaught.
            try
            {
                var response = await service.CreateTrialAsync(request, cancellationToken);
                return Results.Ok(new ApiEnvelope<CreateTrialResponse>(response, "Your 14-day trial is ready. Login credentials were emailed to you.", true));
            }
            catch (InvalidOperationException ex)
            {
                // The data part carries a fixed machine-readable code, so clients can tell a
                // rejected signup from other 400s without parsing the message text.
                return Results.BadRequest(new ApiEnvelope<object>(new { code = "TRIAL_REQUEST_INVALID" }, ex.Message, false));
            }
        })
            .RequireRateLimiting("trial-signup")
            .AllowAnonymous();

        trialPublicGroup.MapPost("/trial/resume", async (
            ResumeTrialRequest request,
            [FromServices] ITrialManagementService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var response = await service.ResumeTrialAsync(request, cancellationToken);
                // A null result means the service found no matching trial. It gets its own 404
                // code, TRIAL_NOT_FOUND, apart from the 400 returned for input the service
                // rejects.
                return response is null
                    ? Results.NotFound(new ApiEnvelope<object>(new { code = "TRIAL_NOT_FOUND" }, "Trial school was not found.", false))
                    : Results.Ok(new ApiEnvelope<TrialWorkspaceResponse>(response, "Trial school loaded. Use the role usernames with your trial password.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<object>(new { code = "TRIAL_RESUME_INVALID" }, ex.Message, false));
            }
        })
            .RequireRateLimiting("trial-signup")
            .AllowAnonymous();

        // RequireAuthorization with no policy admits any authenticated user. The workspace is
        // looked up only by the caller's user id, never by a route value, so each login reaches
        // only the trial linked to it.
        var trialGroup = app.MapGroup($"{apiRoutePrefix}/trial/workspace").RequireAuthorization();
        trialGroup.MapGet("/", async (
            HttpContext context,
            [FromServices] ITrialManagementService service,
            CancellationToken cancellationToken) =>
        {
            // There is no try/catch here, so only a null result is mapped (to 404). Exceptions
            // from the service are not turned into envelopes.
            var response = await service.GetWorkspaceForUserAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            return response is null
                ? Results.NotFound(new ApiEnvelope<object>(new { code = "TRIAL_WORKSPACE_NOT_FOUND" }, "No trial school is linked to this login.", false))
                : Results.Ok(new ApiEnvelope<TrialWorkspaceResponse>(response, "Trial workspace loaded.", true));
        });

        // Every route on this group needs the SuperAdmin role, and all leads are returned without
        // paging.
        var trialLeadGroup = app.MapGroup($"{apiRoutePrefix}/trial-leads").RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));
        trialLeadGroup.MapGet("/", async (
            [FromServices] ITrialManagementService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.GetLeadsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<TrialLeadResponse>>(response, "Trial leads loaded.", true));
        });

        // The :long constraint means a non-numeric leadId does not match this route, so the
        // handler never runs for it. The caller's user id is passed along with the request so the
        // service receives who performed the extension.
        trialLeadGroup.MapPost("/{leadId:long}/extend", async (
            long leadId,
            ExtendTrialRequest request,
            HttpContext context,
            [FromServices] ITrialManagementService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var response = await service.ExtendTrialAsync(leadId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return response is null
                    ? Results.NotFound(new ApiEnvelope<object>(new { code = "TRIAL_LEAD_NOT_FOUND" }, "Trial lead was not found.", false))
                    : Results.Ok(new ApiEnvelope<TrialLeadResponse>(response, "Trial period extended.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<object>(new { code = "TRIAL_EXTENSION_INVALID" }, ex.Message, false));
            }
        });

        // Account routes are SuperAdmin only. accountKey is an unconstrained string passed to the
        // service as is.
        var customerManagementGroup = app.MapGroup($"{apiRoutePrefix}/customer-management")
            .RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        customerManagementGroup.MapGet("/accounts", async (
            [FromServices] ICustomerManagementService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.GetAccountsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<CustomerAccountSummaryResponse>>(response, "Customer accounts loaded.", true));
        });

        customerManagementGroup.MapGet("/accounts/{accountKey}", async (
            string accountKey,
            [FromServices] ICustomerManagementService service,
            CancellationToken cancellationToken) =>
        {
            // A null result from the lookup becomes 404 with CUSTOMER_ACCOUNT_NOT_FOUND. The list
            // route above returns the collection directly, even when it is empty.
            var response = await service.GetAccountAsync(accountKey, cancellationToken);
            return response is null
                ? Results.NotFound(new ApiEnvelope<object>(new { code = "CUSTOMER_ACCOUNT_NOT_FOUND" }, "Customer account was not found.", false))
                : Results.Ok(new ApiEnvelope<CustomerAccountDetailResponse>(response, "Customer account loaded.", true));
        });

        // For each of the five account changes, the service call is wrapped in a lambda and handed
        // to EndpointAuth.CustomerAccountActionAsync. The call therefore runs inside that helper,
        // and the helper alone decides the status code and envelope for success, missing accounts
        // and errors.
        customerManagementGroup.MapPost("/accounts/{accountKey}/status", async (
            string accountKey,
            SetCustomerStatusRequest request,
            [FromServices] ICustomerManagementService service,
            CancellationToken cancellationToken) =>
            await EndpointAuth.CustomerAccountActionAsync(() => service.SetStatusAsync(accountKey, request, cancellationToken)));

        customerManagementGroup.MapPost("/accounts/{accountKey}/enabled", async (
            string accountKey,
            SetSchoolEnabledRequest request,
            [FromServices] ICustomerManagementService service,
            CancellationToken cancellationToken) =>
            await EndpointAuth.CustomerAccountActionAsync(() => service.SetEnabledAsync(accountKey, request, cancellationToken)));

        customerManagementGroup.MapPost("/accounts/{accountKey}/root-password", async (
            string accountKey,
            SetRootPasswordRequest request,
            [FromServices] ICustomerManagementService service,
            CancellationToken cancellationToken) =>
            await EndpointAuth.CustomerAccountActionAsync(() => service.SetRootPasswordAsync(accountKey, request, cancellationToken)));

        customerManagementGroup.MapPost("/accounts/{accountKey}/billing", async (
            string accountKey,
            SaveCustomerBillingRequest request,
            [FromServices] ICustomerManagementService service,
            CancellationToken cancellationToken) =>
            await EndpointAuth.CustomerAccountActionAsync(() => service.SaveBillingAsync(accountKey, request, cancellationToken)));

        // Recording a payment is the only account action that also passes the caller's user id,
        // evaluated inside the deferred lambda when the helper invokes it.
        customerManagementGroup.MapPost("/accounts/{accountKey}/payments", async (
            string accountKey,
            RecordCustomerPaymentRequest request,
            HttpContext context,
            [FromServices] ICustomerManagementService service,
            CancellationToken cancellationToken) =>
            await EndpointAuth.CustomerAccountActionAsync(() => service.RecordPaymentAsync(accountKey, request, EndpointAuth.CurrentUserId(context), cancellationToken)));

        // Either of the two roles is enough. Both admins and super admins use the journey, and it
        // is always resolved from the caller's own user id.
        var trialJourneyGroup = app.MapGroup($"{apiRoutePrefix}/trial-journey")
            .RequireAuthorization(policy => policy.RequireRole("SuperAdmin", "Admin"));

        trialJourneyGroup.MapGet("/", async (
            HttpContext context,
            [FromServices] ITrialJourneyService service,
            CancellationToken cancellationToken) =>
        {
            // Unlike the other handlers, this one catches every exception and returns a 500
            // problem-details response carrying the exception message. GetOrCreateAsync may create
            // the journey, so a failure there still produces a response.
            try
            {
                var response = await service.GetOrCreateAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
                return response is null
                    ? Results.NotFound(new ApiEnvelope<object>(new { code = "TRIAL_JOURNEY_NOT_FOUND" }, "No trial journey is linked to this login.", false))
                    : Results.Ok(new ApiEnvelope<TrialJourneyResponse>(response, "Trial journey loaded.", true));
            }
            catch (Exception ex)
            {
                return Results.Problem(ex.Message, statusCode: StatusCodes.Status500InternalServerError);
            }
        });

        // The body is nullable, so a heartbeat with no JSON body binds request as null and passes
        // a null step key to HeartbeatAsync.
        trialJourneyGroup.MapPost("/heartbeat", async (
            HttpContext context,
            TrialJourneyStepRequest? request,
            [FromServices] ITrialJourneyService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.HeartbeatAsync(EndpointAuth.CurrentUserId(context), request?.StepKey, cancellationToken);
            return ToTrialJourneyResult(response, "Trial journey activity recorded.");
        });

        // The step and work-item routes all map their result through ToTrialJourneyResult, so a
        // null journey gives the same 404 as the GET route. These routes have no try/catch, so
        // exceptions from the service propagate.
        trialJourneyGroup.MapPost("/steps/{stepKey}/start", async (
            string stepKey,
            HttpContext context,
            [FromServices] ITrialJourneyService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.StartStepAsync(EndpointAuth.CurrentUserId(context), stepKey, cancellationToken);
            return ToTrialJourneyResult(response, "Trial journey step opened.");
        });

        trialJourneyGroup.MapPost("/steps/{stepKey}/complete", async (
            string stepKey,
            HttpContext context,
            [FromServices] ITrialJourneyService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.CompleteStepAsync(EndpointAuth.CurrentUserId(context), stepKey, cancellationToken);
            return ToTrialJourneyResult(response, "Trial journey step completed.");
        });

        trialJourneyGroup.MapPost("/steps/{stepKey}/skip", async (
            string stepKey,
            HttpContext context,
            [FromServices] ITrialJourneyService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.SkipStepAsync(EndpointAuth.CurrentUserId(context), stepKey, cancellationToken);
            return ToTrialJourneyResult(response, "Trial journey step skipped.");
        });

        // A work item is identified by the pair of moduleKey and workItemKey. Both segments are
        // required for the route to match, for example "/work-items/library/book-entry/start".
        trialJourneyGroup.MapPost("/work-items/{moduleKey}/{workItemKey}/start", async (
            string moduleKey,
            string workItemKey,
            HttpContext context,
            [FromServices] ITrialJourneyService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.StartWorkItemAsync(EndpointAuth.CurrentUserId(context), moduleKey, workItemKey, cancellationToken);
            return ToTrialJourneyResult(response, "Trial journey form opened.");
        });

        trialJourneyGroup.MapPost("/work-items/{moduleKey}/{workItemKey}/complete", async (
            string moduleKey,
            string workItemKey,
            HttpContext context,
            [FromServices] ITrialJourneyService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.CompleteWorkItemAsync(EndpointAuth.CurrentUserId(context), moduleKey, workItemKey, cancellationToken);
            return ToTrialJourneyResult(response, "Trial journey form completed.");
        });

        trialJourneyGroup.MapPost("/work-items/{moduleKey}/{workItemKey}/skip", async (
            string moduleKey,
            string workItemKey,
            HttpContext context,
            [FromServices] ITrialJourneyService service,
            CancellationToken cancellationToken) =>
        {
            var response = await service.SkipWorkItemAsync(EndpointAuth.CurrentUserId(context), moduleKey, workItemKey, cancellationToken);
            return ToTrialJourneyResult(response, "Trial journey form skipped.");
        });

        // Calling RequireAuthorization on the group as a separate statement has the same effect as
        // chaining it. Any authenticated user may use these routes, and the caller's roles go to
        // the service so the guide it returns can differ by role.
        var implementerGroup = app.MapGroup($"{apiRoutePrefix}/implementer");
        implementerGroup.RequireAuthorization();

        implementerGroup.MapGet("/", async (
            HttpContext context,
            [FromServices] IImplementerGuideService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Roles are read from context.User, the claims principal set by authentication.
                // The user id comes from the whole HttpContext.
                var response = await service.GetHubAsync(EndpointAuth.CurrentUserId(context), EndpointAuth.CurrentRoles(context.User), cancellationToken);
                return Results.Ok(new ApiEnvelope<ImplementerHubResponse>(response, "Implementation guide loaded.", true));
            }
            catch (Exception ex)
            {
                return Results.Problem(ex.Message, statusCode: StatusCodes.Status500InternalServerError);
            }
        });

        implementerGroup.MapPost("/tracks/{trackKey}/steps/{stepKey}/start", async (
            string trackKey,
            string stepKey,
            HttpContext context,
            [FromServices] IImplementerGuideService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Start, complete and skip all return the full updated hub rather than just the
                // changed step, so the client can redraw from one response.
                var response = await service.StartStepAsync(EndpointAuth.CurrentUserId(context), trackKey, stepKey, EndpointAuth.CurrentRoles(context.User), cancellationToken);
                return Results.Ok(new ApiEnvelope<ImplementerHubResponse>(response, "Implementation step opened.", true));
            }
            catch (InvalidOperationException ex)
            {
                // In this group a rejected action returns the string "validation_error" as the
                // envelope data, not the object with a code field used by the trial and journey
                // routes. Clients need to handle both shapes.
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        });

        implementerGroup.MapPost("/tracks/{trackKey}/steps/{stepKey}/complete", async (
            string trackKey,
            string stepKey,
            HttpContext context,
            [FromServices] IImplementerGuideService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var response = await service.CompleteStepAsync(EndpointAuth.CurrentUserId(context), trackKey, stepKey, EndpointAuth.CurrentRoles(context.User), cancellationToken);
                return Results.Ok(new ApiEnvelope<ImplementerHubResponse>(response, "Implementation step completed.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        });

        implementerGroup.MapPost("/tracks/{trackKey}/steps/{stepKey}/skip", async (
            string trackKey,
            string stepKey,
            HttpContext context,
            [FromServices] IImplementerGuideService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var response = await service.SkipStepAsync(EndpointAuth.CurrentUserId(context), trackKey, stepKey, EndpointAuth.CurrentRoles(context.User), cancellationToken);
                return Results.Ok(new ApiEnvelope<ImplementerHubResponse>(response, "Implementation step skipped.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        });

        return app;
    }

    /// <summary>
    /// Shared by the journey mutation routes so they all map results the same way. For example, a
    /// null result from StartStepAsync gives 404 with TRIAL_JOURNEY_NOT_FOUND, and a non-null
    /// result gives 200 with the caller's message, such as "Trial journey step opened.".
    /// </summary>
    internal static IResult ToTrialJourneyResult(TrialJourneyResponse? journey, string message)
        => journey is null
            ? Results.NotFound(new ApiEnvelope<object>(new { code = "TRIAL_JOURNEY_NOT_FOUND" }, "No trial journey is linked to this login.", false))
            : Results.Ok(new ApiEnvelope<TrialJourneyResponse>(journey, message, true));
}
