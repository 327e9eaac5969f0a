/*
 * Defines two asynchronous contracts: a storage port and a service contract. The port looks up
 * users and refresh tokens and performs role, permission, user and campus administration. The
 * service inherits the auth client's calls and adds administration and impersonation. Apart from
 * the three token calls and impersonation, every service member has a port member with the same
 * signature. Token handling differs between the two: the port finds, stores and revokes by a hash
 * string, while the auth client's token calls take a refresh token request.
 */
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Domain;

namespace BelbeTro.Identity.Application;

/// <summary>
/// The three lookups by username, id or token hash return nullable results, so callers must handle
/// a missing record. The remaining members are administrative reads and writes.
/// </summary>
public interface IIdentityRepository
{
    Task<IdentityUserRecord?> FindByUsernameAsync(string username, CancellationToken cancellationToken);

    Task<IdentityUserRecord?> FindByIdAsync(long userId, CancellationToken cancellationToken);

    Task<RefreshTokenRecord?> FindRefreshTokenByHashAsync(string tokenHash, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the user id, the hash and an expiry as a DateTime, and returns a bool for the outcome.
    /// The signature leaves the DateTime's kind to the caller.
    /// </summary>
    Task<bool> StoreRefreshTokenAsync(long userId, string tokenHash, DateTime expiresAt, CancellationToken cancellationToken);

    /// <summary>
    /// Keyed only by the hash string, with no user id, so the caller must supply the same hash
    /// value that was stored.
    /// </summary>
    Task<bool> RevokeRefreshTokenAsync(string tokenHash, CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> CreateRoleAsync(CreateRoleRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Returns the role's detail response, unlike CreateRoleAsync, which returns a created-entity
    /// response.
    /// </summary>
    Task<RoleDetailResponse> UpdateRoleAsync(long roleId, UpdateRoleRequest request, CancellationToken cancellationToken);

    Task<bool> DeleteRoleAsync(long roleId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<RoleDetailResponse>> GetRolesAsync(CancellationToken cancellationToken);

    Task<IReadOnlyCollection<RolePermissionItemResponse>> GetRolePermissionsAsync(long roleId, CancellationToken cancellationToken);

    /// <summary>
    /// Takes the role id separately from the request body. Returns items of the same type as
    /// GetRolePermissionsAsync.
    /// </summary>
    Task<IReadOnlyCollection<RolePermissionItemResponse>> SetRoleFormPermissionsAsync(
        long roleId,
        SetRoleFormPermissionsRequest request,
        CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> CreatePermissionAsync(CreatePermissionRequest request, CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> CreateUserAsync(CreateUserRequest request, CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> AssignUserRoleAsync(AssignUserRoleRequest request, CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> AssignRolePermissionAsync(AssignRolePermissionRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Revokes a permission from a role, identified by the pair of role id and permission id, and
    /// reports the outcome as a bool.
    /// </summary>
    Task<bool> RevokeRolePermissionAsync(long roleId, long permissionId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<RolePermissionMatrixResponse>> GetRolePermissionMatrixAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Takes no arguments, so the baseline it resets to is not chosen by the caller. The result is
    /// a single response rather than a collection.
    /// </summary>
    Task<RolePermissionBaselineResponse> ResetRolePermissionsToBaselineAsync(CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> AssignUserPermissionAsync(AssignUserPermissionRequest request, CancellationToken cancellationToken);

    Task<bool> RevokeUserPermissionAsync(long userId, long permissionId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<UserPermissionResponse>> GetUserPermissionsAsync(long userId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<UserCampusAccessResponse>> GetUserCampusesAsync(long userId, CancellationToken cancellationToken);

    /// <summary>
    /// Unlike GetUserCampusesAsync, takes no separate user id, so whatever identifies the user must
    /// travel inside the request.
    /// </summary>
    Task<IReadOnlyCollection<UserCampusAccessResponse>> SetUserCampusesAsync(
        SetUserCampusesRequest request,
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<IdentityOptionResponse>> GetRoleOptionsAsync(CancellationToken cancellationToken);

    Task<IReadOnlyCollection<IdentityOptionResponse>> GetUserOptionsAsync(CancellationToken cancellationToken);

    Task<IReadOnlyCollection<IdentityOptionResponse>> GetPermissionOptionsAsync(CancellationToken cancellationToken);

    Task<IReadOnlyCollection<TestUserPersonaResponse>> GetTestUserPersonasAsync(CancellationToken cancellationToken);
}

/// <summary>
/// Inherits the seven auth-client calls, so an implementation must provide those along with the
/// administration members declared here.
/// </summary>
public interface IIdentityService : IIdentityAuthClient
{
    Task<IdentityAdminEntityCreatedResponse> CreateRoleAsync(CreateRoleRequest request, CancellationToken cancellationToken);

    Task<RoleDetailResponse> UpdateRoleAsync(long roleId, UpdateRoleRequest request, CancellationToken cancellationToken);

    Task<bool> DeleteRoleAsync(long roleId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<RoleDetailResponse>> GetRolesAsync(CancellationToken cancellationToken);

    Task<IReadOnlyCollection<RolePermissionItemResponse>> GetRolePermissionsAsync(long roleId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<RolePermissionItemResponse>> SetRoleFormPermissionsAsync(
        long roleId,
        SetRoleFormPermissionsRequest request,
        CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> CreatePermissionAsync(CreatePermissionRequest request, CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> AssignRolePermissionAsync(AssignRolePermissionRequest request, CancellationToken cancellationToken);

    Task<bool> RevokeRolePermissionAsync(long roleId, long permissionId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<RolePermissionMatrixResponse>> GetRolePermissionMatrixAsync(CancellationToken cancellationToken);

    Task<RolePermissionBaselineResponse> ResetRolePermissionsToBaselineAsync(CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> AssignUserPermissionAsync(AssignUserPermissionRequest request, CancellationToken cancellationToken);

    Task<bool> RevokeUserPermissionAsync(long userId, long permissionId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<UserPermissionResponse>> GetUserPermissionsAsync(long userId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<UserCampusAccessResponse>> GetUserCampusesAsync(long userId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<UserCampusAccessResponse>> SetUserCampusesAsync(
        SetUserCampusesRequest request,
        CancellationToken cancellationToken);

    Task<IReadOnlyCollection<IdentityOptionResponse>> GetPermissionOptionsAsync(CancellationToken cancellationToken);

    Task<IReadOnlyCollection<TestUserPersonaResponse>> GetTestUserPersonasAsync(CancellationToken cancellationToken);

    /// <summary>
    /// Takes only a user id and returns the same AuthResponse type as AuthenticateAsync and
    /// RefreshAsync. Besides the three token calls, it is the only service member without a
    /// matching port signature.
    /// </summary>
    Task<AuthResponse> ImpersonateAsync(long userId, CancellationToken cancellationToken);
}
