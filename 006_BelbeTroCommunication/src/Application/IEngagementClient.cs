/*
 * Declares the asynchronous contract for the communication module's engagement features: notices,
 * public messages, parent engagement, media and website content, broadcasts and their provider
 * settings, recipient groups and homework. Every method returns a Task and takes a
 * CancellationToken last. The caller supplies access scope as a user id plus flags such as
 * canViewAll or canManageAll, and no signature reads user context, so those values must be worked
 * out before each call.
 */
using BelbeTro.Communication.Contracts;

namespace BelbeTro.Communication.Application;

/// <summary>
/// GetModuleStatusAsync is the one member with no matching signature in ICommunicationRepository;
/// every other member could be handed to that repository with the same arguments.
/// </summary>
public interface IEngagementClient
{
    /// <summary>
    /// Takes no user or scope arguments, so this signature gives the status string no way to vary
    /// by caller.
    /// </summary>
    Task<string> GetModuleStatusAsync(CancellationToken cancellationToken);
    /// <summary>
    /// management is a flag separate from canViewAll, and take is a caller-chosen count; there is
    /// no offset argument, so paging cannot be expressed through this call.
    /// </summary>
    Task<IReadOnlyCollection<NoticeboardPostResponse>> GetNoticesAsync(long userId, bool canViewAll, bool management, int take, CancellationToken cancellationToken);
    Task<int> GetUnreadNoticeCountAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// The bool result is the only outcome this signature reports, so callers have to check it.
    /// </summary>
    Task<bool> MarkNoticeReadAsync(long noticeId, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// Neither public-message method takes a user id, so caller identity can reach them only
    /// through the request object.
    /// </summary>
    Task<CommunicationEntityCreatedResponse> CreatePublicMessageThreadAsync(CreatePublicMessageThreadRequest request, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreatePublicMessageReplyAsync(CreatePublicMessageReplyRequest request, CancellationToken cancellationToken);
    Task<ParentEngagementDashboardResponse> GetParentEngagementDashboardAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> SendParentEngagementMessageAsync(SendParentEngagementMessageRequest request, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// Unlike SendParentEngagementMessageAsync, this takes a user id but no canViewAll flag.
    /// </summary>
    Task<CommunicationEntityCreatedResponse> QueueParentTeacherWhatsAppAsync(QueueParentTeacherWhatsAppRequest request, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Media, gallery and website-setting creation receive no user id, while noticeboard posts do;
    /// all four return only the created-entity response.
    /// </summary>
    Task<CommunicationEntityCreatedResponse> CreateMediaAssetAsync(CreateMediaAssetRequest request, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreateNoticeboardPostAsync(CreateNoticeboardPostRequest request, long userId, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreateGalleryItemAsync(CreateGalleryItemRequest request, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreateWebsiteSettingAsync(CreateWebsiteSettingRequest request, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<BroadcastResponse>> GetBroadcastsAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<CommunicationReportSnapshotResponse> GetCommunicationReportSnapshotAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<BroadcastResponse> GetBroadcastAsync(long broadcastId, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// A null broadcastId and an existing one go through the same method, and this and each later
    /// broadcast operation return the full BroadcastResponse.
    /// </summary>
    Task<BroadcastResponse> SaveBroadcastAsync(long? broadcastId, SaveBroadcastRequest request, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Submit, queue and cancel each need a rowVersion byte array from the caller alongside the
    /// broadcast id.
    /// </summary>
    Task<BroadcastResponse> SubmitBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken);
    Task<BroadcastResponse> DecideBroadcastAsync(long broadcastId, BroadcastDecisionRequest request, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Attachment decisions are addressed per recipient within a broadcast, by the pair of
    /// broadcastId and recipientId.
    /// </summary>
    Task<BroadcastResponse> DecideBroadcastAttachmentAsync(long broadcastId, long recipientId, AttachmentDecisionRequest request, long userId, CancellationToken cancellationToken);
    Task<BroadcastResponse> QueueBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken);
    Task<BroadcastResponse> CancelBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<BroadcastProviderConfigurationResponse>> GetBroadcastProviderConfigurationsAsync(CancellationToken cancellationToken);
    Task<BroadcastProviderConfigurationResponse> SaveBroadcastProviderConfigurationAsync(string channel, SaveBroadcastProviderConfigurationRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Group listing is scoped by isSuperAdmin rather than canViewAll; adding contacts and deleting
    /// members or groups take no user id at all.
    /// </summary>
    Task<IReadOnlyCollection<RecipientGroupResponse>> GetRecipientGroupsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<RecipientGroupResponse> SaveRecipientGroupAsync(long? recipientGroupId, SaveRecipientGroupRequest request, long userId, CancellationToken cancellationToken);
    Task<RecipientGroupMemberResponse> AddRecipientGroupContactAsync(long recipientGroupId, AddRecipientGroupContactRequest request, CancellationToken cancellationToken);
    Task<bool> DeleteRecipientGroupMemberAsync(long recipientGroupId, long recipientGroupMemberId, CancellationToken cancellationToken);
    Task<bool> DeleteRecipientGroupAsync(long recipientGroupId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<HomeworkAssignmentResponse>> GetHomeworkAssignmentsAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<HomeworkAssignmentResponse> GetHomeworkAssignmentAsync(long homeworkId, long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<HomeworkAssignmentDocumentResponse> GetHomeworkAssignmentDocumentAsync(long homeworkId, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// Homework writes take canManageAll while reads take canViewAll, so callers compute both flags
    /// separately.
    /// </summary>
    Task<HomeworkAssignmentResponse> SaveHomeworkAssignmentAsync(long? homeworkId, SaveHomeworkAssignmentRequest request, long userId, bool canManageAll, CancellationToken cancellationToken);
    Task<bool> DeleteHomeworkAssignmentAsync(long homeworkId, long userId, bool canManageAll, CancellationToken cancellationToken);
}
