using System.Net;
using System.Net.Http.Headers;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.IdentityModel.JsonWebTokens;
using Microsoft.IdentityModel.Tokens;

namespace BelbeTro.Students.Tests;

public sealed class StudentRoutesTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Student_admin_delete_checks_key_and_id_before_the_database()
    {
        using var client = factory.CreateClient();
        // A trial-account token skips the licence gate, so no database is needed.
        client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", new JsonWebTokenHandler().CreateToken(new SecurityTokenDescriptor
        {
            Issuer = "BelbeTro",
            Audience = "BelbeTroMobile",
            Subject = new ClaimsIdentity([new Claim("sub", "7"), new Claim(ClaimTypes.Role, "Admin"), new Claim("trial_account", "1")]),
            Expires = DateTime.UtcNow.AddMinutes(5),
            SigningCredentials = new SigningCredentials(new SymmetricSecurityKey(Encoding.UTF8.GetBytes("local-development-signing-key-replace-in-deployment")), SecurityAlgorithms.HmacSha256)
        }));

        var unknownKey = await client.DeleteAsync("/api/v1/student-admin/staff/5");
        var noId = await client.DeleteAsync("/api/v1/student-admin/parent/0");

        Assert.Equal(HttpStatusCode.BadRequest, unknownKey.StatusCode);
        Assert.Contains("Unsupported student-admin entity 'staff'", await unknownKey.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, noId.StatusCode);
    }
}
