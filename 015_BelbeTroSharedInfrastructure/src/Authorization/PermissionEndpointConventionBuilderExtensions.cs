using Microsoft.AspNetCore.Builder;

namespace BelbeTro.Shared.Authorization;

public static class PermissionEndpointConventionBuilderExtensions
{
    /// <summary>
    /// Lets the endpoint through only for a signed-in user who is SuperAdmin or holds the
    /// "permission" claim "{module}.{form}.{action}", compared ignoring case; e.g. ("academics",
    /// "examinations", "create") needs Academics.Examinations.Create.
    /// </summary>
    public static TBuilder RequirePermission<TBuilder>(this TBuilder builder, string module, string form, string action)
        where TBuilder : IEndpointConventionBuilder
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(module);
        ArgumentException.ThrowIfNullOrWhiteSpace(form);
        ArgumentException.ThrowIfNullOrWhiteSpace(action);

        var permission = $"{module}.{form}.{action}";
        return builder.RequireAuthorization(policy => policy
            .RequireAuthenticatedUser()
            .RequireAssertion(context =>
                context.User.IsInRole("SuperAdmin")
                || context.User.FindAll("permission").Any(claim =>
                    string.Equals(claim.Value, permission, StringComparison.OrdinalIgnoreCase))));
    }
}
