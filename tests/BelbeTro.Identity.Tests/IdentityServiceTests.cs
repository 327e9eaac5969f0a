/*
 * Runs IdentityService against a DispatchProxy fake of IIdentityRepository that holds one user and
 * at most one refresh token, and records which token hashes get stored and revoked. Create builds
 * the proxy, seeds it with a user from User and wires JWT options. User hashes Secret123 with the
 * fixed salt, so that password signs in and any other fails. The tests cover how a trial expiry
 * caps token lifetimes, that refresh tokens are persisted as hashes, single use of a refresh
 * token, and impersonation of a SuperAdmin.
 */
using System.Reflection;
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Domain;
using Microsoft.Extensions.Options;

namespace BelbeTro.Identity.Tests;

public sealed class IdentityServiceTests
{
    /// <summary>
    /// A fixed salt keeps the stored hash reproducible, so the service's own hashing of the
    /// submitted password can match it.
    /// </summary>
    private const string Salt = "AAAAAAAAAAAAAAAAAAAAAA==";

    [Fact]
    public async Task Sign_in_caps_both_token_lifetimes_at_the_trial_end_and_stores_only_the_refresh_token_hash()
    {
        // Twenty minutes is shorter than both the 60-minute access lifetime and the 30-day refresh
        // lifetime seen in the next test, so both must be cut to this instant.
        var trialEnd = DateTime.UtcNow.AddMinutes(20);
        var (service, repository) = Create(User(trialExpiresAt: trialEnd, trialSchoolName: "Green School"));

        var response = await service.AuthenticateAsync(new LoginRequest("owner", "Secret123"), default);

        Assert.NotNull(response);
        Assert.Equal(trialEnd, response.AccessTokenExpiresAt);
        Assert.Equal(trialEnd, response.RefreshTokenExpiresAt);
        // Exactly one token is stored, for user 7, as the hash of the returned token rather than
        // its raw value, expiring at the trial end.
        Assert.Equal((7L, TokenHasher.HashRefreshToken(response.RefreshToken), trialEnd), Assert.Single(repository.Stored));
    }

    [Fact]
    public async Task Sign_in_without_a_trial_gets_full_lifetimes_and_a_wrong_password_gets_nothing()
    {
        var (service, _) = Create(User());

        var response = await service.AuthenticateAsync(new LoginRequest("owner", "Secret123"), default);

        Assert.NotNull(response);
        // The windows allow for clock time passing around the call; the refresh upper bound is
        // computed after the call, so it can only be later than the service's own now.
        Assert.InRange(response.AccessTokenExpiresAt, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddMinutes(61));
        Assert.InRange(response.RefreshTokenExpiresAt, DateTime.UtcNow.AddDays(30).AddMinutes(-1), DateTime.UtcNow.AddDays(30));
        Assert.Null(await service.AuthenticateAsync(new LoginRequest("owner", "Wrong1234"), default));
    }

    [Fact]
    public async Task Refresh_revokes_the_presented_token_and_refuses_a_revoked_one()
    {
        var (service, repository) = Create(User());
        // A live record for user 7 under the hash of old: not yet expired, with RevokedAt null.
        repository.Token = new RefreshTokenRecord(1, 7, TokenHasher.HashRefreshToken("old"), DateTime.UtcNow.AddDays(1), DateTime.UtcNow, null);

        var refreshed = await service.RefreshAsync(new RefreshTokenRequest("old"), default);
        // Marks the record revoked, as the repository would after the first refresh, so the second
        // call sees a revoked token and gets null.
        repository.Token = repository.Token with { RevokedAt = DateTime.UtcNow };
        var again = await service.RefreshAsync(new RefreshTokenRequest("old"), default);

        Assert.NotNull(refreshed);
        Assert.NotEqual("old", refreshed.RefreshToken);
        // The service revokes by hash, and revokes exactly once.
        Assert.Equal(TokenHasher.HashRefreshToken("old"), Assert.Single(repository.Revoked));
        Assert.Null(again);
    }

    [Fact]
    public async Task Two_refreshes_with_one_token_that_both_read_it_live_get_a_new_pair_only_once()
    {
        var (service, repository) = Create(User());
        repository.Token = new RefreshTokenRecord(1, 7, TokenHasher.HashRefreshToken("old"), DateTime.UtcNow.AddDays(1), DateTime.UtcNow, null);

        // Unlike the test above, Token is never marked revoked, so both calls find a live record.
        // Only the false result from Revoke tells the second caller it lost, and no second token
        // is stored.
        var first = await service.RefreshAsync(new RefreshTokenRequest("old"), default);
        var second = await service.RefreshAsync(new RefreshTokenRequest("old"), default);

        Assert.NotNull(first);
        Assert.Null(second);
        Assert.Single(repository.Stored);
    }

    [Fact]
    public async Task Impersonation_refuses_a_SuperAdmin()
    {
        // The role is written in lower case, so the refusal does not depend on letter case.
        var (service, _) = Create(User(roles: ["superadmin"]));

        Assert.Null(await service.ImpersonateAsync(7, default));
    }

    private static IdentityUserRecord User(DateTime? trialExpiresAt = null, string? trialSchoolName = null, string[]? roles = null)
        => new(7, 70, "owner", PasswordHasher.Hash("Secret123", Salt), Salt, "Ayesha", "Khan", "owner@school.test", null,
            trialExpiresAt, roles ?? ["Admin"], ["Students.View"], trialSchoolName);

    private static (IdentityService Service, FakeIdentityRepository Repository) Create(IdentityUserRecord user)
    {
        // DispatchProxy.Create builds a type that derives from FakeIdentityRepository and
        // implements the interface, which is why the fake is a public, unsealed class with a
        // parameterless constructor; casting through object reaches its state.
        var repository = DispatchProxy.Create<IIdentityRepository, FakeIdentityRepository>();
        var fake = (FakeIdentityRepository)(object)repository;
        fake.User = user;
        // HMAC signing needs a key of at least 32 bytes, which this key string meets.
        var options = Options.Create(new JwtOptions { Key = "test-signing-key-of-at-least-thirty-two-bytes" });
        return (new IdentityService(repository, options), fake);
    }

    /// <summary>Answers the few repository calls sign-in, refresh and impersonation make.</summary>
    public class FakeIdentityRepository : DispatchProxy
    {
        public IdentityUserRecord? User { get; set; }
        public RefreshTokenRecord? Token { get; set; }
        public List<(long UserId, string TokenHash, DateTime ExpiresAt)> Stored { get; } = [];
        public List<string> Revoked { get; } = [];

        /// <summary>
        /// Dispatches by method name, and each lookup returns the seeded record only when its
        /// argument matches. Any repository call not listed throws NotSupportedException, so a
        /// service change that adds a repository call fails these tests until the fake answers it.
        /// </summary>
        protected override object? Invoke(MethodInfo? method, object?[]? args) => method!.Name switch
        {
            "FindByUsernameAsync" => Task.FromResult(User?.Username == (string)args![0]! ? User : null),
            "FindByIdAsync" => Task.FromResult(User?.UserId == (long)args![0]! ? User : null),
            "FindRefreshTokenByHashAsync" => Task.FromResult(Token?.TokenHash == (string)args![0]! ? Token : null),
            "StoreRefreshTokenAsync" => Add(() => Stored.Add(((long)args![0]!, (string)args[1]!, (DateTime)args[2]!))),
            "RevokeRefreshTokenAsync" => Revoke((string)args![0]!),
            _ => throw new NotSupportedException(method.Name),
        };

        /// <summary>Like the repository's UPDATE ... WHERE RevokedAt IS NULL, only the first revocation of a hash counts.</summary>
        private Task<bool> Revoke(string tokenHash)
        {
            if (Revoked.Contains(tokenHash))
            {
                return Task.FromResult(false);
            }

            Revoked.Add(tokenHash);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Turns a void list update into a completed Task&lt;bool&gt; so it can serve as a switch
        /// arm.
        /// </summary>
        private static Task<bool> Add(Action add)
        {
            add();
            return Task.FromResult(true);
        }
    }
}
