/*
 * Creates refresh tokens from 64 random bytes as Base64 and hashes them with unsalted SHA-256, so
 * equal tokens always give equal hashes.
 */
using System.Security.Cryptography;
using System.Text;

namespace BelbeTro.Identity.Application;

public static class TokenHasher
{
    public static string CreateRefreshToken() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(64));

    public static string HashRefreshToken(string refreshToken)
    {
        using var sha = SHA256.Create();
        return Convert.ToBase64String(sha.ComputeHash(Encoding.UTF8.GetBytes(refreshToken)));
    }
}
