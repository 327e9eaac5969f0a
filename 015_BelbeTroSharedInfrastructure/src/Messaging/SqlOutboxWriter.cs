using System.Data;
using System.Text.Json;
using BelbeTro.Shared.Infrastructure.Time;
using Dapper;

namespace BelbeTro.Shared.Infrastructure.Messaging;

/// <summary>
/// Inserts a Pending row with no attempts. EventType is the event's class name (e.g.
/// NotificationRequestedEvent), the key handlers register under; the payload is the event as JSON.
/// </summary>
public sealed class SqlOutboxWriter(IClock clock) : IOutboxWriter
{
    private const string InsertSql = """
        INSERT INTO messaging.OutboxMessage (EventId, EventType, PayloadJson, OccurredOnUtc, Status, Attempts)
        VALUES (@EventId, @EventType, @PayloadJson, @OccurredOnUtc, N'Pending', 0);
        """;

    public Task WriteAsync<TEvent>(
        IDbConnection connection,
        IDbTransaction transaction,
        TEvent @event,
        CancellationToken cancellationToken)
        where TEvent : notnull
    {
        ArgumentNullException.ThrowIfNull(connection);
        ArgumentNullException.ThrowIfNull(@event);

        var eventType = @event.GetType();
        return connection.ExecuteAsync(new CommandDefinition(
            InsertSql,
            new
            {
                EventId = Guid.NewGuid(),
                EventType = eventType.Name,
                PayloadJson = JsonSerializer.Serialize(@event, eventType),
                OccurredOnUtc = clock.UtcNow,
            },
            transaction,
            cancellationToken: cancellationToken));
    }
}
