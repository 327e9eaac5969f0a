using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace BelbeTro.Attendance.Tests;

/// <summary>
/// Drives the server program: a trial-account token (trial accounts skip the licence gate, so no
/// database is needed) and the services its endpoints take from DI.
/// </summary>
internal static class TestHost
{
    public static HttpClient CreateClient(WebApplicationFactory<Program> factory, string role)
    {
        var client = factory.CreateClient();
        var token = new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = "BelbeTro",
            Audience = "BelbeTroMobile",
            Subject = new ClaimsIdentity([new Claim("sub", "7"), new Claim(ClaimTypes.Role, role), new Claim("trial_account", "1")]),
            Expires = DateTime.UtcNow.AddMinutes(5),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes("local-development-signing-key-replace-in-deployment")), SecurityAlgorithms.HmacSha256)
        });
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return client;
    }
}
