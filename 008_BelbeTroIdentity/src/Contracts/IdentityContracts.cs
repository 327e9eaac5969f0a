/*
 * Immutable records for sign-in and token-renewal requests, and the reply with both tokens, their
 * expiry times, roles and permissions.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record LoginRequest(string Username, string Password);
public sealed record RefreshTokenRequest(string RefreshToken);
/// <summary>
/// Email, Phone and SchoolName default to null, so callers may leave them out.
/// </summary>
public sealed record AuthResponse(
    long UserId,
    string Username,
    string DisplayName,
    string AccessToken,
    string RefreshToken,
    DateTime AccessTokenExpiresAt,
    DateTime RefreshTokenExpiresAt,
    IReadOnlyCollection<string> Roles,
    IReadOnlyCollection<string> Permissions,
    string? Email = null,
    string? Phone = null,
    string? SchoolName = null
);
