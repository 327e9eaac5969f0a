/*
 * Starts the real application host and checks that resolving ILicensingService from a request
 * scope gives the caching implementation.
 */
using BelbeTro.Api.Services;
using BelbeTro.Licensing.Application;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Licensing.Tests;

public sealed class ServerRegistrationTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public void The_gate_asks_the_cached_licensing_service()
    {
        using IServiceScope scope = factory.Services.CreateScope();
        Assert.IsType<CachingLicensingService>(scope.ServiceProvider.GetRequiredService<ILicensingService>());
    }
}
