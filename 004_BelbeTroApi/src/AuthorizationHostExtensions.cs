/*
 * Sets up the API's request security as extension methods on the service collection: JWT bearer
 * validation bound from the "Jwt" configuration section, a table of named authorization policies,
 * and per-caller rate limits. The policies come in three kinds: plain role lists, assertions that
 * weigh the request's HTTP method or path along with roles, and permission checks that rely on
 * EndpointAuth. Role and permission checks read the claims principal that the bearer handler
 * builds from a validated token. Each method returns the same collection so a host can chain the
 * calls.
 */
using BelbeTro.Identity.Contracts;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Options;
using Microsoft.IdentityModel.Tokens;
using System.Security.Claims;
using System.Text;
using System.Threading.RateLimiting;

namespace BelbeTro.Api;

public static class AuthorizationHostExtensions
{
    public static IServiceCollection AddBelbeTroJwtAuthentication(this IServiceCollection services, IConfiguration configuration)
    {
        // Binds the section for code that asks for IOptions<JwtOptions>; the bearer setup below
        // reads the same section separately, so both take their values from the same
        // configuration.
        services.Configure<JwtOptions>(configuration.GetSection("Jwt"));

        // The default scheme "Bearer" matches the name AddJwtBearer registers under by default, so
        // endpoints that need authentication without naming a scheme use this handler.
        services
            .AddAuthentication("Bearer")
            .AddJwtBearer(options =>
            {
                // This lambda runs when the bearer options are first built, not at registration,
                // so the section is read at that point; a missing section yields a default
                // JwtOptions instead of null.
                var jwtOptions = configuration.GetSection("Jwt").Get<JwtOptions>() ?? new JwtOptions();

                // All four checks are on: a token must name the configured issuer and audience, be
                // within its lifetime, and be signed with the UTF-8 bytes of Key. ClockSkew widens
                // the lifetime by one minute, so a token 50 seconds past its expiry still passes
                // and one 61 seconds past is refused.
                options.TokenValidationParameters = new TokenValidationParameters
                {
                    ValidateIssuer = true,
                    ValidateAudience = true,
                    ValidateLifetime = true,
                    ValidateIssuerSigningKey = true,
                    ValidIssuer = jwtOptions.Issuer,
                    ValidAudience = jwtOptions.Audience,
                    IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtOptions.Key)),
                    ClockSkew = TimeSpan.FromMinutes(1)
                };
            });

        return services;
    }

    /// <summary>
    /// apiRoutePrefix is joined into one exact path in Roles.Academics and compared with the
    /// request path. It therefore has to match the prefix the routes are mapped under, with a
    /// leading slash and no trailing slash. For example, "/api" gives
    /// "/api/exams/marks/available-exams".
    /// </summary>
    public static IServiceCollection AddBelbeTroAuthorizationPolicies(this IServiceCollection services, string apiRoutePrefix)
    {
        services.AddAuthorization(options =>
        {
            // RequireRole passes when the user holds any one of the listed roles, not all of them.
            options.AddPolicy("Roles.Admin", policy => policy.RequireRole("SuperAdmin", "Admin"));
            options.AddPolicy("Roles.Attendance", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher"));
            options.AddPolicy("Roles.Finance", policy => policy.RequireRole("SuperAdmin", "Admin", "Accountant"));
            options.AddPolicy("Roles.Academics", policy => policy.RequireAssertion(context =>
            {
                // Staff roles pass on every method and path. Only Examiner gets the route-by-route
                // check below.
                if (context.User.IsInRole("SuperAdmin") || context.User.IsInRole("Admin") || context.User.IsInRole("Teacher"))
                {
                    return true;
                }

                // The narrow Examiner rule needs the request itself. When the policy is evaluated
                // against any other resource, an Examiner is refused.
                if (!context.User.IsInRole("Examiner") || context.Resource is not HttpContext httpContext)
                {
                    return false;
                }

                // A request with no path gives an empty string, which matches none of the checks
                // below.
                var path = httpContext.Request.Path.Value ?? string.Empty;
                // && binds tighter than ||, so this reads as (GET and (exact list path or ends
                // with /marks)) or (POST and ends with /approve). With prefix "/api", GET
                // /api/exams/7/marks passes, POST /api/exams/7/marks fails, and POST
                // /api/marks/7/approve passes. The suffix tests ignore the prefix and letter case.
                return HttpMethods.IsGet(httpContext.Request.Method)
                    && (path.Equals($"{apiRoutePrefix}/exams/marks/available-exams", StringComparison.OrdinalIgnoreCase)
                        || path.EndsWith("/marks", StringComparison.OrdinalIgnoreCase))
                    || HttpMethods.IsPost(httpContext.Request.Method)
                    && path.EndsWith("/approve", StringComparison.OrdinalIgnoreCase);
            }));
            options.AddPolicy("AcademicsRead", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher"));
            options.AddPolicy("AcademicsManage", policy => policy.RequireRole("SuperAdmin", "Admin"));
            // Roles.Marks admits Examiner on every method and path, unlike Roles.Academics, which
            // limits Examiner to specific routes.
            options.AddPolicy("Roles.Marks", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher", "Examiner"));
            options.AddPolicy("Roles.Examiner", policy => policy.RequireRole("SuperAdmin", "Admin", "Examiner"));
            options.AddPolicy("Roles.StudentAccess", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher", "Accountant"));
            // SuperAdmin and Admin may use any method. Teacher, Accountant and Examiner pass only
            // on GET, and only when the resource is the request, so a POST by a Teacher is
            // refused.
            options.AddPolicy("Roles.MasterDataAccess", policy => policy.RequireAssertion(context =>
                context.User.IsInRole("SuperAdmin")
                || context.User.IsInRole("Admin")
                || (context.Resource is HttpContext httpContext
                    && HttpMethods.IsGet(httpContext.Request.Method)
                    && (context.User.IsInRole("Teacher") || context.User.IsInRole("Accountant") || context.User.IsInRole("Examiner")))));
            // Same shape as Roles.MasterDataAccess but without Examiner, so an Examiner is refused
            // even on GET.
            options.AddPolicy("Roles.StudentAdminAccess", policy => policy.RequireAssertion(context =>
                context.User.IsInRole("SuperAdmin")
                || context.User.IsInRole("Admin")
                || (context.Resource is HttpContext httpContext
                    && HttpMethods.IsGet(httpContext.Request.Method)
                    && (context.User.IsInRole("Teacher") || context.User.IsInRole("Accountant")))));
            options.AddPolicy("Roles.TimetableView", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher", "Parent", "Student"));
            options.AddPolicy("Roles.StudyView", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher", "Parent", "Student"));
            options.AddPolicy("Roles.StudyManage", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher"));
            options.AddPolicy("Roles.AssignmentView", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher", "Parent", "Student"));
            options.AddPolicy("Roles.AssignmentManage", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher"));
            // Unlike the view policies around it, this one leaves out Parent.
            options.AddPolicy("OnlineAssessment.View", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher", "Student"));
            options.AddPolicy("OnlineAssessment.Manage", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher"));
            // These names are handed to EndpointAuth.AddPermissionPolicy instead of being built
            // here, so EndpointAuth decides what they require.
            EndpointAuth.AddPermissionPolicy(options, "Academics.OnlineAssessment.Publish");
            EndpointAuth.AddPermissionPolicy(options, "Academics.OnlineAssessment.Moderate");
            options.AddPolicy("Roles.NoticeView", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher", "Parent", "Student", "Accountant"));
            options.AddPolicy("Roles.NoticeManage", policy => policy.RequireRole("SuperAdmin", "Admin", "Teacher"));

            options.AddPolicy("Roles.Reporting", policy => policy.RequireRole("SuperAdmin", "Admin", "Accountant"));
            // This is broader than any single Finance permission policy. The three roles pass
            // outright, and anyone else passes if any current permission starts with "Finance." in
            // any letter case. For example, a user holding only "finance.payroll.view" gets
            // through.
            options.AddPolicy("Finance.Access", policy => policy.RequireAssertion(context =>
                context.User.IsInRole("SuperAdmin")
                || context.User.IsInRole("Admin")
                || context.User.IsInRole("Accountant")
                || EndpointAuth.CurrentPermissions(context.User).Any(permission => permission.StartsWith("Finance.", StringComparison.OrdinalIgnoreCase))));
            EndpointAuth.AddPermissionPolicy(options, "Finance.Invoice.View");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Invoice.Create");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Invoice.BadDebt");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Payment.Receive");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Concession.Manage");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Expense.Manage");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Accounting.View");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Accounting.Manage");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Period.View");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Period.Manage");
            EndpointAuth.AddPermissionPolicy(options, "Finance.PostingProfile.Manage");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Journal.Reverse");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Reporting.View");
            EndpointAuth.AddPermissionPolicy(options, "Finance.ApprovalPolicy.View");
            EndpointAuth.AddPermissionPolicy(options, "Finance.ApprovalPolicy.Manage");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Approval.Decide");
            // Only SuperAdmin passes by role here, so Admin and Accountant need a matching
            // permission. Any "Finance.Approval." permission counts, as do the exact payroll and
            // procurement approve permissions. A user holding only Finance.Procurement.Approve
            // therefore passes.
            options.AddPolicy("Finance.Approval.Access", policy => policy.RequireAssertion(context =>
                context.User.IsInRole("SuperAdmin")
                || EndpointAuth.CurrentPermissions(context.User).Any(permission =>
                    permission.StartsWith("Finance.Approval.", StringComparison.OrdinalIgnoreCase)
                    || permission.Equals("Finance.Payroll.Approve", StringComparison.OrdinalIgnoreCase)
                    || permission.Equals("Finance.Procurement.Approve", StringComparison.OrdinalIgnoreCase))));
            EndpointAuth.AddPermissionPolicy(options, "Finance.Payroll.View");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Payroll.Process");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Payroll.Approve");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Payroll.Setup");
            // Only exact matches on View, Process or Setup pass, so a user holding only
            // Finance.Payroll.Approve is refused.
            options.AddPolicy("Finance.Payroll.ComponentAccess", policy => policy.RequireAssertion(context =>
                context.User.IsInRole("SuperAdmin")
                || EndpointAuth.CurrentPermissions(context.User).Any(permission =>
                    permission.Equals("Finance.Payroll.View", StringComparison.OrdinalIgnoreCase)
                    || permission.Equals("Finance.Payroll.Process", StringComparison.OrdinalIgnoreCase)
                    || permission.Equals("Finance.Payroll.Setup", StringComparison.OrdinalIgnoreCase))));
            EndpointAuth.AddPermissionPolicy(options, "Finance.Procurement.View");
            EndpointAuth.AddPermissionPolicy(options, "Finance.Procurement.Approve");
            EndpointAuth.AddPermissionPolicy(options, "Purchase.View");
            EndpointAuth.AddPermissionPolicy(options, "Purchase.Manage");
            EndpointAuth.AddPermissionPolicy(options, "Purchase.Receive");
            EndpointAuth.AddPermissionPolicy(options, "Shop.View");
            EndpointAuth.AddPermissionPolicy(options, "Shop.Sell");
            EndpointAuth.AddPermissionPolicy(options, "Store.View");
            EndpointAuth.AddPermissionPolicy(options, "Store.Manage");
            EndpointAuth.AddPermissionPolicy(options, "Finance.BankReconciliation.Manage");

            // Communication hub
            EndpointAuth.AddPermissionPolicy(options, "Communication.Broadcast.View");
            EndpointAuth.AddPermissionPolicy(options, "Communication.Broadcast.Create");
            EndpointAuth.AddPermissionPolicy(options, "Communication.Broadcast.Approve");
            EndpointAuth.AddPermissionPolicy(options, "Communication.Broadcast.Send");
            EndpointAuth.AddPermissionPolicy(options, "Communication.Broadcast.Cancel");
            EndpointAuth.AddPermissionPolicy(options, "Communication.Broadcast.ViewDelivery");
            EndpointAuth.AddPermissionPolicy(options, "Communication.Settings.Manage");

            // Any permission starting with "Leave." passes, so a user holding only Leave.Submit
            // also gets through this gate.
            options.AddPolicy("Leave.Access", policy => policy.RequireAssertion(context =>
                context.User.IsInRole("SuperAdmin")
                || EndpointAuth.CurrentPermissions(context.User).Any(permission => permission.StartsWith("Leave.", StringComparison.OrdinalIgnoreCase))));
            EndpointAuth.AddPermissionPolicy(options, "Leave.Submit");
            // Leave.Admin must match in full, but the review test is a prefix match, so
            // "Leave.Review" and any longer name that begins with it pass.
            options.AddPolicy("Leave.Review", policy => policy.RequireAssertion(context =>
                context.User.IsInRole("SuperAdmin")
                || EndpointAuth.CurrentPermissions(context.User).Any(permission => permission.Equals("Leave.Admin", StringComparison.OrdinalIgnoreCase) || permission.StartsWith("Leave.Review", StringComparison.OrdinalIgnoreCase))));
        });

        return services;
    }

    /// <summary>
    /// Each policy keeps a separate fixed window for each partition key, and endpoints choose a
    /// policy by name.
    /// </summary>
    public static IServiceCollection AddBelbeTroApiRateLimiting(this IServiceCollection services)
    {
        services.AddRateLimiter(options =>
        {
            // Rejected requests get 429 instead of the middleware's default 503.
            options.RejectionStatusCode = StatusCodes.Status429TooManyRequests;

            // Partitioned by client IP. With QueueLimit 0, the sixth signup from one address
            // within the hour is rejected at once instead of waiting. Callers with no remote
            // address all share the "unknown" partition and so share one allowance of 5.
            options.AddPolicy("trial-signup", httpContext =>
                RateLimitPartition.GetFixedWindowLimiter(
                    httpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown",
                    _ => new FixedWindowRateLimiterOptions
                    {
                        PermitLimit = 5,
                        Window = TimeSpan.FromHours(1),
                        QueueLimit = 0,
                        AutoReplenishment = true
                    }));

            // Same shape as trial-signup, with 40 permits per IP per hour.
            options.AddPolicy("stripe-checkout", httpContext =>
                RateLimitPartition.GetFixedWindowLimiter(
                    httpContext.Connection.RemoteIpAddress?.ToString() ?? "unknown",
                    _ => new FixedWindowRateLimiterOptions
                    {
                        PermitLimit = 40,
                        Window = TimeSpan.FromHours(1),
                        QueueLimit = 0,
                        AutoReplenishment = true
                    }));

            // Signed-in callers are limited by their "sub" claim, so each user gets 40 per hour no
            // matter the address. The claim is looked up as "sub" or under the name the bearer
            // handler maps it to; if neither is present, the limit falls back to the IP and then
            // to "unknown".
            options.AddPolicy("voice-commands", httpContext =>
                RateLimitPartition.GetFixedWindowLimiter(
                    httpContext.User.FindFirst("sub")?.Value
                    ?? httpContext.User.FindFirst(ClaimTypes.NameIdentifier)?.Value
                    ?? httpContext.Connection.RemoteIpAddress?.ToString()
                    ?? "unknown",
                    _ => new FixedWindowRateLimiterOptions
                    {
                        PermitLimit = 40,
                        Window = TimeSpan.FromHours(1),
                        QueueLimit = 0,
                        AutoReplenishment = true
                    }));
        });

        return services;
    }
}
