/*
 * Polls a SQL Server outbox table in the background and hands each pending message to every
 * handler registered for its event type. Each pass opens a fresh DI scope and connection, reads up
 * to 20 pending rows oldest first, and claims each row before handling it. A row then becomes
 * Processed, goes back to Pending for a retry, or becomes Failed once its attempts run out. Errors
 * in a pass are logged and the loop keeps polling until the host stops.
 */
using Dapper;
using BelbeTro.Shared.Infrastructure.Messaging;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace BelbeTro.Notifications;

public sealed class OutboxDispatcherWorker : BackgroundService
{
    /// <summary>
    /// Each pass creates its own scope from this factory, so the connection factory and handlers
    /// are resolved anew and disposed when the pass ends.
    /// </summary>
    private readonly IServiceScopeFactory _scopeFactory;
    private readonly ILogger<OutboxDispatcherWorker> _logger;

    /// <summary>
    /// The wait between passes is the same after a full batch, an empty one or a failed one.
    /// </summary>
    private static readonly TimeSpan PollInterval = TimeSpan.FromSeconds(5);

    public OutboxDispatcherWorker(IServiceScopeFactory scopeFactory, ILogger<OutboxDispatcherWorker> logger)
    {
        _scopeFactory = scopeFactory;
        _logger = logger;
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        _logger.LogInformation("Outbox dispatcher started.");
        while (!stoppingToken.IsCancellationRequested)
        {
            try
            {
                await DrainBatchAsync(stoppingToken).ConfigureAwait(false);
            }
            catch (Exception ex) when (ex is not OperationCanceledException)
            {
                _logger.LogError(ex, "Outbox dispatcher loop failed.");
            }

            try
            {
                // Stopping during the wait ends the loop at once instead of running one more pass.
                await Task.Delay(PollInterval, stoppingToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// Handles one batch on a single connection; rows are claimed and finished one at a time, in
    /// the order they were read.
    /// </summary>
    private async Task DrainBatchAsync(CancellationToken cancellationToken)
    {
        using var scope = _scopeFactory.CreateScope();
        var connectionFactory = scope.ServiceProvider.GetRequiredService<IBelbeTroDbConnectionFactory>();
        // Event types match case-insensitively, and one type can have several handlers.
        var handlers = scope.ServiceProvider.GetServices<IOutboxMessageHandler>()
            .GroupBy(h => h.EventType, StringComparer.OrdinalIgnoreCase)
            .ToDictionary(g => g.Key, g => g.ToArray(), StringComparer.OrdinalIgnoreCase);
        await using var connection = (SqlConnection)await connectionFactory.CreateOpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        // READPAST skips rows that other sessions hold locked, but the claiming update below is
        // what decides who handles a row.
        const string selectSql = """
SELECT TOP (20)
    OutboxMessageID AS OutboxMessageId,
    EventId,
    EventType,
    PayloadJson,
    OccurredOnUtc,
    Attempts
FROM messaging.OutboxMessage WITH (UPDLOCK, READPAST, ROWLOCK)
WHERE Status = N'Pending'
ORDER BY OccurredOnUtc, OutboxMessageID;
""";

        IReadOnlyList<OutboxMessageRow> rows;
        try
        {
            var queryResult = await connection.QueryAsync<OutboxMessageRow>(new CommandDefinition(selectSql, cancellationToken: cancellationToken)).ConfigureAwait(false);
            rows = queryResult.AsList();
        }
        catch (SqlException ex) when (ex.Number is 208 or 207)
        {
            _logger.LogWarning("messaging.OutboxMessage is missing. Apply Apply-Outbox-Messaging.sql to enable the outbox.");
            await Task.Delay(TimeSpan.FromMinutes(5), cancellationToken).ConfigureAwait(false);
            return;
        }

        foreach (var row in rows)
        {
            // Claims the row only while it is still Pending, and counts the try before any handler
            // runs, so a crash mid-handling still uses up an attempt. When no row was updated,
            // another worker has claimed it and the handlers are skipped.
            const string markProcessingSql = """
UPDATE messaging.OutboxMessage
SET Status = N'Processing', Attempts = Attempts + 1
WHERE OutboxMessageID = @OutboxMessageId AND Status = N'Pending';
""";
            var claimed = await connection.ExecuteAsync(new CommandDefinition(markProcessingSql, new { OutboxMessageId = row.OutboxMessageId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
            if (claimed == 0)
            {
                continue;
            }

            try
            {
                // A missing handler is treated like a handler failure, so it uses up attempts and
                // ends as Failed.
                if (!handlers.TryGetValue(row.EventType, out var eventHandlers) || eventHandlers.Length == 0)
                {
                    throw new InvalidOperationException($"No outbox handler registered for event type '{row.EventType}'.");
                }

                // Handlers run one after another; if one throws, later ones are skipped and
                // earlier ones run again on the retry.
                foreach (var handler in eventHandlers)
                {
                    await handler.HandleAsync(row, cancellationToken).ConfigureAwait(false);
                }

                const string markProcessedSql = """
UPDATE messaging.OutboxMessage
SET Status = N'Processed', ProcessedOnUtc = SYSUTCDATETIME(), LastError = NULL
WHERE OutboxMessageID = @OutboxMessageId;
""";
                await connection.ExecuteAsync(new CommandDefinition(markProcessedSql, new { OutboxMessageId = row.OutboxMessageId }, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Failed processing outbox event {EventId} ({EventType})", row.EventId, row.EventType);
                // Attempts was already raised by the claim, so the eighth failed try sets Attempts
                // to 8 and the row becomes Failed instead of Pending.
                const string failSql = """
UPDATE messaging.OutboxMessage
SET Status = CASE WHEN Attempts >= 8 THEN N'Failed' ELSE N'Pending' END,
    LastError = @LastError
WHERE OutboxMessageID = @OutboxMessageId;
""";
                await connection.ExecuteAsync(new CommandDefinition(failSql, new
                {
                    OutboxMessageId = row.OutboxMessageId,
                    LastError = ex.Message.Length > 1900 ? ex.Message[..1900] : ex.Message,
                }, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
        }
    }
}
