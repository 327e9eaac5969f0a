/*
 * Starts the server with no reachable database. The health endpoint must still answer 200, while
 * the ready endpoint returns 503 with a not_ready body, so only readiness depends on the database.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BelbeTro.Api.Tests;

public sealed class PlatformEndpointsTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Health_answers_without_a_database_and_ready_reports_the_connection_failure()
    {
        using var client = factory.CreateClient();

        var health = await client.GetAsync("/api/v1/health");
        var ready = await client.GetAsync("/api/v1/ready");

        Assert.Equal(HttpStatusCode.OK, health.StatusCode);
        Assert.Equal(HttpStatusCode.ServiceUnavailable, ready.StatusCode);
        Assert.Contains("not_ready", await ready.Content.ReadAsStringAsync());
    }
}
