namespace BelbeTro.Shared.Infrastructure.Messaging;

/// <summary>
/// One pending row of messaging.OutboxMessage as the dispatcher reads it. PayloadJson is the event
/// serialized as JSON; Attempts counts the tries made so far.
/// </summary>
public sealed class OutboxMessageRow
{
    public long OutboxMessageId { get; init; }
    public Guid EventId { get; init; }
    public string EventType { get; init; } = string.Empty;
    public string PayloadJson { get; init; } = string.Empty;
    public DateTime OccurredOnUtc { get; init; }
    public int Attempts { get; init; }
}
