/*
 * Exposes identity operations as minimal API routes: login, refresh and revoke under an auth
 * group, and option lists, user creation and role assignment under a group that requires the
 * SuperAdmin role. Each handler resolves an IIdentityAuthClient from the request's services,
 * awaits one call on it and wraps a successful result in an ApiEnvelope with a message. As a
 * result, the registered client decides whether the work runs in-process or is forwarded to
 * another host.
 */
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Contracts;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Microsoft.AspNetCore.Http;

namespace BelbeTro.Identity.Hosting;

public static class IdentityAuthEndpointExtensions
{
    /// <summary>
    /// HttpIdentityAuthClient calls fixed api/v1 paths, so a host it talks to must map these
    /// endpoints with this default prefix.
    /// </summary>
    public const string DefaultRoutePrefix = "/api/v1";

    public static IEndpointRouteBuilder MapIdentityAuthEndpoints(
        this IEndpointRouteBuilder app,
        string apiRoutePrefix = DefaultRoutePrefix)
    {
        // Routes are built by plain concatenation, so the prefix should begin with a slash and not
        // end with one. With the default, login becomes /api/v1/auth/login. No authorization
        // requirement is attached to this group.
        var authGroup = app.MapGroup(apiRoutePrefix + "/auth");

        authGroup.MapPost("/login", async (
            LoginRequest request,
            [FromServices] IIdentityAuthClient authClient,
            CancellationToken cancellationToken) =>
        {
            var authResult = await authClient.AuthenticateAsync(request, cancellationToken).ConfigureAwait(false);
            // A null result becomes a bare 401 with no envelope. HttpIdentityAuthClient turns that
            // 401 back into null, so forwarding preserves the null.
            return authResult is null
                ? Results.Unauthorized()
                : Results.Ok(new ApiEnvelope<AuthResponse>(
                    authResult,
                    "Login successful.",
                    true));
        });

        authGroup.MapPost("/refresh", async (
            RefreshTokenRequest request,
            [FromServices] IIdentityAuthClient authClient,
            CancellationToken cancellationToken) =>
        {
            var authResult = await authClient.RefreshAsync(request, cancellationToken).ConfigureAwait(false);
            // Same null-to-401 mapping as login.
            return authResult is null
                ? Results.Unauthorized()
                : Results.Ok(new ApiEnvelope<AuthResponse>(
                    authResult,
                    "Token refreshed.",
                    true));
        });

        authGroup.MapPost("/revoke", async (
            RefreshTokenRequest request,
            [FromServices] IIdentityAuthClient authClient,
            CancellationToken cancellationToken) =>
        {
            var revoked = await authClient.RevokeAsync(request, cancellationToken).ConfigureAwait(false);
            // False becomes a 404 with no body. The HTTP client checks only the status code, so
            // any non-success reads back as false.
            return revoked
                ? Results.Ok(new ApiEnvelope<string>("revoked", "Refresh token revoked.", true))
                : Results.NotFound();
        });

        // Every route below requires an authenticated caller in the SuperAdmin role. The HTTP
        // client meets this by attaching its own short-lived service token.
        var identityInternalGroup = app.MapGroup(apiRoutePrefix + "/identity-internal")
            .RequireAuthorization(policy => policy.RequireRole("SuperAdmin"));

        identityInternalGroup.MapGet("/roles/options", async (
            [FromServices] IIdentityAuthClient authClient,
            CancellationToken cancellationToken) =>
        {
            var options = await authClient.GetRoleOptionsAsync(cancellationToken).ConfigureAwait(false);
            // The collection is wrapped as returned, so an empty list is still a 200 with success
            // true.
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<IdentityOptionResponse>>(options, "Role options loaded.", true));
        });

        identityInternalGroup.MapGet("/users/options", async (
            [FromServices] IIdentityAuthClient authClient,
            CancellationToken cancellationToken) =>
        {
            var options = await authClient.GetUserOptionsAsync(cancellationToken).ConfigureAwait(false);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<IdentityOptionResponse>>(options, "User options loaded.", true));
        });

        identityInternalGroup.MapPost("/users", async (
            CreateUserRequest request,
            [FromServices] IIdentityAuthClient authClient,
            CancellationToken cancellationToken) =>
        {
            var created = await authClient.CreateUserAsync(request, cancellationToken).ConfigureAwait(false);
            return Results.Ok(new ApiEnvelope<IdentityAdminEntityCreatedResponse>(created, "User created.", true));
        });

        identityInternalGroup.MapPost("/user-roles", async (
            AssignUserRoleRequest request,
            [FromServices] IIdentityAuthClient authClient,
            CancellationToken cancellationToken) =>
        {
            var created = await authClient.AssignUserRoleAsync(request, cancellationToken).ConfigureAwait(false);
            return Results.Ok(new ApiEnvelope<IdentityAdminEntityCreatedResponse>(created, "User role assigned.", true));
        });

        return app;
    }
}
