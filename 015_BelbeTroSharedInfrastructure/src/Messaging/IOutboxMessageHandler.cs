namespace BelbeTro.Shared.Infrastructure.Messaging;

/// <summary>
/// Handles outbox messages of one EventType (matched ignoring case). A handler that throws makes
/// the dispatcher retry the message.
/// </summary>
public interface IOutboxMessageHandler
{
    string EventType { get; }

    Task HandleAsync(OutboxMessageRow message, CancellationToken cancellationToken);
}
