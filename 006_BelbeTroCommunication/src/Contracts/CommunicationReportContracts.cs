/*
 * Immutable positional records holding report rows: one summarises a broadcast with recipient,
 * attachment-review and delivery counts, the other describes a single notification delivery.
 */
namespace BelbeTro.Communication.Contracts;

/// <summary>
/// The counts are non-nullable ints, while the group, campus, schedule and review fields are
/// nullable.
/// </summary>
public sealed record CommunicationReportBroadcastRowResponse(
    long BroadcastId,
    string BroadcastType,
    string Subject,
    string Channels,
    string DeliveryMode,
    DateTime? ScheduledAt,
    string Status,
    long? RecipientGroupId,
    string? RecipientGroupName,
    long? CampusId,
    string? CampusName,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    DateTime? SubmittedAt,
    DateTime? ReviewedAt,
    string CreatedBy,
    string? ReviewedBy,
    int RecipientCount,
    int PendingAttachments,
    int ApprovedAttachments,
    int RejectedAttachments,
    int QueuedDeliveries,
    int SentDeliveries,
    int FailedDeliveries);

/// <summary>
/// SentAt, ErrorMessage, source, recipient name and campus fields may each be null.
/// </summary>
public sealed record CommunicationReportDeliveryRowResponse(
    long NotificationId,
    string Channel,
    string Status,
    DateTime? ScheduledAt,
    DateTime? SentAt,
    string? ErrorMessage,
    string? SourceModule,
    long? SourceRecordId,
    string RecipientType,
    string? RecipientName,
    long? CampusId,
    string? CampusName);
