/*
 * Wraps the security-admin HTTP routes for user, role and permission lookups, user permission and
 * campus assignment, and role editing. Every read sends a GET through SendAsync, unwraps the body
 * with ReadEnvelopeAsync and turns a null result into an empty collection, so list callers never
 * receive null. Most writes only report whether the status code was a success. The role update,
 * role delete and role form-permission calls instead return a tuple that carries the server's
 * error text from ReadErrorMessageAsync when the call fails.
 */
using System.Net.Http.Json;

namespace BelbeTro.Web.Client;

/// <summary>
/// Users, roles and permissions as the security pages manage them (security-admin routes).
/// </summary>
public sealed partial class BelbeTroApiClient
{
    /// <summary>
    /// The `?? []` means a null unwrap reaches the caller as an empty collection, the same as an
    /// empty lookup list from the server. The role and permission lookups below follow the same
    /// pattern.
    /// </summary>
    public async Task<IReadOnlyCollection<IdentityOptionResponse>> GetSecurityUserOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/security-admin/lookups/users");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<IdentityOptionResponse>>(response, []);
        return data ?? [];
    }

    public async Task<IReadOnlyCollection<IdentityOptionResponse>> GetSecurityRoleOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/security-admin/lookups/roles");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<IdentityOptionResponse>>(response, []);
        return data ?? [];
    }

    public async Task<IReadOnlyCollection<IdentityOptionResponse>> GetSecurityPermissionOptionsAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/security-admin/lookups/permissions");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<IdentityOptionResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// userId is placed straight into the route, so the permissions returned belong only to that
    /// user.
    /// </summary>
    public async Task<IReadOnlyCollection<UserPermissionResponse>> GetSecurityUserPermissionsAsync(long userId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/security-admin/users/{userId}/permissions");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<UserPermissionResponse>>(response, []);
        return data ?? [];
    }

    public async Task<IReadOnlyCollection<UserCampusAccessResponse>> GetSecurityUserCampusesAsync(long userId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/security-admin/users/{userId}/campuses");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<UserCampusAccessResponse>>(response, []);
        return data ?? [];
    }

    /// <summary>
    /// Only the status code is checked and the response body is not read here, so a caller learns
    /// success or failure but no reason.
    /// </summary>
    public async Task<bool> AssignSecurityUserPermissionAsync(AssignUserPermissionRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/security-admin/user-permissions", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// Both ids form the DELETE route, so the server identifies the grant from the path alone.
    /// </summary>
    public async Task<bool> RevokeSecurityUserPermissionAsync(long userId, long permissionId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/security-admin/users/{userId}/permissions/{permissionId}");
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// The whole campus list goes in one PUT, and userId is carried both in the path and in the
    /// request body.
    /// </summary>
    public async Task<bool> SetSecurityUserCampusesAsync(long userId, IReadOnlyCollection<long> campusIds)
    {
        var response = await SendAsync(HttpMethod.Put, $"api/v1/security-admin/users/{userId}/campuses", new SetUserCampusesRequest(userId, campusIds));
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> CreateSecurityUserAsync(CreateUserRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/security-admin/users", request);
        return response.IsSuccessStatusCode;
    }

    public async Task<bool> AssignSecurityUserRoleAsync(AssignUserRoleRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/security-admin/user-roles", request);
        return response.IsSuccessStatusCode;
    }

    public async Task<IReadOnlyCollection<RoleDetailResponse>> GetSecurityRolesAsync()
    {
        var response = await SendAsync(HttpMethod.Get, "api/v1/security-admin/roles");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<RoleDetailResponse>>(response, []);
        return data ?? [];
    }

    public async Task<IReadOnlyCollection<RolePermissionItemResponse>> GetSecurityRolePermissionsAsync(long roleId)
    {
        var response = await SendAsync(HttpMethod.Get, $"api/v1/security-admin/roles/{roleId}/permissions");
        var data = await ReadEnvelopeAsync<IReadOnlyCollection<RolePermissionItemResponse>>(response, []);
        return data ?? [];
    }

    public async Task<bool> CreateSecurityRoleAsync(CreateRoleRequest request)
    {
        var response = await SendAsync(HttpMethod.Post, "api/v1/security-admin/roles", request);
        return response.IsSuccessStatusCode;
    }

    /// <summary>
    /// On failure the error text comes from ReadErrorMessageAsync and Role is null. On success the
    /// updated role is read from the response envelope.
    /// </summary>
    public async Task<(bool Succeeded, string? Error, RoleDetailResponse? Role)> UpdateSecurityRoleAsync(long roleId, UpdateRoleRequest request)
    {
        var response = await SendAsync(HttpMethod.Put, $"api/v1/security-admin/roles/{roleId}", request);
        if (!response.IsSuccessStatusCode)
        {
            return (false, await ReadErrorMessageAsync(response), null);
        }

        return (true, null, await ReadEnvelopeAsync<RoleDetailResponse>(response));
    }

    /// <summary>
    /// Unlike the bool-returning writes, a failed delete also returns the server's message so it
    /// can be shown to the user.
    /// </summary>
    public async Task<(bool Succeeded, string? Error)> DeleteSecurityRoleAsync(long roleId)
    {
        var response = await SendAsync(HttpMethod.Delete, $"api/v1/security-admin/roles/{roleId}");
        return response.IsSuccessStatusCode
            ? (true, null)
            : (false, await ReadErrorMessageAsync(response));
    }

    /// <summary>
    /// On failure Permissions is an empty array rather than null, so callers can bind it without a
    /// null check. On success it holds the list the server returns after saving.
    /// </summary>
    public async Task<(bool Succeeded, string? Error, IReadOnlyCollection<RolePermissionItemResponse> Permissions)> SetSecurityRoleFormPermissionsAsync(long roleId, SetRoleFormPermissionsRequest request)
    {
        var response = await SendAsync(HttpMethod.Put, $"api/v1/security-admin/roles/{roleId}/form-permissions", request);
        if (!response.IsSuccessStatusCode)
        {
            return (false, await ReadErrorMessageAsync(response), Array.Empty<RolePermissionItemResponse>());
        }

        var permissions = await ReadEnvelopeAsync<IReadOnlyCollection<RolePermissionItemResponse>>(response, []);
        return (true, null, permissions ?? []);
    }
}
