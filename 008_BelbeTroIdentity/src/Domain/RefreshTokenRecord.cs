namespace BelbeTro.Identity.Domain;

/// <summary>
/// Immutable projection of a hashed refresh token.
/// </summary>
/// <param name="RefreshTokenId">Primary key.</param>
/// <param name="UserId">Owning account.</param>
/// <param name="TokenHash">Hash of the token.</param>
/// <param name="ExpiresAt">Expiry timestamp.</param>
/// <param name="CreatedAt">Creation timestamp.</param>
/// <param name="RevokedAt">Revocation timestamp.</param>
public sealed record RefreshTokenRecord(
    long RefreshTokenId,
    long UserId,
    string TokenHash,
    DateTime ExpiresAt,
    DateTime CreatedAt,
    DateTime? RevokedAt);
