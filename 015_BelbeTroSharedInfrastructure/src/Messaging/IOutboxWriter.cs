using System.Data;

namespace BelbeTro.Shared.Infrastructure.Messaging;

/// <summary>
/// Writes an event to messaging.OutboxMessage on the caller's connection and inside the caller's
/// transaction, so the event is stored only if the transaction commits.
/// </summary>
public interface IOutboxWriter
{
    Task WriteAsync<TEvent>(
        IDbConnection connection,
        IDbTransaction transaction,
        TEvent @event,
        CancellationToken cancellationToken)
        where TEvent : notnull;
}
