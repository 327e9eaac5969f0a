/*
 * Request and response shapes for role administration, with validation attributes placed on the
 * generated properties of the request records.
 */
using System.ComponentModel.DataAnnotations;

namespace BelbeTro.Identity.Contracts;

/// <summary>
/// RoleName must be 3 to 100 characters, Description may be null or up to 300, and IsSystemRole is
/// false when omitted.
/// </summary>
public sealed record CreateRoleRequest(
    [property: Required, StringLength(100, MinimumLength = 3)] string RoleName,
    [property: StringLength(300)] string? Description,
    bool IsSystemRole = false);

/// <summary>
/// Uses the same name and description limits as creation but carries no system-role flag.
/// </summary>
public sealed record UpdateRoleRequest(
    [property: Required, StringLength(100, MinimumLength = 3)] string RoleName,
    [property: StringLength(300)] string? Description);

public sealed record RoleDetailResponse(
    long RoleId,
    string RoleName,
    string? Description,
    bool IsSystemRole,
    int PermissionCount,
    int UserCount);

public sealed record RolePermissionItemResponse(
    long PermissionId,
    string PermissionKey,
    string? ModuleName,
    string? Description);

/// <summary>
/// Permission keys and form permission keys travel as two separate collections.
/// </summary>
public sealed record SetRoleFormPermissionsRequest(
    IReadOnlyCollection<string> PermissionKeys,
    IReadOnlyCollection<string> FormPermissionKeys);
