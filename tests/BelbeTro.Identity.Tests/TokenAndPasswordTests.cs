/*
 * Checks both hashers only through what they return: a password hash verifies only when the same
 * password and the same salt are given back, and a refresh-token hash is repeatable, differs from
 * the token itself, and differs between two tokens.
 */
using BelbeTro.Identity.Application;

namespace BelbeTro.Identity.Tests;

public sealed class TokenAndPasswordTests
{
    [Fact]
    public void PasswordHasher_verifies_only_the_password_hashed_with_the_stored_salt()
    {
        var salt = PasswordHasher.CreateSalt();
        var hash = PasswordHasher.Hash("Secret123", salt);

        Assert.True(PasswordHasher.Verify("Secret123", hash, salt));
        Assert.False(PasswordHasher.Verify("Secret124", hash, salt));
        Assert.False(PasswordHasher.Verify("Secret123", hash, PasswordHasher.CreateSalt()));
        // An empty salt must also fail verification against a hash made with a real salt.
        Assert.False(PasswordHasher.Verify("Secret123", hash, ""));
    }

    [Fact]
    public void TokenHasher_gives_a_stable_hash_that_differs_from_the_token_and_between_tokens()
    {
        var token = TokenHasher.CreateRefreshToken();
        var other = TokenHasher.CreateRefreshToken();

        // Pins the token length at exactly 88 characters, so any change in how tokens are
        // generated fails here.
        Assert.Equal(88, token.Length);
        Assert.Equal(TokenHasher.HashRefreshToken(token), TokenHasher.HashRefreshToken(token));
        Assert.NotEqual(token, TokenHasher.HashRefreshToken(token));
        Assert.NotEqual(TokenHasher.HashRefreshToken(token), TokenHasher.HashRefreshToken(other));
    }
}
