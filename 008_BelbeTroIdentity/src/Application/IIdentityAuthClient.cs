/*
 * Declares the asynchronous contract for signing in, renewing and revoking sessions, listing role
 * and user choices, and creating users with role assignments. Each call takes a cancellation token
 * and returns a task.
 */
using BelbeTro.Identity.Contracts;

namespace BelbeTro.Identity.Application;

public interface IIdentityAuthClient
{
    Task<AuthResponse> AuthenticateAsync(LoginRequest request, CancellationToken cancellationToken);

    Task<AuthResponse> RefreshAsync(RefreshTokenRequest request, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a bool rather than a response body, unlike the other two token calls.
    /// </summary>
    Task<bool> RevokeAsync(RefreshTokenRequest request, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<IdentityOptionResponse>> GetRoleOptionsAsync(CancellationToken cancellationToken);

    Task<IReadOnlyCollection<IdentityOptionResponse>> GetUserOptionsAsync(CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> CreateUserAsync(CreateUserRequest request, CancellationToken cancellationToken);

    Task<IdentityAdminEntityCreatedResponse> AssignUserRoleAsync(AssignUserRoleRequest request, CancellationToken cancellationToken);
}
