/*
 * Adds two middleware steps that run in registration order on each request: a gate keeping trial
 * accounts off owner and security surfaces, then a gate refusing API calls for components the
 * licence does not activate. Both read context.User, so authentication must run before them, and
 * the second reads endpoint metadata, which routing must have set. Either gate ends the request
 * with 403 and a JSON envelope instead of calling the next step.
 */
using System.Security.Claims;
using BelbeTro.Licensing.Application;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Api;

public static class SecurityPipelineExtensions
{
    public static WebApplication UseBelbeTroTrialAndLicenseGates(this WebApplication app, string apiRoutePrefix)
    {
        app.Use(async (context, next) =>
        {
            // Non-trial callers skip this gate entirely.
            if (!EndpointAuth.IsTrialAccount(context.User))
            {
                await next();
                return;
            }

            string path = context.Request.Path.Value ?? string.Empty;
            string licensingPrefix = apiRoutePrefix + "/licensing";
            string securityAdminPrefix = apiRoutePrefix + "/security-admin";
            bool allowedTrialLicensingRoute = path.Equals(licensingPrefix + "/state", StringComparison.OrdinalIgnoreCase) ||
                path.Equals(licensingPrefix + "/packages/public-pricing", StringComparison.OrdinalIgnoreCase);
            bool allowedTrialSecurityAdminRoute = EndpointAuth.IsTrialSecurityAdminPathAllowed(
                path,
                securityAdminPrefix);
            // With prefix /api, a trial caller may reach /api/licensing/state but not
            // /api/licensing/packages, and anything under /api/schema or /api/customer-management
            // is blocked.
            bool blockedOwnerSurface = (path.StartsWith(licensingPrefix, StringComparison.OrdinalIgnoreCase) && !allowedTrialLicensingRoute) ||
                path.StartsWith(apiRoutePrefix + "/schema", StringComparison.OrdinalIgnoreCase) ||
                (path.StartsWith(securityAdminPrefix, StringComparison.OrdinalIgnoreCase) && !allowedTrialSecurityAdminRoute) ||
                path.StartsWith(apiRoutePrefix + "/customer-management", StringComparison.OrdinalIgnoreCase);
            if (!blockedOwnerSurface)
            {
                await next();
                return;
            }

            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            await context.Response.WriteAsJsonAsync(new ApiEnvelope<object>(
                new { error = "TRIAL_ACCOUNT_RESTRICTED" },
                "This owner/security function is not available to trial accounts.",
                false),
                context.RequestAborted);
        });

        app.Use(async (context, next) =>
        {
            string path = context.Request.Path.Value ?? string.Empty;
            // A caller with no valid token on a route that requires sign-in is answered 401 by
            // authorization further on, so no licence look-up is made for it.
            Endpoint? endpoint = context.GetEndpoint();
            // The last test can dereference endpoint directly because the middle test only holds
            // when endpoint is not null.
            bool signInRequired = context.User.Identity?.IsAuthenticated != true
                && (endpoint?.Metadata.GetMetadata<IAuthorizeData>() is not null || endpoint?.Metadata.GetMetadata<AuthorizationPolicy>() is not null)
                && endpoint.Metadata.GetMetadata<IAllowAnonymous>() is null;
            // These requests pass without any licence lookup: anonymous calls to routes that need
            // sign-in, trial accounts, non-API paths, auth and licensing routes, and the branding,
            // health and ready endpoints.
            if (signInRequired || EndpointAuth.IsTrialAccount(context.User) || !path.StartsWith(apiRoutePrefix, StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith(apiRoutePrefix + "/auth", StringComparison.OrdinalIgnoreCase) ||
                path.StartsWith(apiRoutePrefix + "/licensing", StringComparison.OrdinalIgnoreCase) ||
                path.Equals(apiRoutePrefix + "/branding", StringComparison.OrdinalIgnoreCase) ||
                path.Equals(apiRoutePrefix + "/health", StringComparison.OrdinalIgnoreCase) ||
                path.Equals(apiRoutePrefix + "/ready", StringComparison.OrdinalIgnoreCase))
            {
                await next();
                return;
            }

            ILicensingService licensingService = context.RequestServices.GetRequiredService<ILicensingService>();
            var state = await licensingService.GetLicenseStateAsync(context.RequestAborted);
            // With enforcement off, every component is treated as available.
            if (!state.EnforcementEnabled)
            {
                await next();
                return;
            }

            string? componentKey = await licensingService.ResolveApiComponentAsync(path, context.RequestAborted);
            // A path that maps to no component is not licence-gated.
            if (componentKey is null || await licensingService.IsComponentActiveAsync(componentKey, context.RequestAborted))
            {
                await next();
                return;
            }

            context.Response.StatusCode = StatusCodes.Status403Forbidden;
            // Underscores in the key become spaces in the message, so a key like exam_results
            // reads exam results.
            await context.Response.WriteAsJsonAsync(new ApiEnvelope<object>(
                new { error = "COMPONENT_LICENSE_REQUIRED", component = componentKey },
                $"The {componentKey.Replace('_', ' ')} component is not activated. Contact your provider to purchase or activate it.",
                false),
                context.RequestAborted);
        });
        return app;
    }
}
