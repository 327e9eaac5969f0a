/*
 * Immutable positional records carry communication report rows and recipient group membership
 * data, with value equality and init-only properties from their constructor parameters. The
 * snapshot record groups five read-only row collections, one of them the conversation row shape
 * declared here.
 */
namespace BelbeTro.Communication.Contracts;

public sealed record CommunicationReportConversationRowResponse(
    long ActivityId,
    string ActivityType,
    string Channel,
    string Status,
    long? CampusId,
    string? CampusName,
    string Subject,
    string Participant,
    DateTime CreatedAt,
    DateTime? LastActivityAt,
    int MessageCount,
    int ResponseMinutes);

public sealed record CommunicationReportSnapshotResponse(
    IReadOnlyCollection<CommunicationReportBroadcastRowResponse> Broadcasts,
    IReadOnlyCollection<CommunicationReportDeliveryRowResponse> Deliveries,
    IReadOnlyCollection<CommunicationReportNoticeRowResponse> Notices,
    IReadOnlyCollection<CommunicationReportAudienceRowResponse> Audiences,
    IReadOnlyCollection<CommunicationReportConversationRowResponse> Conversations);

public sealed record RecipientGroupMemberRequest(
    string MemberType,
    long MemberId);

/// <summary>
/// MemberId is nullable here but required in the request record, so a response row may have no
/// linked member id.
/// </summary>
public sealed record RecipientGroupMemberResponse(
    long RecipientGroupMemberId,
    string MemberType,
    long? MemberId,
    string Name,
    string Detail,
    string Contact);

/// <summary>
/// Phone and Email are both nullable, so the record itself does not require either.
/// </summary>
public sealed record AddRecipientGroupContactRequest(
    string Name,
    string? Phone,
    string? Email);
