/*
 * Derives and checks password hashes with PBKDF2-SHA256 at 100,000 iterations, a random 16-byte
 * salt and a 32-byte output, all as Base64. The salt must be stored beside the hash, because
 * Verify needs it.
 */
using System.Security.Cryptography;

namespace BelbeTro.Identity.Application;

public static class PasswordHasher
{
    private const int Iterations = 100_000;
    private const int SaltSize = 16;
    private const int HashSize = 32;

    public static string CreateSalt() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(SaltSize));

    public static string Hash(string password, string saltBase64)
    {
        var salt = Convert.FromBase64String(saltBase64);
        var hash = Rfc2898DeriveBytes.Pbkdf2(password, salt, Iterations, HashAlgorithmName.SHA256, HashSize);
        return Convert.ToBase64String(hash);
    }

    public static bool Verify(string password, string storedHash, string saltBase64)
    {
        // A blank salt counts as a failed match before any decoding happens.
        if (string.IsNullOrWhiteSpace(saltBase64))
        {
            return false;
        }

        var candidate = Convert.FromBase64String(Hash(password, saltBase64));
        // Recomputes the hash with the same salt and compares bytes in fixed time; arrays of
        // different length give false.
        return CryptographicOperations.FixedTimeEquals(Convert.FromBase64String(storedHash), candidate);
    }
}
