/*
 * Declares the data-access contract behind both the engagement and leave features in a single
 * interface. Its signatures match those of IEngagementClient and ILeaveClient one for one, except
 * for the engagement client's module-status call, so a client implementation can pass each call
 * through with unchanged arguments. Every method is asynchronous, ends with a CancellationToken,
 * and receives its access scope from the caller as a user id and flags.
 */
using System.Data.Common;
using System.Security.Cryptography;
using BelbeTro.Communication.Application;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Infrastructure;
using Dapper;

namespace BelbeTro.Communication.Infrastructure;

/// <summary>
/// A signature change to any shared operation here is not carried to the client interfaces
/// automatically; each declaration and every implementation has to be updated separately.
/// </summary>
public interface ICommunicationRepository
{
    /// <summary>
    /// Notice reads keep management and canViewAll as separate flags and pass take through
    /// unchanged. The unread-count and mark-read calls share the userId and canViewAll pair.
    /// </summary>
    Task<IReadOnlyCollection<NoticeboardPostResponse>> GetNoticesAsync(long userId, bool canViewAll, bool management, int take, CancellationToken cancellationToken);
    Task<int> GetUnreadNoticeCountAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<bool> MarkNoticeReadAsync(long noticeId, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// GetLeaveTypesAsync and GetLeaveTypeSettingsAsync have identical parameters and the same
    /// response type, so only the method name tells a caller which set it gets.
    /// </summary>
    Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypesAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypeSettingsAsync(CancellationToken cancellationToken);
    Task<LeaveTypeResponse> SaveLeaveTypeAsync(long? leaveTypeId, SaveLeaveTypeRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Entitlements are listed by year alone, with no user argument, while saving one also takes
    /// the acting userId.
    /// </summary>
    Task<IReadOnlyCollection<StaffLeaveEntitlementResponse>> GetStaffLeaveEntitlementsAsync(int year, CancellationToken cancellationToken);
    Task<StaffLeaveEntitlementResponse> SaveStaffLeaveEntitlementAsync(SaveStaffLeaveEntitlementRequest request, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// userId is nullable here and in CreateLeaveRequestAsync, so both can receive calls without a
    /// known user; every other method requires it.
    /// </summary>
    Task<IReadOnlyCollection<LeaveRequestResponse>> GetLeaveRequestsAsync(int take, long? userId, bool canViewAll, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveBalanceResponse>> GetLeaveBalancesAsync(long userId, long? staffId, bool canViewAll, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveBalanceReportRowResponse>> GetLeaveBalanceReportAsync(string module, long userId, bool canViewAll, long? gradeLevelId, long? sectionId, string? search, long? targetId, int year, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveDocumentResponse>> GetLeaveDocumentsAsync(long leaveRequestId, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// Callers have to test this result for null, since it is the only nullable result in the
    /// interface.
    /// </summary>
    Task<LeaveDocumentContentResponse?> GetLeaveDocumentContentAsync(long leaveDocumentId, long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<LeaveHistoryResponse>> GetLeaveHistoryAsync(long leaveRequestId, long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<bool> DeleteLeaveRequestAsync(long leaveRequestId, CancellationToken cancellationToken);
    /// <summary>
    /// Leave decisions carry a LeaveReviewAccess value, while proxy responses carry only the user
    /// id.
    /// </summary>
    Task<LeaveDecisionResponse> DecideLeaveRequestAsync(long leaveRequestId, DecideLeaveRequestRequest request, long userId, LeaveReviewAccess access, CancellationToken cancellationToken);
    Task<LeaveDecisionResponse> RespondLeaveProxyAsync(long leaveRequestId, RespondLeaveProxyRequest request, long userId, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreatePublicMessageThreadAsync(CreatePublicMessageThreadRequest request, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreatePublicMessageReplyAsync(CreatePublicMessageReplyRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// The dashboard and parent-message calls scope by userId and canViewAll; the WhatsApp queue
    /// call takes userId without that flag.
    /// </summary>
    Task<ParentEngagementDashboardResponse> GetParentEngagementDashboardAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> SendParentEngagementMessageAsync(SendParentEngagementMessageRequest request, long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> QueueParentTeacherWhatsAppAsync(QueueParentTeacherWhatsAppRequest request, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Among the creation methods, only this one has a delegation flag, and it pairs that flag with
    /// a nullable userId.
    /// </summary>
    Task<CommunicationEntityCreatedResponse> CreateLeaveRequestAsync(CreateLeaveRequestRequest request, long? userId, bool canCreateForOthers, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreateMediaAssetAsync(CreateMediaAssetRequest request, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreateNoticeboardPostAsync(CreateNoticeboardPostRequest request, long userId, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreateGalleryItemAsync(CreateGalleryItemRequest request, CancellationToken cancellationToken);
    Task<CommunicationEntityCreatedResponse> CreateWebsiteSettingAsync(CreateWebsiteSettingRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// The report snapshot uses the same userId and canViewAll scoping as the broadcast list.
    /// </summary>
    Task<IReadOnlyCollection<BroadcastResponse>> GetBroadcastsAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<CommunicationReportSnapshotResponse> GetCommunicationReportSnapshotAsync(long userId, bool canViewAll, CancellationToken cancellationToken);
    Task<BroadcastResponse> GetBroadcastAsync(long broadcastId, long userId, bool canViewAll, CancellationToken cancellationToken);
    /// <summary>
    /// The save call and each broadcast lifecycle call after it return the whole BroadcastResponse.
    /// Submit, queue and cancel also require a rowVersion byte array alongside the broadcast id.
    /// </summary>
    Task<BroadcastResponse> SaveBroadcastAsync(long? broadcastId, SaveBroadcastRequest request, long userId, CancellationToken cancellationToken);
    Task<BroadcastResponse> SubmitBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken);
    Task<BroadcastResponse> DecideBroadcastAsync(long broadcastId, BroadcastDecisionRequest request, long userId, CancellationToken cancellationToken);
    Task<BroadcastResponse> DecideBroadcastAttachmentAsync(long broadcastId, long recipientId, AttachmentDecisionRequest request, long userId, CancellationToken cancellationToken);
    Task<BroadcastResponse> QueueBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken);
    Task<BroadcastResponse> CancelBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<BroadcastProviderConfigurationResponse>> GetBroadcastProviderConfigurationsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Provider configuration is keyed by a channel string, and the list call above takes no user
    /// or scope arguments.
    /// </summary>
    Task<BroadcastProviderConfigurationResponse> SaveBroadcastProviderConfigurationAsync(string channel, SaveBroadcastProviderConfigurationRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Group listing scopes by isSuperAdmin. Contact addition and member or group deletion receive
    /// no user id, so no caller identity reaches them through these signatures.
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
    /// Save and delete take canManageAll, distinct from canViewAll on the reads; a null homeworkId
    /// shares this save method with an existing one.
    /// </summary>
    Task<HomeworkAssignmentResponse> SaveHomeworkAssignmentAsync(long? homeworkId, SaveHomeworkAssignmentRequest request, long userId, bool canManageAll, CancellationToken cancellationToken);
    Task<bool> DeleteHomeworkAssignmentAsync(long homeworkId, long userId, bool canManageAll, CancellationToken cancellationToken);
}
