/*
 * Immutable response for one permission; only Description may be null.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record UserPermissionResponse(
    long PermissionId,
    string PermissionKey,
    string ModuleName,
    string? Description);
