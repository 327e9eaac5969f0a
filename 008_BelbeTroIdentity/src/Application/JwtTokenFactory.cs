/*
 * Turns a user record into a signed access token. The user's id, login name, display name,
 * optional email, each role, each permission and a trial flag become claims. The claims are signed
 * with HMAC-SHA256 using the configured key and written out in compact form.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Text;
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Domain;
using Microsoft.IdentityModel.Tokens;

namespace BelbeTro.Identity.Application;

public static class JwtTokenFactory
{
    public static string CreateAccessToken(IdentityUserRecord user, JwtOptions options, DateTime expiresAt)
    {
        var key = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(options.Key));
        var credentials = new SigningCredentials(key, SecurityAlgorithms.HmacSha256);
        var claims = new List<Claim>
        {
            new("sub", user.UserId.ToString()),
            new("unique_name", user.Username),
            new("name", string.Join(' ', new[] { user.FirstName, user.LastName }.Where(part => !string.IsNullOrWhiteSpace(part)))),
        };
        if (!string.IsNullOrWhiteSpace(user.Email))
        {
            claims.Add(new("email", user.Email));
        }
        claims.AddRange(user.Roles.Select(role => new Claim(ClaimTypes.Role, role)));
        claims.AddRange(user.Permissions.Select(permission => new Claim("permission", permission)));
        if (!string.IsNullOrWhiteSpace(user.TrialSchoolName))
        {
            claims.Add(new("trial_account", "1"));
        }

        // The token is valid from the moment it is built until the expiry the caller supplies;
        // issuer and audience come straight from the options.
        var jwt = new JwtSecurityToken(
            issuer: options.Issuer,
            audience: options.Audience,
            claims: claims,
            notBefore: DateTime.UtcNow,
            expires: expiresAt,
            signingCredentials: credentials);
        return new JwtSecurityTokenHandler().WriteToken(jwt);
    }
}
