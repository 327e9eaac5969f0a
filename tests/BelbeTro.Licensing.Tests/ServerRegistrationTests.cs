using System.Reflection;
using BelbeTro.Api.Services;
using BelbeTro.Licensing.Application;
using Microsoft.AspNetCore.Http.Metadata;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Licensing.Tests;

public sealed class ServerRegistrationTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    private static readonly string[] Prefixes = ["/api/v1/licensing", "/api/v1/billing", "/api/v1/mobile"];

    [Fact]
    public void Licensing_billing_and_mobile_routes_resolve_their_services_and_the_gate_asks_the_cached_service()
    {
        List<RouteEndpoint> endpoints = factory.Services.GetRequiredService<EndpointDataSource>().Endpoints.OfType<RouteEndpoint>()
            .Where(endpoint => Prefixes.Any(prefix => endpoint.RoutePattern.RawText!.StartsWith(prefix)))
            .ToList();
        List<string> routes = endpoints
            .Select(endpoint => $"{string.Join(",", endpoint.Metadata.GetMetadata<IHttpMethodMetadata>()!.HttpMethods)} {endpoint.RoutePattern.RawText}")
            .ToList();

        Assert.Contains("GET /api/v1/licensing/state", routes);
        Assert.Contains("POST /api/v1/billing/stripe/checkout-modules", routes);
        Assert.Contains("GET /api/v1/mobile/parent/attendance", routes);
        using IServiceScope scope = factory.Services.CreateScope();
        foreach (ParameterInfo parameter in endpoints.SelectMany(endpoint => endpoint.Metadata.GetMetadata<MethodInfo>()!.GetParameters())
                     .Where(parameter => parameter.IsDefined(typeof(FromServicesAttribute))))
        {
            Assert.NotNull(scope.ServiceProvider.GetService(parameter.ParameterType));
        }
        Assert.IsType<CachingLicensingService>(scope.ServiceProvider.GetRequiredService<ILicensingService>());
    }
}
