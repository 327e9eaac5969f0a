/*
 * Immutable records that pair users, roles and permissions by id, plus matrix and baseline
 * summaries.
 */
using System.Collections.Generic;

namespace BelbeTro.Identity.Contracts;

public sealed record AssignUserRoleRequest(
    long UserId,
    long RoleId);

public sealed record AssignRolePermissionRequest(
    long RoleId,
    long PermissionId);

/// <summary>
/// One permission row, with the ids of the roles that hold it.
/// </summary>
public sealed record RolePermissionMatrixResponse(
    long PermissionId,
    string PermissionKey,
    string ModuleName,
    string? Description,
    IReadOnlyCollection<long> RoleIds);

/// <summary>
/// Assignment, role and permission counts, with the names of roles listed as unconfigured.
/// </summary>
public sealed record RolePermissionBaselineResponse(
    int AssignmentCount,
    int RoleCount,
    int PermissionCount,
    IReadOnlyCollection<string> UnconfiguredRoles);

public sealed record AssignUserPermissionRequest(
    long UserId,
    long PermissionId);
