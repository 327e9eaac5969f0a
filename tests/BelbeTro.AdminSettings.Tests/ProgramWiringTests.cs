/*
 * Sends voice-command text to the running server with a token from TestHost. Ordinary text must
 * get a 200 whose JSON reports understanding disabled and an empty action list. Whitespace-only
 * text must get a 400 carrying the VOICE_TEXT_REQUIRED code.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.AspNetCore.Mvc.Testing;

namespace BelbeTro.AdminSettings.Tests;

public sealed class ProgramWiringTests(WebApplicationFactory<Program> factory) : IClassFixture<WebApplicationFactory<Program>>
{
    [Fact]
    public async Task Voice_command_goes_to_the_fallback_interpreter_and_blank_text_is_rejected()
    {
        using var client = TestHost.CreateClient(factory, "Admin");

        var answered = await client.PostAsJsonAsync("/api/v1/voice-commands/interpret", new { text = "open fee collection" });
        var blank = await client.PostAsJsonAsync("/api/v1/voice-commands/interpret", new { text = "  " });

        Assert.Equal(HttpStatusCode.OK, answered.StatusCode);
        var body = await answered.Content.ReadAsStringAsync();
        Assert.Contains("\"understandingEnabled\":false", body);
        Assert.Contains("\"actions\":[]", body);
        Assert.Equal(HttpStatusCode.BadRequest, blank.StatusCode);
        Assert.Contains("VOICE_TEXT_REQUIRED", await blank.Content.ReadAsStringAsync());
    }
}
