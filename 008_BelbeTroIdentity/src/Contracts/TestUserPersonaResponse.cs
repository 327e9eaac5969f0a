/*
 * Immutable response bundling a user's identity, role, placement names, profile summary,
 * recommended route and permission count as plain values.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record TestUserPersonaResponse(
    long UserId,
    string Username,
    string DisplayName,
    string Role,
    string CampusName,
    string GradeName,
    string SectionName,
    string SubjectName,
    string ProfileSummary,
    string RecommendedRoute,
    int PermissionCount);
