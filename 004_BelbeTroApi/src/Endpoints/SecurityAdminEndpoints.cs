/*
 * Serves the security administration HTTP API: listing and impersonating test users, lookup lists,
 * role and user management, direct user permissions, campus assignments and role-permission
 * administration. Each handler gets IIdentityService from dependency injection and makes one
 * awaited service call with the request's cancellation token. It wraps the result in an
 * ApiEnvelope, turning a null or false result into 404 and, where caught, an
 * InvalidOperationException into 400. Routes are spread over four route groups that share the same
 * "{prefix}/security-admin" path, so the groups differ only in how authorization is attached. The
 * first three groups check access per endpoint through EndpointAuth assertions on the caller's
 * claims principal, while the last adds the named "Roles.Admin" policy to every endpoint mapped on
 * it.
 */
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Contracts;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Http.HttpResults;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

/// <summary>
/// Static holder for a single extension method, so the routes are registered by one call on the
/// endpoint route builder during startup.
/// </summary>
public static class SecurityAdminEndpoints
{
    /// <summary>
    /// apiRoutePrefix is placed as given in front of "/security-admin", so a prefix of "/api" gives
    /// patterns such as "/api/security-admin/roles"; a prefix ending in a slash would put a double
    /// slash into the interpolated pattern.
    /// </summary>
    public static IEndpointRouteBuilder MapSecurityAdminEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // The group adds only the shared path; no group-level authorization is set, so each
        // endpoint below attaches its own RequireAuthorization with an inline assertion.
        var group = app.MapGroup($"{apiRoutePrefix}/security-admin");

        // Returns the test-user personas to callers for whom HasSecurityTestUsersAccess returns
        // true, the check attached after the handler.
        group.MapGet("/test-users", async Task<IResult> (
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetTestUserPersonasAsync(cancellationToken);
            // The collection goes back in a 200 envelope whatever its size, so an empty result is
            // still a success rather than a 404.
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<TestUserPersonaResponse>>(data, "Test user profiles loaded."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityTestUsersAccess(context.User)));

        // The ":long" constraint means a non-numeric userId does not match this route, so routing
        // answers 404 before the handler runs; a value such as 42 binds straight to the userId
        // parameter.
        group.MapPost("/test-users/{userId:long}/impersonate", async Task<IResult> (
            long userId,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            // A null result becomes a 404 envelope with "not_found" and the false flag; otherwise
            // the AuthResponse is sent in a 200 envelope.
            var data = await service.ImpersonateAsync(userId, cancellationToken);
            return data is null
                ? Results.NotFound(new ApiEnvelope<string>("not_found", "The selected test user is unavailable.", false))
                : Results.Ok(new ApiEnvelope<AuthResponse>(data, "Test user session started."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityTestUsersAccess(context.User)));

        // Each MapGroup call returns a new builder, so reassigning the variable leaves the
        // endpoints already mapped untouched and starts a fresh group with the same prefix.
        group = app.MapGroup($"{apiRoutePrefix}/security-admin");

        // Role and user lookups admit a caller who passes either setup access or user-permission
        // access, so holding just one of the two is enough to read them.
        group.MapGet("/lookups/roles", async Task<IResult> (
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetRoleOptionsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<IdentityOptionResponse>>(data, "Role options loaded."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context =>
            EndpointAuth.HasSecurityIdentitySetupAccess(context.User)
            || EndpointAuth.HasSecurityUserPermissionsAccess(context.User)));

        group.MapGet("/lookups/users", async Task<IResult> (
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetUserOptionsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<IdentityOptionResponse>>(data, "User options loaded."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context =>
            EndpointAuth.HasSecurityIdentitySetupAccess(context.User)
            || EndpointAuth.HasSecurityUserPermissionsAccess(context.User)));

        // The permission lookup is narrower than the two above: only
        // HasSecurityUserPermissionsAccess admits the caller, and setup access alone is refused.
        group.MapGet("/lookups/permissions", async Task<IResult> (
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetPermissionOptionsAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<IdentityOptionResponse>>(data, "Permission options loaded."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityUserPermissionsAccess(context.User)));

        // Role creation has no try/catch, so an InvalidOperationException from CreateRoleAsync is
        // not turned into a 400 here and leaves the handler, unlike the update and delete routes
        // below.
        group.MapPost("/roles", async Task<IResult> (
            CreateRoleRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreateRoleAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<IdentityAdminEntityCreatedResponse>(data, "Role created."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityIdentitySetupAccess(context.User)));

        group.MapGet("/roles", async Task<IResult> (
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetRolesAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<RoleDetailResponse>>(data, "Roles loaded."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityIdentitySetupAccess(context.User)));

        group.MapPut("/roles/{roleId:long}", async Task<IResult> (
            long roleId,
            UpdateRoleRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            // Only InvalidOperationException is translated; the envelope carries
            // "validation_error" as its data and the exception message as its message with the
            // false flag, and any other exception type propagates.
            try
            {
                var data = await service.UpdateRoleAsync(roleId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<RoleDetailResponse>(data, "Role updated."));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityIdentitySetupAccess(context.User)));

        group.MapDelete("/roles/{roleId:long}", async Task<IResult> (
            long roleId,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // Three outcomes are possible: true gives 200 with "deleted", false gives 404 with
                // "not_found", and an InvalidOperationException from the service gives 400.
                var deleted = await service.DeleteRoleAsync(roleId, cancellationToken);
                return deleted
                    ? Results.Ok(new ApiEnvelope<string>("deleted", "Role deleted.", true))
                    : Results.NotFound(new ApiEnvelope<string>("not_found", "Role was not found.", false));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityIdentitySetupAccess(context.User)));

        group.MapGet("/roles/{roleId:long}/permissions", async Task<IResult> (
            long roleId,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            // The roleId is passed through unchecked and whatever collection the service returns
            // is sent with 200; no null or not-found mapping happens here.
            var data = await service.GetRolePermissionsAsync(roleId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<RolePermissionItemResponse>>(data, "Role permissions loaded."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityIdentitySetupAccess(context.User)));

        group.MapPut("/roles/{roleId:long}/form-permissions", async Task<IResult> (
            long roleId,
            SetRoleFormPermissionsRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // The service returns the role's resulting permission items, which are sent back
                // so the caller sees the saved state in the same response.
                var data = await service.SetRoleFormPermissionsAsync(roleId, request, cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<RolePermissionItemResponse>>(data, "Form permissions saved for role."));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityIdentitySetupAccess(context.User)));

        group.MapPost("/users", async Task<IResult> (
            CreateUserRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            // User creation, like role creation and role assignment below, has no try/catch, so
            // any service exception escapes to the pipeline.
            var data = await service.CreateUserAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<IdentityAdminEntityCreatedResponse>(data, "User created."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityIdentitySetupAccess(context.User)));

        group.MapPost("/user-roles", async Task<IResult> (
            AssignUserRoleRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.AssignUserRoleAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<IdentityAdminEntityCreatedResponse>(data, "User role assignment saved."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityIdentitySetupAccess(context.User)));

        // Third group on the same prefix; every endpoint in it gates on
        // HasSecurityUserPermissionsAccess alone.
        group = app.MapGroup($"{apiRoutePrefix}/security-admin");

        group.MapGet("/users/{userId:long}/permissions", async Task<IResult> (
            long userId,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetUserPermissionsAsync(userId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<UserPermissionResponse>>(data, "Direct user permissions loaded."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityUserPermissionsAccess(context.User)));

        group.MapPost("/user-permissions", async Task<IResult> (
            AssignUserPermissionRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.AssignUserPermissionAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<IdentityAdminEntityCreatedResponse>(data, "User permission assignment saved."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityUserPermissionsAccess(context.User)));

        group.MapDelete("/users/{userId:long}/permissions/{permissionId:long}", async Task<IResult> (
            long userId,
            long permissionId,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            // A false result from RevokeUserPermissionAsync is reported as 404 with "not_found",
            // not as an error, so revoking an assignment that does not exist is distinguishable
            // from success.
            var deleted = await service.RevokeUserPermissionAsync(userId, permissionId, cancellationToken);
            return deleted
                ? Results.Ok(new ApiEnvelope<string>("revoked", "Direct user permission revoked.", true))
                : Results.NotFound(new ApiEnvelope<string>("not_found", "Direct user permission assignment was not found.", false));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityUserPermissionsAccess(context.User)));

        group.MapGet("/users/{userId:long}/campuses", async Task<IResult> (
            long userId,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetUserCampusesAsync(userId, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<UserCampusAccessResponse>>(data, "User campus assignments loaded."));
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityUserPermissionsAccess(context.User)));

        group.MapPut("/users/{userId:long}/campuses", async Task<IResult> (
            long userId,
            SetUserCampusesRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // The route userId replaces any UserId in the body through a record
                // with-expression, which builds a copy and leaves the bound request unchanged; PUT
                // ".../users/42/campuses" with a body UserId of 7 sends 42 to the service.
                var data = await service.SetUserCampusesAsync(request with { UserId = userId }, cancellationToken);
                return Results.Ok(new ApiEnvelope<IReadOnlyCollection<UserCampusAccessResponse>>(data, "User campus assignments saved."));
            }
            catch (InvalidOperationException exception)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", exception.Message, false));
            }
        })
        .RequireAuthorization(policy => policy.RequireAssertion(context => EndpointAuth.HasSecurityUserPermissionsAccess(context.User)));

        // A separate builder again, because the policy below is attached at group level and must
        // not reach the endpoints already mapped on the other groups.
        var ownerGroup = app.MapGroup($"{apiRoutePrefix}/security-admin");
        // The named "Roles.Admin" policy now applies to every endpoint mapped on ownerGroup, on
        // top of any policy an endpoint adds itself.
        ownerGroup.RequireAuthorization("Roles.Admin");

        // Permission creation carries only the group-level "Roles.Admin" requirement; no
        // SuperAdmin role check is added for this route.
        ownerGroup.MapPost("/permissions", async Task<IResult> (
            CreatePermissionRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreatePermissionAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<IdentityAdminEntityCreatedResponse>(data, "Permission created."));
        });

        // ASP.NET Core combines all authorization metadata on an endpoint, so here the caller must
        // satisfy "Roles.Admin" and also be in the SuperAdmin role.
        ownerGroup.MapPost("/role-permissions", async Task<IResult> (
            AssignRolePermissionRequest request,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.AssignRolePermissionAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<IdentityAdminEntityCreatedResponse>(data, "Role permission assignment saved."));
        })
        .RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        ownerGroup.MapGet("/role-permissions/matrix", async Task<IResult> (
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            // Reads the whole role-permission matrix with no paging or filter input and returns
            // the collection in one 200 envelope.
            var data = await service.GetRolePermissionMatrixAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<RolePermissionMatrixResponse>>(data, "Role permission matrix loaded."));
        })
        .RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        ownerGroup.MapPost("/role-permissions/reset-standard", async Task<IResult> (
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            // No request body is bound; ResetRolePermissionsToBaselineAsync is called with only
            // the cancellation token, and its RolePermissionBaselineResponse is returned in a 200
            // envelope.
            var data = await service.ResetRolePermissionsToBaselineAsync(cancellationToken);
            return Results.Ok(new ApiEnvelope<RolePermissionBaselineResponse>(
                data,
                "Standard school role access restored."));
        })
        .RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // Same path prefix as the GET registered in the second group, but a different method and
        // extra segment keep the routes apart; revoking needs "Roles.Admin" plus SuperAdmin, while
        // reading a role's permissions needs only setup access.
        ownerGroup.MapDelete("/roles/{roleId:long}/permissions/{permissionId:long}", async Task<IResult> (
            long roleId,
            long permissionId,
            [FromServices] IIdentityService service,
            CancellationToken cancellationToken) =>
        {
            var deleted = await service.RevokeRolePermissionAsync(roleId, permissionId, cancellationToken);
            return deleted
                ? Results.Ok(new ApiEnvelope<string>("revoked", "Role permission revoked.", true))
                : Results.NotFound(new ApiEnvelope<string>("not_found", "Role permission assignment was not found.", false));
        })
        .RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        // The original builder is returned rather than a group, so further chained calls map at
        // the root and not under "/security-admin".
        return app;
    }
}
