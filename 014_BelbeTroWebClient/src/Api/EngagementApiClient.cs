/*
 * Bundles the noticeboard, broadcast, parent-engagement and homework calls of the shared client
 * behind one injected instance. Methods forward their arguments unchanged and return the shared
 * client's task. The one exception is the report snapshot, which is exposed under a shorter name
 * than the shared method it calls. Broadcast submit, decide and queue calls carry a row-version
 * byte array that the caller supplies and that this class forwards without reading.
 */
namespace BelbeTro.Web.Client.Api;

public sealed class EngagementApiClient
{
    private readonly BelbeTroApiClient _api;

    public EngagementApiClient(BelbeTroApiClient api) => _api = api;

    /// <summary>
    /// All three arguments are optional: take defaults to 10, and both flags default to false. All
    /// three are always forwarded.
    /// </summary>
    public Task<IReadOnlyCollection<NoticeboardPostResponse>> GetNoticesAsync(int take = 10, bool management = false, bool background = false) =>
        _api.GetNoticesAsync(take, management, background);

    /// <summary>
    /// background defaults to false here as well, and the result is a plain count.
    /// </summary>
    public Task<int> GetUnreadNoticeCountAsync(bool background = false) => _api.GetUnreadNoticeCountAsync(background);

    public Task<bool> MarkNoticeSeenAsync(long noticeId) => _api.MarkNoticeSeenAsync(noticeId);

    public Task<NoticeAudienceOptionsResponse> GetNoticeAudienceOptionsAsync() => _api.GetNoticeAudienceOptionsAsync();

    public Task<bool> CreateNoticeboardPostAsync(CreateNoticeboardPostRequest request) =>
        _api.CreateNoticeboardPostAsync(request);

    /// <summary>
    /// The name differs from the shared method: this calls GetCommunicationReportSnapshotAsync, so
    /// a search for the shorter name will not find the shared method.
    /// </summary>
    public Task<CommunicationReportSnapshotResponse> GetReportSnapshotAsync() =>
        _api.GetCommunicationReportSnapshotAsync();

    public Task<IReadOnlyCollection<BroadcastResponse>> GetBroadcastsAsync() => _api.GetBroadcastsAsync();
    public Task<BroadcastResponse> GetBroadcastAsync(long broadcastId) => _api.GetBroadcastAsync(broadcastId);

    /// <summary>
    /// broadcastId is nullable and passed as given. The tuple pairs a nullable response with a
    /// message.
    /// </summary>
    public Task<(BroadcastResponse? Response, string Message)> SaveBroadcastAsync(long? broadcastId, SaveBroadcastRequest request) =>
        _api.SaveBroadcastAsync(broadcastId, request);

    /// <summary>
    /// Submit, decide and queue each take the row version as an array and pass the same reference
    /// along. This class neither copies nor checks it.
    /// </summary>
    public Task<(BroadcastResponse? Response, string Message)> SubmitBroadcastAsync(long broadcastId, byte[] rowVersion) =>
        _api.SubmitBroadcastAsync(broadcastId, rowVersion);

    public Task<(BroadcastResponse? Response, string Message)> DecideBroadcastAsync(long broadcastId, string decision, string? comments, byte[] rowVersion) =>
        _api.DecideBroadcastAsync(broadcastId, decision, comments, rowVersion);

    /// <summary>
    /// Unlike the whole-broadcast decision, this per-recipient decision takes no row version, only
    /// the broadcast id, the recipient id, a decision string and optional comments.
    /// </summary>
    public Task<(BroadcastResponse? Response, string Message)> DecideBroadcastAttachmentAsync(long broadcastId, long recipientId, string decision, string? comments) =>
        _api.DecideBroadcastAttachmentAsync(broadcastId, recipientId, decision, comments);

    public Task<(BroadcastResponse? Response, string Message)> QueueBroadcastAsync(long broadcastId, byte[] rowVersion) =>
        _api.QueueBroadcastAsync(broadcastId, rowVersion);

    public Task<IReadOnlyCollection<BroadcastProviderConfigurationResponse>> GetBroadcastProviderConfigurationsAsync() =>
        _api.GetBroadcastProviderConfigurationsAsync();

    public Task<IReadOnlyCollection<RecipientGroupResponse>> GetRecipientGroupsAsync() => _api.GetRecipientGroupsAsync();

    public Task<ParentEngagementDashboardResponse> GetParentEngagementDashboardAsync() => _api.GetParentEngagementDashboardAsync();

    /// <summary>
    /// Sending reports its outcome as a success flag paired with a message, as does the WhatsApp
    /// queue call below.
    /// </summary>
    public Task<(bool Success, string Message)> SendParentEngagementMessageAsync(SendParentEngagementMessageRequest request) =>
        _api.SendParentEngagementMessageAsync(request);

    public Task<(bool Success, string Message)> QueueParentTeacherWhatsAppAsync(QueueParentTeacherWhatsAppRequest request) =>
        _api.QueueParentTeacherWhatsAppAsync(request);

    public Task<IReadOnlyCollection<HomeworkAssignmentResponse>> GetHomeworkAssignmentsAsync() => _api.GetHomeworkAssignmentsAsync();

    public Task<HomeworkAssignmentOptionsResponse> GetHomeworkAssignmentOptionsAsync() => _api.GetHomeworkAssignmentOptionsAsync();

    public Task<HomeworkAssignmentResponse> GetHomeworkAssignmentAsync(long homeworkId) => _api.GetHomeworkAssignmentAsync(homeworkId);
}
