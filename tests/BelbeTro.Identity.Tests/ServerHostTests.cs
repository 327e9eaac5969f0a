/*
 * Boots the API in memory once per class through WebApplicationFactory<Program> and checks how
 * identity sign-in is wired and guarded. Depending on the host-auth config key,
 * IIdentityAuthClient resolves to the in-process IdentityService or to HttpIdentityAuthClient.
 * Access tokens from JwtTokenFactory must pass the host's own JWT bearer validation, while a token
 * signed with a different key fails. Two endpoints must refuse an anonymous or malformed request.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Claims;
using System.Text;
using BelbeTro.Identity.Application;
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Domain;
using BelbeTro.Identity.Hosting;
using BelbeTro.Identity.Infrastructure;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace BelbeTro.Identity.Tests;

public sealed class ServerHostTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public void Hosting_in_the_api_signs_in_through_the_in_process_identity_service()
    {
        using var scope = factory.Services.CreateScope();
        Assert.IsType<IdentityService>(scope.ServiceProvider.GetRequiredService<IIdentityAuthClient>());
    }

    [Fact]
    public void Split_hosting_sends_sign_in_to_the_identity_host_over_http()
    {
        // Setting the key to false and building a bare container shows the split registration
        // without starting a host.
        var configuration = new ConfigurationBuilder()
            .AddInMemoryCollection(new Dictionary<string, string?> { [IdentityAuthServiceCollectionExtensions.HostAuthInApiConfigKey] = "false" })
            .Build();

        using var provider = new ServiceCollection().AddBelbeTroIdentityAuth(configuration).BuildServiceProvider();

        Assert.IsType<HttpIdentityAuthClient>(provider.GetRequiredService<IIdentityAuthClient>());
    }

    [Fact]
    public async Task JwtTokenFactory_token_is_accepted_by_the_servers_bearer_validation_and_carries_its_claims()
    {
        var jwtOptions = factory.Services.GetRequiredService<IOptions<JwtOptions>>().Value;
        // The bearer options are named by scheme, and Single asserts that the host registers
        // exactly one token handler.
        var bearer = factory.Services.GetRequiredService<IOptionsMonitor<JwtBearerOptions>>().Get(JwtBearerDefaults.AuthenticationScheme);
        // The trial expiry argument is null and only the trial school name is set, yet
        // IsTrialAccount below must return true for this user.
        var user = new IdentityUserRecord(7, 70, "owner", "", "", "Ayesha", "Khan", null, null, null, ["Admin"], ["Students.View"], "Green School");

        var accepted = await bearer.TokenHandlers.Single().ValidateTokenAsync(
            JwtTokenFactory.CreateAccessToken(user, jwtOptions, DateTime.UtcNow.AddMinutes(5)), bearer.TokenValidationParameters);
        // The same claims signed with another key, built by a with-expression on JwtOptions, so
        // only the signature differs.
        var forged = await bearer.TokenHandlers.Single().ValidateTokenAsync(
            JwtTokenFactory.CreateAccessToken(user, jwtOptions with { Key = "another-signing-key-of-thirty-two-bytes" }, DateTime.UtcNow.AddMinutes(5)),
            bearer.TokenValidationParameters);

        Assert.True(accepted.IsValid);
        var principal = new ClaimsPrincipal(accepted.ClaimsIdentity);
        // CurrentUserId must read 7 back from the claims of the validated token.
        Assert.Equal(7, BelbeTro.Api.EndpointAuth.CurrentUserId(new Microsoft.AspNetCore.Http.DefaultHttpContext { User = principal }));
        Assert.True(principal.IsInRole("Admin"));
        Assert.True(BelbeTro.Api.EndpointAuth.IsTrialAccount(principal));
        Assert.False(forged.IsValid);
    }

    [Fact]
    public async Task Identity_internal_user_creation_refuses_an_anonymous_caller()
    {
        using var client = factory.CreateClient();

        // No Authorization header is sent, so the internal endpoint must answer 401 rather than
        // create the user.
        var response = await client.PostAsJsonAsync("/api/v1/identity-internal/users", new CreateUserRequest("intruder", "Secret123", null, false, true));

        Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
    }

    /// <summary>
    /// A seven-character password and one without digits both fail, and the assertion matches the
    /// shared start of the password message; an email with a display name is refused just like
    /// plain text.
    /// </summary>
    [Theory]
    [InlineData("not-an-email", "Secret123", "Enter a valid email address.")]
    [InlineData("Owner <owner@school.test>", "Secret123", "Enter a valid email address.")]
    [InlineData("owner@school.test", "Short12", "Password must contain at least 8 characters")]
    [InlineData("owner@school.test", "NoDigitsHere", "Password must contain at least 8 characters")]
    public async Task Trial_sign_up_refuses_a_bad_email_or_weak_password_before_reaching_the_database(string email, string password, string message)
    {
        using var client = factory.CreateClient();

        // An anonymous object is posted, so the JSON property names come from these member names.
        var response = await client.PostAsJsonAsync("/api/v1/auth/trial",
            new { SchoolName = "Green Valley School", ContactName = "Ayesha Khan", Email = email, Phone = "0300", Password = password });

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        var body = await response.Content.ReadAsStringAsync();
        Assert.Contains("TRIAL_REQUEST_INVALID", body);
        Assert.Contains(message, body);
    }
}
