/*
 * Checks over an in-process test host that deleting through the student-admin route answers 400
 * for an unknown entity key, with the key named in the body, and 404 for a zero id.
 */
using System.Net;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BelbeTro.Students.Tests;

public sealed class StudentRoutesTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Student_admin_delete_checks_key_and_id_before_the_database()
    {
        using var client = TestHost.CreateClient(factory, "Admin");

        // 'staff' is not a supported entity key, so the refusal text is expected to name it back.
        var unknownKey = await client.DeleteAsync("/api/v1/student-admin/staff/5");
        var noId = await client.DeleteAsync("/api/v1/student-admin/parent/0");

        Assert.Equal(HttpStatusCode.BadRequest, unknownKey.StatusCode);
        Assert.Contains("Unsupported student-admin entity 'staff'", await unknownKey.Content.ReadAsStringAsync());
        Assert.Equal(HttpStatusCode.NotFound, noId.StatusCode);
    }
}
