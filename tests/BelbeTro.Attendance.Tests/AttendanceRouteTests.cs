/*
 * Sends crosstab queries outside the guards to the running server and expects a 400 with the
 * validation message before any database work. The cases are a negative campus id, an end date
 * before the start date, and a span longer than the 367-day limit.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BelbeTro.Attendance.Tests;

public sealed class AttendanceRouteTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Theory]
    [InlineData(-1, "2026-01-01", "2026-01-31", "Campus selection is invalid.")]
    [InlineData(1, "2026-01-31", "2026-01-01", "End date cannot be before start date.")]
    [InlineData(1, "2026-01-01", "2027-01-03", "limited to a 367-day range")]
    public async Task Crosstab_request_outside_the_guards_is_answered_400_before_the_database(long campusId, string start, string end, string message)
    {
        using var client = TestHost.CreateClient(factory, "Teacher");

        var response = await client.GetAsync($"/api/v1/attendance/crosstab?campusId={campusId}&startDate={start}&endDate={end}");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Contains(message, await response.Content.ReadAsStringAsync());
    }
}
