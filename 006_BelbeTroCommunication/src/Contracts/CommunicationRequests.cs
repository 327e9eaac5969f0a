/*
 * Immutable records that carry input for saving a broadcast and for creating a website setting;
 * neither record checks its values.
 */
namespace BelbeTro.Communication.Contracts;

/// <summary>
/// ScheduledAt, SourceRecordId and RecipientGroupId are nullable, so callers may leave them unset.
/// </summary>
public sealed record SaveBroadcastRequest(
    string BroadcastType,
    string Subject,
    string MessageBody,
    string Channels,
    string DeliveryMode,
    DateTime? ScheduledAt,
    long? SourceRecordId,
    long? RecipientGroupId,
    IReadOnlyCollection<long> StudentIds);

public sealed record CreateWebsiteSettingRequest(
    string SettingKey,
    string SettingValue,
    string SettingGroup,
    bool IsPublic);
