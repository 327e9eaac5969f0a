/*
 * Token settings whose init defaults apply when no value is supplied: issuer, audience, signing
 * key, and lifetimes of 60 minutes for access tokens and 30 days for refresh tokens.
 */
namespace BelbeTro.Identity.Contracts;

public sealed record JwtOptions
{
    public string Issuer { get; init; } = "BelbeTro";
    public string Audience { get; init; } = "BelbeTroMobile";
    public string Key { get; init; } = "CHANGE-ME-IN-DEPLOYMENT-ONLY-32CHARS";
    public int AccessTokenMinutes { get; init; } = 60;
    public int RefreshTokenDays { get; init; } = 30;
}
