/*
 * Positional records carrying a broadcast's schedule, status, review fields and recipient list,
 * each recipient's student and document details, and a request with a decision, optional comments
 * and row-version bytes.
 */
namespace BelbeTro.Communication.Contracts;

/// <summary>
/// Nullable document fields let a recipient exist without a linked source or file name.
/// </summary>
public sealed record BroadcastRecipientResponse(
    long BroadcastRecipientId,
    long StudentId,
    string StudentCode,
    string StudentName,
    string GradeName,
    string SectionName,
    string DocumentType,
    long? DocumentSourceId,
    string? DocumentFileName,
    string AttachmentStatus,
    string? ReviewComments);

/// <summary>
/// Record equality compares RowVersion and Recipients by reference, so equal contents in separate
/// instances compare unequal.
/// </summary>
public sealed record BroadcastResponse(
    long BroadcastId,
    string BroadcastType,
    string Subject,
    string MessageBody,
    string Channels,
    string DeliveryMode,
    DateTime? ScheduledAt,
    long? SourceRecordId,
    long? RecipientGroupId,
    string? RecipientGroupName,
    string Status,
    string? ReworkComments,
    DateTime CreatedAt,
    DateTime UpdatedAt,
    DateTime? SubmittedAt,
    string? CreatedBy,
    string? ReviewedBy,
    DateTime? ReviewedAt,
    byte[] RowVersion,
    IReadOnlyCollection<BroadcastRecipientResponse> Recipients);

public sealed record BroadcastDecisionRequest(string Decision, string? Comments, byte[] RowVersion);
