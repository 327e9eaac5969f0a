/*
 * Tests of BelbeTroApiClient's session handling, run through services resolved from the test
 * context. Both tests seed the stored session through JS interop with Web JSON options. They then
 * check the client's state and the recorded requests after calling it directly or through the
 * test-user login page. The first test covers refreshing an expired access token before an API
 * call and revoking the refresh token on logout. The second covers impersonating a test persona
 * and switching back to the SuperAdmin session.
 */
using System.Net;
using System.Text.Json;
using BelbeTro.Identity.Contracts;
using BelbeTro.Identity.Trials;
using BelbeTro.Shared.Contracts;
using BelbeTro.Web.Client.Pages;
using Bunit.TestDoubles;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Tests;

public sealed class SessionPagesTests
{
    /// <summary>
    /// Web defaults produce the camelCase JSON the client expects when it reads the stored session.
    /// </summary>
    private static readonly JsonSerializerOptions Web = new(JsonSerializerDefaults.Web);

    private static HttpResponseMessage Ok<T>(T data) => ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<T>(data, ""));

    [Fact]
    public async Task Expired_access_token_is_refreshed_before_a_call_and_sign_out_revokes_the_refresh_token()
    {
        // The access token expired a minute ago, so the next API call must first exchange the old
        // refresh token for a new session.
        var expired = ClientTestContext.Session("School Admin", "Admin") with { AccessTokenExpiresAt = DateTime.UtcNow.AddMinutes(-1), RefreshToken = "old-refresh" };
        var renewed = ClientTestContext.Session("School Admin", "Admin") with { AccessToken = "new-access", RefreshToken = "new-refresh" };
        // Other routes, including the revoke call made on logout, get an empty 200.
        using var context = new ClientTestContext((request, _) => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/auth/refresh" => Ok(renewed),
            "/api/v1/trial-leads" => Ok(Array.Empty<TrialLeadResponse>()),
            _ => new HttpResponseMessage(HttpStatusCode.OK)
        });
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(JsonSerializer.Serialize(expired, Web));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.administrator").SetResult(null);
        var api = context.Services.GetRequiredService<BelbeTroApiClient>();

        await api.GetTrialLeadsAsync();
        await api.LogoutAsync();

        var urls = context.Handler.Requests.Select(r => r.Url.Replace(ClientTestContext.ApiBaseUrl, "")).ToList();
        // IndexOf returns -1 for a missing URL. The Single on the next line is what proves the
        // refresh call was made at all.
        Assert.True(urls.IndexOf("api/v1/auth/refresh") < urls.IndexOf("api/v1/trial-leads"));
        Assert.Contains("old-refresh", context.Handler.Requests.Single(r => r.Url.EndsWith("auth/refresh")).Body);
        // The revoke call carries the renewed refresh token, which shows the refreshed session
        // replaced the expired one in the client.
        Assert.Contains("new-refresh", context.Handler.Requests.Single(r => r.Url.EndsWith("auth/revoke")).Body);
        Assert.False(api.IsAuthenticated);
    }

    [Fact]
    public void Test_user_login_impersonates_a_persona_and_returns_to_the_SuperAdmin_session()
    {
        var superAdmin = ClientTestContext.Session("Root", "SuperAdmin");
        // UserId 41 matches the persona id and the impersonate route.
        var teacher = ClientTestContext.Session("Ms Teacher", "Teacher") with { UserId = 41 };
        var persona = new TestUserPersonaResponse(41, "teacher@belbetro", "Ms Teacher", "Teacher", "Main", "Grade 5", "A", "Maths", "Grade 5 maths", "/app", 12);
        using var context = new ClientTestContext((request, _) => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/security-admin/test-users" => Ok(new[] { persona }),
            "/api/v1/security-admin/test-users/41/impersonate" => Ok(teacher),
            _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        });
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(JsonSerializer.Serialize(superAdmin, Web));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.administrator").SetResult(null);
        var api = context.Services.GetRequiredService<BelbeTroApiClient>();
        var navigation = context.Services.GetRequiredService<BunitNavigationManager>();

        var page = context.Render<TestUserLogin>();
        page.WaitForElement(".login-persona").Click();

        // After impersonating, the page navigates to the persona's landing route.
        page.WaitForAssertion(() => Assert.EndsWith("/app", navigation.Uri));
        Assert.True(api.IsImpersonating);
        Assert.Equal("Ms Teacher", api.Session!.DisplayName);
        // ReturnToSuperAdminAsync runs on the renderer's dispatcher. Result blocks until it
        // finishes and must report true.
        Assert.True(page.InvokeAsync(api.ReturnToSuperAdminAsync).Result);
        Assert.Equal("Root", api.Session!.DisplayName);
        Assert.False(api.IsImpersonating);
    }
}
