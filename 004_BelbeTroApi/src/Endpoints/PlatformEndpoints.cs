/*
 * Maps the service's platform-level routes: a root status response, a health probe, a database
 * readiness probe, an authorized and rate-limited voice-command interpretation route, and a system
 * information endpoint. The readiness route opens a connection through the injected factory, runs
 * a trivial query and turns any exception into a 503 response. The voice-command route validates
 * the instruction text, passes the request and the caller's user id to the injected interpreter,
 * and maps two exception types to 400 and 401 responses.
 */
using BelbeTro.Shared.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using BelbeTro.Shared.Infrastructure.Time;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Api.Endpoints;

public static class PlatformEndpoints
{
    public static IEndpointRouteBuilder MapPlatformEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        // The root route is mapped without apiRoutePrefix, so it answers at "/" whatever prefix is
        // configured, and it returns a plain anonymous object rather than an ApiEnvelope.
        app.MapGet("/", () => Results.Ok(new
        {
            service = "BelbeTros365.Api",
            status = "running",
            version = "v1"
        }));
        // Health never touches the database, so it only shows that the process is serving
        // requests; database availability is checked by the ready route below.
        app.MapGet(apiRoutePrefix + "/health", () =>
            Results.Ok(new ApiEnvelope<string>("healthy", "BelbeTros365 API is running.")));
        app.MapGet(apiRoutePrefix + "/ready", async ([Microsoft.AspNetCore.Mvc.FromServices] IBelbeTroDbConnectionFactory connectionFactory, CancellationToken cancellationToken) =>
        {
            try
            {
                // The await using declarations dispose the command and the connection even when
                // opening the connection or running the query throws. An exception here, including
                // a failed cast, is handled by the catch below.
                await using var connection = (SqlConnection)await connectionFactory.CreateOpenConnectionAsync(cancellationToken);
                await using var command = connection.CreateCommand();
                command.CommandText = "SELECT 1";
                // The scalar result is discarded; only a completed round trip matters, so any
                // failure to connect or execute surfaces as an exception.
                await command.ExecuteScalarAsync(cancellationToken);

                return Results.Ok(new ApiEnvelope<string>("ready", "Database connection is available."));
            }
            catch (Exception exception)
            {
                // Every exception type lands here and becomes a 503. The exception message is
                // returned as the envelope message, with false as the third argument, as on the
                // other error responses.
                return Results.Json(
                    new ApiEnvelope<string>("not_ready", exception.Message, false),
                    statusCode: StatusCodes.Status503ServiceUnavailable);
            }
        });
        // Authorization and the "voice-commands" rate-limiting policy are set on the group, so
        // every route mapped on voiceCommands inherits both.
        var voiceCommands = app.MapGroup(apiRoutePrefix + "/voice-commands")
            .RequireAuthorization()
            .RequireRateLimiting("voice-commands");
        voiceCommands.MapPost("/interpret", async (
            BelbeTro.AdminSettings.VoiceCommandInterpretRequestDto request,
            HttpContext context,
            [Microsoft.AspNetCore.Mvc.FromServices] BelbeTro.AdminSettings.IVoiceCommandInterpreter interpreter,
            CancellationToken cancellationToken) =>
        {
            try
            {
                // A null body or whitespace-only text is rejected with VOICE_TEXT_REQUIRED before
                // the interpreter is called.
                if (request is null || string.IsNullOrWhiteSpace(request.Text))
                {
                    return Results.BadRequest(new ApiEnvelope<object>(new { errorCode = "VOICE_TEXT_REQUIRED" }, "Instruction text is required.", false));
                }

                var response = await interpreter.InterpretAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<BelbeTro.AdminSettings.VoiceCommandInterpretResponseDto>(response, "Voice command interpreted."));
            }
            catch (InvalidOperationException exception)
            {
                // Only InvalidOperationException and UnauthorizedAccessException are caught; any
                // other exception from the interpreter propagates out of the handler.
                return Results.BadRequest(new ApiEnvelope<object>(new { errorCode = "VOICE_INTERPRET_FAILED" }, exception.Message, false));
            }
            catch (UnauthorizedAccessException)
            {
                // An UnauthorizedAccessException thrown anywhere in the try block, including while
                // the current user id is read, becomes a bare 401 with no envelope.
                return Results.Unauthorized();
            }
        });
        // The time comes from the injected IClock, not the system clock directly. The module list
        // is a fixed literal, so it does not change when modules are mapped or removed.
        app.MapGet(apiRoutePrefix + "/system/info", ([Microsoft.AspNetCore.Mvc.FromServices] IClock clock) => Results.Ok(new
        {
            application = "BelbeTros365 API",
            utcTime = clock.UtcNow,
            modules = new[]
            {
                "Admissions",
                "Students",
                "Attendance",
                "Finance",
                "Identity",
                "Inventory",
                "Reporting",
                "AdminSettings"
            }
        }));

        return app;
    }
}
