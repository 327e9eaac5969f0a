/*
 * Authenticates users, exchanges and revokes refresh tokens, and issues token pairs, while the
 * role, permission, user, campus and option administration calls pass straight through to the
 * repository. Login, refresh and impersonation each resolve a user record and then hand it to one
 * shared builder. That builder computes expiry times, caps them at a trial end that has not yet
 * passed, creates a new refresh token, stores only its hash, and returns the access token together
 * with the user profile. Refresh rejects revoked or expired tokens and revokes the presented token
 * before it issues a new pair.
 */
using BelbeTro.Identity.Contracts;

namespace BelbeTro.Identity.Application;

public sealed class IdentityService : IIdentityService, IIdentityAuthClient
{
    private readonly IIdentityRepository _repository;
    /// <summary>
    /// Captured once from the options value at construction. It supplies both token lifetimes and
    /// the settings that JwtTokenFactory receives.
    /// </summary>
    private readonly JwtOptions _jwtOptions;

    public IdentityService(IIdentityRepository repository, Microsoft.Extensions.Options.IOptions<JwtOptions> jwtOptions)
    {
        _repository = repository;
        _jwtOptions = jwtOptions.Value;
    }

    /// <summary>
    /// Returns null for an unknown username and for a wrong password alike, so the caller cannot
    /// tell which check failed.
    /// </summary>
    public async Task<AuthResponse?> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken)
    {
        var user = await _repository.FindByUsernameAsync(request.Username, cancellationToken).ConfigureAwait(false);
        // The null check short-circuits, so password verification runs only when a user record was
        // found.
        if (user is null || !PasswordHasher.Verify(request.Password, user.PasswordHash, user.PasswordSalt))
        {
            return null;
        }

        return await BuildAuthResponseAsync(user, cancellationToken).ConfigureAwait(false);
    }

    public async Task<AuthResponse?> RefreshAsync(RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        // The lookup uses the hash of the presented token, matching BuildAuthResponseAsync, which
        // stores only hashes. The raw token is never passed to the repository.
        var hashedToken = TokenHasher.HashRefreshToken(request.RefreshToken);
        var storedToken = await _repository.FindRefreshTokenByHashAsync(hashedToken, cancellationToken).ConfigureAwait(false);
        // A token whose ExpiresAt equals the current time already counts as expired, because the
        // comparison is "<=".
        if (storedToken is null || storedToken.RevokedAt.HasValue || storedToken.ExpiresAt <= DateTime.UtcNow)
        {
            return null;
        }

        var user = await _repository.FindByIdAsync(storedToken.UserId, cancellationToken).ConfigureAwait(false);
        if (user is null)
        {
            return null;
        }

        // Revocation happens before the new pair is built. If the repository returns false, no new
        // tokens are issued. If building the response fails afterwards, the old token stays
        // revoked.
        if (!await _repository.RevokeRefreshTokenAsync(hashedToken, cancellationToken).ConfigureAwait(false))
        {
            return null;
        }

        return await BuildAuthResponseAsync(user, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Uses the same hashing as RefreshAsync, so the raw token from the caller matches the stored
    /// hash. The result is whatever the repository reports.
    /// </summary>
    public async Task<bool> RevokeAsync(RefreshTokenRequest request, CancellationToken cancellationToken)
    {
        var hashedToken = TokenHasher.HashRefreshToken(request.RefreshToken);
        return await _repository.RevokeRefreshTokenAsync(hashedToken, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// This method and the administration methods that follow forward to the repository unchanged,
    /// with no checks in this class.
    /// </summary>
    public Task<IdentityAdminEntityCreatedResponse> CreateRoleAsync(CreateRoleRequest request, CancellationToken cancellationToken) =>
        _repository.CreateRoleAsync(request, cancellationToken);

    public Task<RoleDetailResponse> UpdateRoleAsync(long roleId, UpdateRoleRequest request, CancellationToken cancellationToken) =>
        _repository.UpdateRoleAsync(roleId, request, cancellationToken);

    public Task<bool> DeleteRoleAsync(long roleId, CancellationToken cancellationToken) =>
        _repository.DeleteRoleAsync(roleId, cancellationToken);

    public Task<IReadOnlyCollection<RoleDetailResponse>> GetRolesAsync(CancellationToken cancellationToken) =>
        _repository.GetRolesAsync(cancellationToken);

    public Task<IReadOnlyCollection<RolePermissionItemResponse>> GetRolePermissionsAsync(long roleId, CancellationToken cancellationToken) =>
        _repository.GetRolePermissionsAsync(roleId, cancellationToken);

    public Task<IReadOnlyCollection<RolePermissionItemResponse>> SetRoleFormPermissionsAsync(long roleId, SetRoleFormPermissionsRequest request, CancellationToken cancellationToken) =>
        _repository.SetRoleFormPermissionsAsync(roleId, request, cancellationToken);

    public Task<IdentityAdminEntityCreatedResponse> CreatePermissionAsync(CreatePermissionRequest request, CancellationToken cancellationToken) =>
        _repository.CreatePermissionAsync(request, cancellationToken);

    public Task<IdentityAdminEntityCreatedResponse> CreateUserAsync(CreateUserRequest request, CancellationToken cancellationToken) =>
        _repository.CreateUserAsync(request, cancellationToken);

    public Task<IdentityAdminEntityCreatedResponse> AssignUserRoleAsync(AssignUserRoleRequest request, CancellationToken cancellationToken) =>
        _repository.AssignUserRoleAsync(request, cancellationToken);

    public Task<IdentityAdminEntityCreatedResponse> AssignRolePermissionAsync(AssignRolePermissionRequest request, CancellationToken cancellationToken) =>
        _repository.AssignRolePermissionAsync(request, cancellationToken);

    public Task<bool> RevokeRolePermissionAsync(long roleId, long permissionId, CancellationToken cancellationToken) =>
        _repository.RevokeRolePermissionAsync(roleId, permissionId, cancellationToken);

    public Task<IReadOnlyCollection<RolePermissionMatrixResponse>> GetRolePermissionMatrixAsync(CancellationToken cancellationToken) =>
        _repository.GetRolePermissionMatrixAsync(cancellationToken);

    public Task<RolePermissionBaselineResponse> ResetRolePermissionsToBaselineAsync(CancellationToken cancellationToken) =>
        _repository.ResetRolePermissionsToBaselineAsync(cancellationToken);

    public Task<IdentityAdminEntityCreatedResponse> AssignUserPermissionAsync(AssignUserPermissionRequest request, CancellationToken cancellationToken) =>
        _repository.AssignUserPermissionAsync(request, cancellationToken);

    public Task<bool> RevokeUserPermissionAsync(long userId, long permissionId, CancellationToken cancellationToken) =>
        _repository.RevokeUserPermissionAsync(userId, permissionId, cancellationToken);

    public Task<IReadOnlyCollection<UserPermissionResponse>> GetUserPermissionsAsync(long userId, CancellationToken cancellationToken) =>
        _repository.GetUserPermissionsAsync(userId, cancellationToken);

    public Task<IReadOnlyCollection<UserCampusAccessResponse>> GetUserCampusesAsync(long userId, CancellationToken cancellationToken) =>
        _repository.GetUserCampusesAsync(userId, cancellationToken);

    public Task<IReadOnlyCollection<UserCampusAccessResponse>> SetUserCampusesAsync(SetUserCampusesRequest request, CancellationToken cancellationToken) =>
        _repository.SetUserCampusesAsync(request, cancellationToken);

    public Task<IReadOnlyCollection<IdentityOptionResponse>> GetRoleOptionsAsync(CancellationToken cancellationToken) =>
        _repository.GetRoleOptionsAsync(cancellationToken);

    public Task<IReadOnlyCollection<IdentityOptionResponse>> GetUserOptionsAsync(CancellationToken cancellationToken) =>
        _repository.GetUserOptionsAsync(cancellationToken);

    public Task<IReadOnlyCollection<IdentityOptionResponse>> GetPermissionOptionsAsync(CancellationToken cancellationToken) =>
        _repository.GetPermissionOptionsAsync(cancellationToken);

    public Task<IReadOnlyCollection<TestUserPersonaResponse>> GetTestUserPersonasAsync(CancellationToken cancellationToken) =>
        _repository.GetTestUserPersonasAsync(cancellationToken);


    /// <summary>
    /// Issues a full token pair for the given user without any password. It returns null when the
    /// user is not found or holds the SuperAdmin role, matched regardless of letter case.
    /// </summary>
    public async Task<AuthResponse?> ImpersonateAsync(long userId, CancellationToken cancellationToken)
    {
        var user = await _repository.FindByIdAsync(userId, cancellationToken).ConfigureAwait(false);
        if (user is null)
        {
            return null;
        }

        if (user.Roles.Contains("SuperAdmin", StringComparer.OrdinalIgnoreCase))
        {
            return null;
        }

        return await BuildAuthResponseAsync(user, cancellationToken).ConfigureAwait(false);
    }

    private async Task<AuthResponse> BuildAuthResponseAsync(Domain.IdentityUserRecord user, CancellationToken cancellationToken)
    {
        // One timestamp feeds both expiry calculations and the trial comparison, so they all agree
        // on "now".
        var utcNow = DateTime.UtcNow;
        var accessTokenExpiresAt = utcNow.AddMinutes(_jwtOptions.AccessTokenMinutes);
        var refreshTokenExpiresAt = utcNow.AddDays(_jwtOptions.RefreshTokenDays);

        // The cap applies only while the trial end is still ahead. For example, with
        // AccessTokenMinutes 15, RefreshTokenDays 7 and a trial ending in two hours, the access
        // token keeps now+15m and the refresh token drops to now+2h. A trial that has already
        // ended leaves both expiries uncapped.
        if (user.TrialExpiresAt is { } trialExpiresAt && trialExpiresAt > utcNow)
        {
            accessTokenExpiresAt = accessTokenExpiresAt < trialExpiresAt ? accessTokenExpiresAt : trialExpiresAt;
            refreshTokenExpiresAt = refreshTokenExpiresAt < trialExpiresAt ? refreshTokenExpiresAt : trialExpiresAt;
        }

        // The raw refresh token goes back to the caller, while only its hash is persisted.
        var refreshToken = TokenHasher.CreateRefreshToken();
        var accessToken = JwtTokenFactory.CreateAccessToken(user, _jwtOptions, accessTokenExpiresAt);

        // The stored expiry is the possibly trial-capped value, and RefreshAsync checks it on the
        // next exchange.
        await _repository.StoreRefreshTokenAsync(
            user.UserId,
            TokenHasher.HashRefreshToken(refreshToken),
            refreshTokenExpiresAt,
            cancellationToken).ConfigureAwait(false);

        // The display name joins the non-blank first and last names with one space. For example,
        // "Ana" with a null last name gives "Ana", and two blank parts give an empty string.
        return new AuthResponse(
            user.UserId,
            user.Username,
            string.Join(' ', new[] { user.FirstName, user.LastName }.Where(part => !string.IsNullOrWhiteSpace(part))),
            accessToken,
            refreshToken,
            accessTokenExpiresAt,
            refreshTokenExpiresAt,
            user.Roles,
            user.Permissions,
            user.Email,
            user.PrimaryPhone,
            user.TrialSchoolName);
    }
}
