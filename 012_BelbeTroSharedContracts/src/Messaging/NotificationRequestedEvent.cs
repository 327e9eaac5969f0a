namespace BelbeTro.Shared.Contracts.Messaging;

/// <summary>
/// Asks the notifications worker to send one message. CcRecipients may be null; ReferenceId ties
/// the message to the record it is about (e.g. a lead).
/// </summary>
public sealed record NotificationRequestedEvent(
    string Channel,
    string Recipient,
    string? CcRecipients,
    string Subject,
    string Body,
    string Category,
    long? ReferenceId);
