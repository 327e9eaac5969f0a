/*
 * Writes one audit row per voice command and answers whether a user has reached an hourly command
 * limit. It counts that user's audit rows stamped within the last hour of database time.
 */
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.AdminSettings;

/// <summary>
/// Keeps one admin.VoiceCommandAudit row per command; the hourly limit counts the user's rows of the
/// last hour.
/// </summary>
public sealed class VoiceCommandAuditStore(IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), IVoiceCommandAuditStore
{
    /// <summary>
    /// CreatedAtUtc comes from the database clock, not the app server, so the rate check below
    /// compares against the same clock. Accepted is nullable and is stored as given.
    /// </summary>
    public Task WriteAsync(long userId, string route, string? formId, string language, string text, string? planJson, bool? accepted, CancellationToken cancellationToken)
        => ExecuteAsync("""
INSERT INTO admin.VoiceCommandAudit (UserID, Route, FormID, Language, CommandText, PlanJson, Accepted, CreatedAtUtc)
VALUES (@UserId, @Route, @FormId, @Language, @Text, @PlanJson, @Accepted, SYSUTCDATETIME());
""", new { UserId = userId, Route = route, FormId = formId, Language = language, Text = text, PlanJson = planJson, Accepted = accepted }, cancellationToken);

    /// <summary>
    /// The window slides: it covers the last 60 minutes of SYSUTCDATETIME, not a calendar hour.
    /// Every row counts, whatever its Accepted value. The result is true once the count reaches
    /// maxPerHour, so with a limit of 10 and 10 rows already written the user is limited. A limit
    /// of 0 limits every call.
    /// </summary>
    public async Task<bool> IsRateLimitedAsync(long userId, int maxPerHour, CancellationToken cancellationToken)
    {
        var count = await QuerySingleOrDefaultAsync<int>("""
SELECT COUNT(1) FROM admin.VoiceCommandAudit WHERE UserID = @UserId AND CreatedAtUtc >= DATEADD(HOUR, -1, SYSUTCDATETIME());
""", new { UserId = userId }, cancellationToken).ConfigureAwait(false);
        return count >= maxPerHour;
    }
}
