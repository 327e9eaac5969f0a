/*
 * Static helpers that endpoints and the request pipeline use to read the signed-in user's id,
 * roles and permissions from claims and to decide access to leave review and security
 * administration. They also limit trial accounts to role-related security paths and turn service
 * results and database errors into envelopes or messages. Each access check follows one pattern:
 * the SuperAdmin role passes outright, otherwise the deduplicated list from CurrentPermissions is
 * matched, ignoring case, against exact names and prefixes.
 */
using System.Security.Claims;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using BelbeTro.Identity.Customers;
using BelbeTro.Shared.Contracts;

namespace BelbeTro.Api;

public static class EndpointAuth
{
    /// <summary>
    /// Both strings are hashed to 32-byte SHA-256 digests first, so the fixed-time comparison
    /// always runs over equal lengths, whatever the input lengths are.
    /// </summary>
    public static bool FixedTimeTokenEquals(string expected, string provided)
    {
        byte[] e = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(expected));
        byte[] p = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(provided));
        return System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(e, p);
    }

    /// <summary>
    /// A null result from the action becomes 404 and an InvalidOperationException becomes 400
    /// carrying its message; any other exception propagates to the caller.
    /// </summary>
    public static async Task<IResult> CustomerAccountActionAsync(Func<Task<CustomerAccountDetailResponse>> action)
    {
        try
        {
            var detail = await action();
            return detail is null
                ? Results.NotFound(new ApiEnvelope<object>(new { error = "CUSTOMER_ACCOUNT_NOT_FOUND" }, "Customer account was not found.", false))
                : Results.Ok(new ApiEnvelope<CustomerAccountDetailResponse>(detail, "Customer account updated.", true));
        }
        catch (InvalidOperationException exception)
        {
            return Results.BadRequest(new ApiEnvelope<object>(new { error = "CUSTOMER_ACCOUNT_INVALID" }, exception.Message, false));
        }
    }
    public static long CurrentUserId(this HttpContext context)
    {
        // Read either the JWT subject claim or the mapped name identifier claim.
        string? raw = context.User.FindFirst("sub")?.Value
            ?? context.User.FindFirst(ClaimTypes.NameIdentifier)?.Value;
        // A missing claim, or a value such as "abc", makes TryParse fail, so the method throws
        // rather than return a default id.
        return long.TryParse(raw, out long userId)
            ? userId
            : throw new UnauthorizedAccessException("Authenticated user identifier is missing.");
    }

    /// <summary>
    /// Numbers 2601 and 2627 give the duplicate-value text, 515 and 547 the placement text, and any
    /// other number the generic text.
    /// </summary>
    public static string StudentRegistrationSqlMessage(SqlException exception) =>
        exception.Number is 2601 or 2627
            ? "A student with the same code, email, phone, or national ID already exists. Change that value and save again."
            : exception.Number is 515 or 547
                ? "The selected academic year, campus, or grade is missing. Choose valid class placement values and save again."
                : "Student registration could not be saved. Check national ID, phone, email, and class placement, then try again.";

    /// <summary>
    /// Blank values are dropped and case-only duplicates collapse to the first one seen, e.g.
    /// "Leave.Admin", "leave.admin" and " " yield just "Leave.Admin".
    /// </summary>
    public static string[] CurrentPermissions(ClaimsPrincipal user)
        => user.FindAll("permission")
            .Select(claim => claim.Value)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

    /// <summary>
    /// Merges the standard role claim type with plain "role" claims, so a role present under both
    /// types is listed once.
    /// </summary>
    public static string[] CurrentRoles(ClaimsPrincipal user)
        => user.FindAll(ClaimTypes.Role)
            .Concat(user.FindAll("role"))
            .Select(claim => claim.Value)
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

    /// <summary>
    /// The prefix test admits Leave.ReviewTeam as well as Leave.Review itself.
    /// </summary>
    public static bool CanReviewAnyLeave(ClaimsPrincipal user)
        => user.IsInRole("SuperAdmin") || CurrentPermissions(user).Any(permission =>
            permission.Equals("Leave.Admin", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("Leave.ViewDepartment", StringComparison.OrdinalIgnoreCase) ||
            permission.StartsWith("Leave.Review", StringComparison.OrdinalIgnoreCase));

    public static bool HasSecurityTestUsersAccess(ClaimsPrincipal user)
    {
        string[] permissions = CurrentPermissions(user);
        // Any permission under the Administration.Security.TestUsers. or Security.TestUsers.
        // prefix grants access, e.g. Security.TestUsers.Edit; the bare TestUsers.View also does.
        return user.IsInRole("SuperAdmin") || permissions.Any(permission =>
            permission.Equals("Administration.Security.TestUsers.View", StringComparison.OrdinalIgnoreCase) ||
            permission.StartsWith("Administration.Security.TestUsers.", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("Security.TestUsers.View", StringComparison.OrdinalIgnoreCase) ||
            permission.StartsWith("Security.TestUsers.", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("TestUsers.View", StringComparison.OrdinalIgnoreCase));
    }

    public static bool HasSecurityIdentitySetupAccess(ClaimsPrincipal user)
    {
        string[] permissions = CurrentPermissions(user);
        // Unlike the other security checks, Admin and Principal roles also pass here without any
        // permission claim.
        return user.IsInRole("SuperAdmin") || user.IsInRole("Admin") || user.IsInRole("Principal") || permissions.Any(permission =>
            permission.Equals("Administration.Security.IdentitySetup.View", StringComparison.OrdinalIgnoreCase) ||
            permission.StartsWith("Administration.Security.IdentitySetup.", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("Security.IdentitySetup.View", StringComparison.OrdinalIgnoreCase) ||
            permission.StartsWith("Security.IdentitySetup.", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("IdentitySetup.View", StringComparison.OrdinalIgnoreCase));
    }

    public static bool HasSecurityUserPermissionsAccess(ClaimsPrincipal user)
    {
        string[] permissions = CurrentPermissions(user);
        return user.IsInRole("SuperAdmin") || permissions.Any(permission =>
            permission.Equals("Administration.Security.UserPermissions.View", StringComparison.OrdinalIgnoreCase) ||
            permission.StartsWith("Administration.Security.UserPermissions.", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("Security.UserPermissions.View", StringComparison.OrdinalIgnoreCase) ||
            permission.StartsWith("Security.UserPermissions.", StringComparison.OrdinalIgnoreCase) ||
            permission.Equals("UserPermissions.View", StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// With prefix /api/security-admin: /api/security-admin/roles/12 gives relative roles/12 and is
    /// allowed; /api/security-admin/roles/12/reset-standard is refused; /api/security-admin/users
    /// gives users and is refused.
    /// </summary>
    public static bool IsTrialSecurityAdminPathAllowed(string path, string securityAdminPath)
    {
        if (!path.StartsWith(securityAdminPath, StringComparison.OrdinalIgnoreCase))
        {
            return false;
        }

        // Slicing by the prefix length follows the passed prefix check; trimming leading slashes
        // makes /roles and roles compare alike.
        string relative = path[securityAdminPath.Length..].TrimStart('/');
        bool roleOwned = relative.Equals("roles", StringComparison.OrdinalIgnoreCase)
            || relative.Equals("lookups/roles", StringComparison.OrdinalIgnoreCase)
            || relative.StartsWith("roles/", StringComparison.OrdinalIgnoreCase);
        return roleOwned &&
            !relative.Contains("/reset-standard", StringComparison.OrdinalIgnoreCase) &&
            !relative.StartsWith("role-permissions", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Only a trial_account claim with the value 1 marks a trial; any other value counts as a
    /// normal account.
    /// </summary>
    public static bool IsTrialAccount(ClaimsPrincipal user) => user.HasClaim("trial_account", "1");


    /// <summary>
    /// The policy is named after the permission string itself and needs an exact permission claim,
    /// without the prefix matching the helpers above apply.
    /// </summary>
    public static void AddPermissionPolicy(AuthorizationOptions options, string permission)
    {
        options.AddPolicy(permission, policy => policy.RequireAssertion(context =>
            context.User.IsInRole("SuperAdmin") ||
            context.User.HasClaim("permission", permission)));
    }
}
