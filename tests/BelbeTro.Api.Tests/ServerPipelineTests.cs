/*
 * Exercises the server's routing and authorization setup in-process. One test walks every route
 * endpoint and checks several things: each has a handler, its authorization metadata combines into
 * a policy, every service-looking handler parameter resolves from a scope, and no
 * method-and-pattern pair is mapped twice. Another test sends real requests to show the order:
 * trial gate, then licence gate, then authorization. The last calls IAuthorizationService directly
 * with hand-built claims and a DefaultHttpContext as the resource, so route policies are judged
 * from method and path alone.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Reflection;
using System.Security.Claims;
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Domain;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Metadata;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace BelbeTro.Api.Tests;

/// <summary>
/// Drives the whole server program in-process (Development, so the container is validated on
/// build) with no database reachable.
/// </summary>
public sealed class ServerPipelineTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    // Parameter types the framework binds itself, never from the container.
    private static readonly Type[] BoundByFramework =
        [typeof(HttpContext), typeof(HttpRequest), typeof(HttpResponse), typeof(Stream), typeof(System.IO.Pipelines.PipeReader),
         typeof(IFormFile), typeof(IFormFileCollection), typeof(IFormCollection)];

    [Fact]
    public async Task Every_route_is_mapped_once_and_builds_its_handler_its_policy_and_the_services_the_handler_takes()
    {
        // Only RouteEndpoints are collected, since they carry the pattern used to label each
        // route.
        RouteEndpoint[] endpoints = factory.Services.GetRequiredService<EndpointDataSource>().Endpoints.OfType<RouteEndpoint>().ToArray();
        // IServiceProviderIsService tells whether a type is registered without building it, which
        // catches concrete service types that the shape check below skips.
        var isService = factory.Services.GetRequiredService<IServiceProviderIsService>();
        var policies = factory.Services.GetRequiredService<IAuthorizationPolicyProvider>();
        using IServiceScope scope = factory.Services.CreateScope();
        var failures = new List<string>();
        var routes = new List<string>();

        foreach (RouteEndpoint endpoint in endpoints)
        {
            // The label joins the HTTP methods and the raw pattern, e.g. "GET
            // /api/v1/exams/marks/available-exams"; an endpoint without method metadata is
            // labelled "*". The label prefixes each failure and is the key for the duplicate
            // check.
            string route = $"{string.Join(",", endpoint.Metadata.GetMetadata<IHttpMethodMetadata>()?.HttpMethods ?? ["*"])} {endpoint.RoutePattern.RawText}";
            routes.Add(route);
            // Failures are collected rather than asserted at once, so one run lists every broken
            // route.
            if (endpoint.RequestDelegate is null)
            {
                failures.Add($"{route}: no request delegate");
            }
            try
            {
                // CombineAsync looks up each named policy through the provider and throws
                // InvalidOperationException for a name that is not registered; the combined policy
                // itself is discarded.
                await AuthorizationPolicy.CombineAsync(policies, endpoint.Metadata.GetOrderedMetadata<IAuthorizeData>(), endpoint.Metadata.GetOrderedMetadata<AuthorizationPolicy>());
            }
            catch (InvalidOperationException exception)
            {
                failures.Add($"{route}: {exception.Message}");
            }
            // Minimal-API endpoints carry their handler's MethodInfo as metadata; an endpoint
            // without it contributes no parameters.
            foreach (ParameterInfo parameter in endpoint.Metadata.GetMetadata<MethodInfo>()?.GetParameters() ?? [])
            {
                Type type = parameter.ParameterType;
                // A parameter with an explicit binding attribute or [AsParameters] is read from
                // the request, so it is kept out of the shape check.
                bool boundElsewhere = parameter.GetCustomAttributes().Any(a => a is IFromBodyMetadata or IFromFormMetadata or IFromQueryMetadata or IFromRouteMetadata or IFromHeaderMetadata or AsParametersAttribute);
                // An interface or abstract type with no binding attribute can only be a service: the
                // framework would otherwise try to read it from the body.
                bool serviceShaped = (type.IsInterface || type.IsAbstract) && !BoundByFramework.Contains(type) && !boundElsewhere
                    && type.Namespace != "System.Collections.Generic";
                // A parameter is checked if it is marked [FromServices], service-shaped or
                // registered. The scope lets scoped services be built. Collection interfaces from
                // System.Collections.Generic are left out of the shape test, so they are only
                // checked when registered or marked.
                if ((parameter.IsDefined(typeof(FromServicesAttribute)) || serviceShaped || isService.IsService(type))
                    && scope.ServiceProvider.GetService(type) is null)
                {
                    failures.Add($"{route}: no service {type.Name} for '{parameter.Name}'");
                }
            }
        }

        Assert.Empty(failures);
        // Guards against an empty pass: this known route must have been discovered.
        Assert.Contains("GET /api/v1/exams/marks/available-exams", routes);
        // A label seen twice means two endpoints share a method and pattern, which routing cannot
        // tell apart at request time.
        Assert.Empty(routes.GroupBy(route => route).Where(group => group.Count() > 1).Select(group => group.Key));
    }

    [Theory]
    // No token: authorization answers before the licence gate asks the database.
    [InlineData(null, "", "/api/v1/finance/invoices?skip=0&take=5", HttpStatusCode.Unauthorized, "")]
    // A trial token on an owner path is stopped by the trial gate, ahead of everything else.
    [InlineData("trial", "Admin", "/api/v1/security-admin/role-permissions/matrix", HttpStatusCode.Forbidden, "TRIAL_ACCOUNT_RESTRICTED")]
    // A trial token on a role route passes the trial gate, skips the licence gate and reaches the handler's database call.
    [InlineData("trial", "Admin", "/api/v1/security-admin/roles", HttpStatusCode.InternalServerError, "SecurityAdminEndpoints")]
    // A school token reaches the licence gate, which fails on the missing database, before authorization looks at its roles.
    [InlineData("school", "Admin", "/api/v1/finance/invoices?skip=0&take=5", HttpStatusCode.InternalServerError, "CachingLicensingService.GetLicenseStateAsync")]
    public async Task Trial_gate_then_licence_gate_then_authorization(string? account, string role, string path, HttpStatusCode expected, string shownInBody)
    {
        using HttpClient client = factory.CreateClient();
        if (account is not null)
        {
            // The last argument marks the account kind: non-null for the trial case, null for the
            // school case. An empty role string gives the user no roles.
            var user = new IdentityUserRecord(7, 70, "owner", "", "", "Ayesha", "Khan", null, null, null,
                role.Length == 0 ? [] : [role], [], account == "trial" ? "Green School" : null);
            // The token is signed with the JwtOptions the server resolves from its own container,
            // so its settings match what the app validates against.
            JwtOptions jwt = factory.Services.GetRequiredService<IOptions<JwtOptions>>().Value;
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", JwtTokenFactory.CreateAccessToken(user, jwt, DateTime.UtcNow.AddMinutes(5)));
        }

        // In the 500 cases the body carries the exception details, which is why the expected text
        // can name the failing class or method.
        HttpResponseMessage response = await client.GetAsync(path);

        Assert.Equal(expected, response.StatusCode);
        // An empty shownInBody matches any body, as in the 401 row.
        Assert.Contains(shownInBody, await response.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Rows pair allowed and refused neighbours, such as v1 against v2 or GET against PUT on the
    /// same marks path, so each row isolates one condition.
    /// </summary>
    [Theory]
    // Examiner: only the exact available-exams list under the mapped prefix, GETs of ".../marks" and POSTs of ".../approve".
    [InlineData("Roles.Academics", "Examiner", "", "GET", "/api/v1/exams/marks/available-exams", true)]
    [InlineData("Roles.Academics", "Examiner", "", "GET", "/api/v2/exams/marks/available-exams", false)]
    [InlineData("Roles.Academics", "Examiner", "", "GET", "/api/v1/exams/12/marks", true)]
    [InlineData("Roles.Academics", "Examiner", "", "PUT", "/api/v1/exams/12/marks", false)]
    [InlineData("Roles.Academics", "Examiner", "", "POST", "/api/v1/exams/12/approve", true)]
    [InlineData("Roles.Academics", "Examiner", "", "GET", "/api/v1/exams/overview", false)]
    // GET-only roles.
    [InlineData("Roles.MasterDataAccess", "Examiner", "", "GET", "/api/v1/master-data/grades", true)]
    [InlineData("Roles.MasterDataAccess", "Teacher", "", "POST", "/api/v1/master-data/grades", false)]
    [InlineData("Roles.MasterDataAccess", "Admin", "", "POST", "/api/v1/master-data/grades", true)]
    [InlineData("Roles.StudentAdminAccess", "Examiner", "", "GET", "/api/v1/student-admin/student", false)]
    [InlineData("Roles.StudentAdminAccess", "Accountant", "", "GET", "/api/v1/student-admin/student", true)]
    // Finance. and Leave. prefixes, and the narrower permission policies beside them.
    [InlineData("Finance.Access", "", "Finance.Invoice.View", "GET", "/api/v1/finance/reports/data", true)]
    [InlineData("Finance.Access", "", "Leave.Submit", "GET", "/api/v1/finance/reports/data", false)]
    [InlineData("Finance.Invoice.View", "Accountant", "", "GET", "/api/v1/finance/invoices", false)]
    [InlineData("Finance.Approval.Access", "", "Finance.Payroll.Approve", "GET", "/api/v1/finance/approvals", true)]
    [InlineData("Finance.Approval.Access", "Admin", "", "GET", "/api/v1/finance/approvals", false)]
    [InlineData("Finance.Payroll.ComponentAccess", "", "Finance.Payroll.Approve", "GET", "/api/v1/finance/payroll/components", false)]
    [InlineData("Leave.Access", "", "Leave.Submit", "GET", "/api/v1/leave", true)]
    [InlineData("Leave.Review", "", "Leave.Submit", "GET", "/api/v1/leave", false)]
    [InlineData("Leave.Review", "", "Leave.ReviewTeam", "GET", "/api/v1/leave", true)]
    public async Task Route_policies_decide_from_roles_permissions_method_and_path(string policy, string role, string permission, string method, string path, bool allowed)
    {
        // Roles use the standard role claim type and permissions a claim named "permission"; an
        // empty string adds neither.
        var claims = new List<Claim>();
        if (role.Length > 0) claims.Add(new Claim(ClaimTypes.Role, role));
        if (permission.Length > 0) claims.Add(new Claim("permission", permission));
        // Giving the identity an authentication type makes it authenticated, which policies
        // requiring an authenticated user depend on.
        var user = new ClaimsPrincipal(new ClaimsIdentity(claims, "Bearer"));
        // This context is only the authorization resource; its Method and Path are what the
        // policies read, and no request is sent.
        var request = new DefaultHttpContext();
        request.Request.Method = method;
        request.Request.Path = path;

        AuthorizationResult result = await factory.Services.GetRequiredService<IAuthorizationService>().AuthorizeAsync(user, request, policy);

        Assert.Equal(allowed, result.Succeeded);
    }
}
