/*
 * Builds a small test-server pipeline per theory row. The pipeline sets an optional trial claim,
 * then adds the trial and license gates under "/api/v1", then a terminal handler that writes
 * "passed". The gates get enforcement and active components from a faked licensing service. The
 * test checks whether each request passes through or is stopped with a status and an error code.
 */
using System.Net;
using System.Security.Claims;
using BelbeTro.Api;
using BelbeTro.Licensing.Application;
using BelbeTro.Licensing.Contracts;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Licensing.Tests;

public sealed class LicenseGateTests
{
    /// <summary>
    /// Columns: request path, whether the caller has the trial claim, whether enforcement is on,
    /// the single active component or none, then the expected status and a text the body must
    /// contain. The rows show three things: with enforcement off, an unlicensed finance path
    /// passes; a trial caller reaches finance without a component; and a trial caller is kept out
    /// of the customer directory and customer-management paths.
    /// </summary>
    [Theory]
    [InlineData("/api/v1/finance/invoices", false, true, null, HttpStatusCode.Forbidden, "COMPONENT_LICENSE_REQUIRED")]
    [InlineData("/api/v1/finance/invoices", false, true, "FEES", HttpStatusCode.OK, "passed")]
    [InlineData("/api/v1/finance/invoices", false, false, null, HttpStatusCode.OK, "passed")]
    [InlineData("/api/v1/settings/branding", false, true, null, HttpStatusCode.OK, "passed")]
    [InlineData("/api/v1/finance/invoices", true, true, null, HttpStatusCode.OK, "passed")]
    [InlineData("/api/v1/licensing/state", true, true, null, HttpStatusCode.OK, "passed")]
    [InlineData("/api/v1/licensing/customers/directory", true, true, null, HttpStatusCode.Forbidden, "TRIAL_ACCOUNT_RESTRICTED")]
    [InlineData("/api/v1/customer-management/accounts", true, true, null, HttpStatusCode.Forbidden, "TRIAL_ACCOUNT_RESTRICTED")]
    public async Task Gates_decide_from_trial_claim_enforcement_and_the_active_components(
        string path, bool trial, bool enforcement, string? activeComponent, HttpStatusCode expectedStatus, string expectedBody)
    {
        string[] active = activeComponent is null ? [] : [activeComponent];
        WebApplicationBuilder builder = WebApplication.CreateBuilder();
        builder.WebHost.UseTestServer();
        // Only these three members are faked. A call to any other licensing member would throw and
        // fail the row. Component lookup uses the real static path mapping, so the invoices rows
        // depend on it resolving to FEES.
        builder.Services.AddSingleton(FakeLicensing.Create(new()
        {
            ["GetLicenseStateAsync"] = _ => Task.FromResult(new LicenseStateResponse(enforcement, "School", "", false, active, [], [])),
            ["ResolveApiComponentAsync"] = args => Task.FromResult(LicensingService.ResolveApiComponent((string)args[0]!)),
            ["IsComponentActiveAsync"] = args => Task.FromResult(active.Contains((string)args[0]!)),
        }));
        await using WebApplication app = builder.Build();
        // Registered before the gates so they see the claim. A non-null authentication type makes
        // the identity authenticated.
        app.Use((context, next) =>
        {
            if (trial)
            {
                context.User = new ClaimsPrincipal(new ClaimsIdentity([new Claim("trial_account", "1")], "test"));
            }
            return next(context);
        });
        app.UseBelbeTroTrialAndLicenseGates("/api/v1");
        app.Run(context => context.Response.WriteAsync("passed"));
        await app.StartAsync();

        HttpResponseMessage response = await app.GetTestClient().GetAsync(path);

        Assert.Equal(expectedStatus, response.StatusCode);
        // Contains rather than Equal, so the error code may sit inside a larger response body.
        Assert.Contains(expectedBody, await response.Content.ReadAsStringAsync());
    }
}
