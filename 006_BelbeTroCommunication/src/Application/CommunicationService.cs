/*
 * Validates requests for notices, leave, parent messages, broadcasts, recipient groups and
 * homework, then forwards them to the injected repository. Most methods only pass their arguments
 * through. The fourteen methods that validate do so before any repository call and throw
 * ArgumentException on the first failed rule, so rejected input never reaches the repository. The
 * repository and a static set of allowed file extensions are the only state. No call order is
 * enforced here: the broadcast steps (save, submit, decide, queue, cancel) and the leave decisions
 * each pass their own row version or identifiers through.
 */
using BelbeTro.Communication.Contracts;
using BelbeTro.Communication.Infrastructure;

namespace BelbeTro.Communication.Application;

/// <summary>
/// One set of methods serves all three interfaces, so a change to a shared method's signature or
/// behaviour reaches callers of each interface.
/// </summary>
public sealed class CommunicationService(ICommunicationRepository repository)
    : ICommunicationService, IEngagementClient, ILeaveClient
{
    /// <summary>
    /// Returns a fixed string without calling the repository, so the result does not depend on
    /// whether storage is reachable.
    /// </summary>
    public Task<string> GetModuleStatusAsync(CancellationToken cancellationToken) =>
        Task.FromResult("Communication module ready for SMS, email, push notifications, and public messages.");

    /// <summary>
    /// No argument is checked here: a zero or negative take and both flags reach the repository
    /// unchanged.
    /// </summary>
    public Task<IReadOnlyCollection<NoticeboardPostResponse>> GetNoticesAsync(
        long userId,
        bool canViewAll,
        bool management,
        int take,
        CancellationToken cancellationToken) =>
        repository.GetNoticesAsync(userId, canViewAll, management, take, cancellationToken);

    public Task<int> GetUnreadNoticeCountAsync(long userId, bool canViewAll, CancellationToken cancellationToken) =>
        repository.GetUnreadNoticeCountAsync(userId, canViewAll, cancellationToken);

    /// <summary>
    /// The repository's boolean result is returned unchanged.
    /// </summary>
    public Task<bool> MarkNoticeReadAsync(
        long noticeId,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.MarkNoticeReadAsync(noticeId, userId, canViewAll, cancellationToken);

    public Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypesAsync(CancellationToken cancellationToken) =>
        repository.GetLeaveTypesAsync(cancellationToken);

    public Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypeSettingsAsync(CancellationToken cancellationToken) =>
        repository.GetLeaveTypeSettingsAsync(cancellationToken);

    public Task<LeaveTypeResponse> SaveLeaveTypeAsync(
        long? leaveTypeId,
        SaveLeaveTypeRequest request,
        CancellationToken cancellationToken)
    {
        // Whitespace-only code or name is rejected. Values are not trimmed here, so padded text
        // goes to the repository as sent.
        if (string.IsNullOrWhiteSpace(request.LeaveTypeCode) || string.IsNullOrWhiteSpace(request.LeaveTypeName))
        {
            throw new ArgumentException("Leave type code and name are required.");
        }

        // Each leave type must name at least one audience. Both flags true is allowed.
        if (!request.AppliesToStudent && !request.AppliesToStaff)
        {
            throw new ArgumentException("A leave type must apply to students, staff, or both.");
        }

        // Entitlement is checked only when TracksBalance is true. For example, TracksBalance true
        // with a null entitlement throws, and an entitlement of 0 passes. A type that does not
        // track balance may carry any entitlement value through.
        if (request.TracksBalance && (request.AnnualEntitlementDays is null || request.AnnualEntitlementDays < 0))
        {
            throw new ArgumentException("Balance-tracked leave types require a non-negative annual entitlement.");
        }

        return repository.SaveLeaveTypeAsync(leaveTypeId, request, cancellationToken);
    }

    public Task<IReadOnlyCollection<StaffLeaveEntitlementResponse>> GetStaffLeaveEntitlementsAsync(
        int year,
        CancellationToken cancellationToken) =>
        repository.GetStaffLeaveEntitlementsAsync(year, cancellationToken);

    public Task<StaffLeaveEntitlementResponse> SaveStaffLeaveEntitlementAsync(
        SaveStaffLeaveEntitlementRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Both ends of the range are inclusive: 2000 and 2100 pass, while 1999 and 2101 throw.
        if (request.EntitlementYear is < 2000 or > 2100)
        {
            throw new ArgumentException("Entitlement year must be between 2000 and 2100.");
        }

        // Zero entitled days is accepted, and only negative values are rejected.
        if (request.EntitledDays < 0)
        {
            throw new ArgumentException("Entitled days cannot be negative.");
        }

        return repository.SaveStaffLeaveEntitlementAsync(request, userId, cancellationToken);
    }

    /// <summary>
    /// A null userId is forwarded as is. This layer applies no filtering.
    /// </summary>
    public Task<IReadOnlyCollection<LeaveRequestResponse>> GetLeaveRequestsAsync(
        int take,
        long? userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetLeaveRequestsAsync(take, userId, canViewAll, cancellationToken);

    public Task<IReadOnlyCollection<LeaveBalanceResponse>> GetLeaveBalancesAsync(
        long userId,
        long? staffId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetLeaveBalancesAsync(userId, staffId, canViewAll, cancellationToken);

    /// <summary>
    /// Neither module, search nor year is validated here, unlike the year range that
    /// SaveStaffLeaveEntitlementAsync enforces.
    /// </summary>
    public Task<IReadOnlyCollection<LeaveBalanceReportRowResponse>> GetLeaveBalanceReportAsync(
        string module,
        long userId,
        bool canViewAll,
        long? gradeLevelId,
        long? sectionId,
        string? search,
        long? targetId,
        int year,
        CancellationToken cancellationToken) =>
        repository.GetLeaveBalanceReportAsync(module, userId, canViewAll, gradeLevelId, sectionId, search, targetId, year, cancellationToken);

    public Task<IReadOnlyCollection<LeaveDocumentResponse>> GetLeaveDocumentsAsync(
        long leaveRequestId,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetLeaveDocumentsAsync(leaveRequestId, userId, canViewAll, cancellationToken);

    /// <summary>
    /// A null result from the repository comes back as is, so callers must handle a null document
    /// content.
    /// </summary>
    public Task<LeaveDocumentContentResponse?> GetLeaveDocumentContentAsync(
        long leaveDocumentId,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetLeaveDocumentContentAsync(leaveDocumentId, userId, canViewAll, cancellationToken);

    public Task<IReadOnlyCollection<LeaveHistoryResponse>> GetLeaveHistoryAsync(
        long leaveRequestId,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetLeaveHistoryAsync(leaveRequestId, userId, canViewAll, cancellationToken);

    /// <summary>
    /// This method takes no user or access flag and checks none before forwarding the delete.
    /// </summary>
    public Task<bool> DeleteLeaveRequestAsync(long leaveRequestId, CancellationToken cancellationToken) =>
        repository.DeleteLeaveRequestAsync(leaveRequestId, cancellationToken);

    public Task<CommunicationEntityCreatedResponse> CreatePublicMessageThreadAsync(
        CreatePublicMessageThreadRequest request,
        CancellationToken cancellationToken) =>
        repository.CreatePublicMessageThreadAsync(request, cancellationToken);

    public Task<CommunicationEntityCreatedResponse> CreatePublicMessageReplyAsync(
        CreatePublicMessageReplyRequest request,
        CancellationToken cancellationToken) =>
        repository.CreatePublicMessageReplyAsync(request, cancellationToken);

    public Task<ParentEngagementDashboardResponse> GetParentEngagementDashboardAsync(
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetParentEngagementDashboardAsync(userId, canViewAll, cancellationToken);

    public Task<CommunicationEntityCreatedResponse> SendParentEngagementMessageAsync(
        SendParentEngagementMessageRequest request,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken)
    {
        // Each of the three IDs must be positive. Zero counts as missing.
        if (request.StudentId <= 0 || request.SubjectId <= 0 || request.TeacherStaffId <= 0)
        {
            throw new ArgumentException("Student, subject, and teacher are required.");
        }

        if (string.IsNullOrWhiteSpace(request.MessageBody))
        {
            throw new ArgumentException("Message text is required.");
        }

        // Length is measured after trimming. For example, a body of 1,990 characters plus 15
        // trailing spaces passes as 1,990. The null check above guarantees that Trim runs on a
        // non-null string.
        if (request.MessageBody.Trim().Length > 2000)
        {
            throw new ArgumentException("Message text cannot exceed 2,000 characters.");
        }

        // The with-expression makes a copy holding the trimmed body, so the repository stores the
        // same text whose length was checked. The caller's request object is left unchanged.
        return repository.SendParentEngagementMessageAsync(
            request with { MessageBody = request.MessageBody.Trim() },
            userId,
            canViewAll,
            cancellationToken);
    }

    public Task<CommunicationEntityCreatedResponse> QueueParentTeacherWhatsAppAsync(
        QueueParentTeacherWhatsAppRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Only the three IDs are checked. No message text is validated for this queued WhatsApp
        // request.
        if (request.StudentId <= 0 || request.SubjectId <= 0 || request.TeacherStaffId <= 0)
        {
            throw new ArgumentException("Student, subject, and teacher are required.");
        }

        return repository.QueueParentTeacherWhatsAppAsync(request, userId, cancellationToken);
    }

    public Task<CommunicationEntityCreatedResponse> CreateLeaveRequestAsync(
        CreateLeaveRequestRequest request,
        long? userId,
        bool canCreateForOthers,
        CancellationToken cancellationToken)
    {
        // The trimmed value is used only for the checks below. The request forwarded at the end
        // still holds the original RequesterType text.
        var requesterType = request.RequesterType.Trim();
        // Matching ignores case, so "staff" and " Teacher " both pass.
        if (!new[] { "Parent", "Student", "Staff", "Teacher" }.Contains(requesterType, StringComparer.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Requester type must be Parent, Student, Staff, or Teacher.");
        }

        // Equal dates are allowed, so a single-day leave passes.
        if (request.FromDate > request.ToDate)
        {
            throw new ArgumentException("From date cannot be after To date.");
        }

        if (string.IsNullOrWhiteSpace(request.Reason))
        {
            throw new ArgumentException("A leave reason is required.");
        }

        // Evidence is optional. When present, a null or empty content array fails, as does content
        // over 5_242_880 bytes (5 × 1024 × 1024).
        if (request.Evidence is not null)
        {
            var content = request.Evidence.Content;
            if (content is null || content.Length is <= 0 or > 5_242_880)
            {
                throw new ArgumentException("Evidence must contain a file no larger than 5 MB.");
            }

            // Only the declared content type is compared, ignoring case. The bytes themselves are
            // not inspected.
            if (!new[] { "application/pdf", "image/jpeg", "image/png" }.Contains(
                    request.Evidence.ContentType,
                    StringComparer.OrdinalIgnoreCase))
            {
                throw new ArgumentException("Evidence must be a PDF, JPEG, or PNG file.");
            }
        }

        // Parent and Student requests are student-side. Staff and Teacher requests are staff-side.
        var studentRequester = requesterType.Equals("Parent", StringComparison.OrdinalIgnoreCase) ||
            requesterType.Equals("Student", StringComparison.OrdinalIgnoreCase);
        // Exactly one of StudentId or StaffId must be set, matching the side. For example, Parent
        // with StudentId 5 and no StaffId makes both comparisons false and passes. Staff with both
        // IDs set makes the first comparison true and throws the staff-side message.
        if (studentRequester != request.StudentId.HasValue || studentRequester == request.StaffId.HasValue)
        {
            throw new ArgumentException(studentRequester
                ? "Parent and Student requests require one student and no staff member."
                : "Staff and Teacher requests require one staff member and no student.");
        }

        // userId may be null. It is forwarded together with canCreateForOthers.
        return repository.CreateLeaveRequestAsync(request, userId, canCreateForOthers, cancellationToken);
    }

    public Task<LeaveDecisionResponse?> DecideLeaveRequestAsync(
        long leaveRequestId,
        DecideLeaveRequestRequest request,
        long userId,
        LeaveReviewAccess access,
        CancellationToken cancellationToken)
    {
        // Both the request ID and the reviewer ID must be positive.
        if (leaveRequestId <= 0 || userId <= 0)
        {
            throw new ArgumentException("A valid leave request and reviewer are required.");
        }

        // The trimmed decision is compared ignoring case. The forwarded request keeps its original
        // Decision text.
        var decision = request.Decision.Trim();
        if (!new[] { "Approve", "Reject", "Return" }.Contains(decision, StringComparer.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Decision must be Approve, Reject, or Return.");
        }

        // Reject and Return both need non-blank comments. Approve may omit them.
        if (!decision.Equals("Approve", StringComparison.OrdinalIgnoreCase) && string.IsNullOrWhiteSpace(request.Comments))
        {
            throw new ArgumentException("Comments are required when rejecting or returning a request.");
        }

        // The property pattern fails for a null array and for any length other than 8. The bytes
        // themselves are not checked.
        if (request.RowVersion is not { Length: 8 })
        {
            throw new ArgumentException("The leave request version is missing or invalid.");
        }

        return repository.DecideLeaveRequestAsync(leaveRequestId, request, userId, access, cancellationToken);
    }

    public Task<LeaveDecisionResponse?> RespondLeaveProxyAsync(
        long leaveRequestId,
        RespondLeaveProxyRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // One message covers all three checks. The row version uses the same 8-byte rule as
        // DecideLeaveRequestAsync.
        if (leaveRequestId <= 0 || userId <= 0 || request.RowVersion is not { Length: 8 })
        {
            throw new ArgumentException("A valid request, user, and row version are required.");
        }

        // Declining (Accept false) requires comments. Accepting does not.
        if (!request.Accept && string.IsNullOrWhiteSpace(request.Comments))
        {
            throw new ArgumentException("Comments are required when declining proxy coverage.");
        }

        return repository.RespondLeaveProxyAsync(leaveRequestId, request, userId, cancellationToken);
    }

    public Task<CommunicationEntityCreatedResponse> CreateMediaAssetAsync(
        CreateMediaAssetRequest request,
        CancellationToken cancellationToken) =>
        repository.CreateMediaAssetAsync(request, cancellationToken);

    public Task<CommunicationEntityCreatedResponse> CreateNoticeboardPostAsync(
        CreateNoticeboardPostRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Whitespace-only title or body is rejected.
        if (string.IsNullOrWhiteSpace(request.Title) || string.IsNullOrWhiteSpace(request.Body))
        {
            throw new ArgumentException("Notice title and message are required.");
        }

        // The order is checked only when both dates are present. Equal start and end dates pass.
        if (request.PublishStart is not null && request.PublishEnd is not null &&
            request.PublishStart.Value > request.PublishEnd.Value)
        {
            throw new ArgumentException("Publish end cannot be before publish start.");
        }

        // A recipient group excludes campus, grade and section. For example, group 3 with campus 1
        // throws.
        if (request.RecipientGroupId is not null &&
            (request.CampusId is not null || request.GradeLevelId is not null || request.SectionId is not null))
        {
            throw new ArgumentException("Choose either a recipient group or an academic scope, not both.");
        }

        // A section needs both campus and grade. A grade without a campus still passes, because
        // this rule applies only when SectionId is set.
        if (request.SectionId is not null && (request.CampusId is null || request.GradeLevelId is null))
        {
            throw new ArgumentException("Section notices require a campus and grade.");
        }

        return repository.CreateNoticeboardPostAsync(request, userId, cancellationToken);
    }

    public Task<CommunicationEntityCreatedResponse> CreateGalleryItemAsync(
        CreateGalleryItemRequest request,
        CancellationToken cancellationToken) =>
        repository.CreateGalleryItemAsync(request, cancellationToken);

    public Task<CommunicationEntityCreatedResponse> CreateWebsiteSettingAsync(
        CreateWebsiteSettingRequest request,
        CancellationToken cancellationToken) =>
        repository.CreateWebsiteSettingAsync(request, cancellationToken);

    public Task<IReadOnlyCollection<BroadcastResponse>> GetBroadcastsAsync(
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetBroadcastsAsync(userId, canViewAll, cancellationToken);

    public Task<CommunicationReportSnapshotResponse> GetCommunicationReportSnapshotAsync(
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetCommunicationReportSnapshotAsync(userId, canViewAll, cancellationToken);

    public Task<BroadcastResponse?> GetBroadcastAsync(
        long broadcastId,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken) =>
        repository.GetBroadcastAsync(broadcastId, userId, canViewAll, cancellationToken);

    /// <summary>
    /// No validation happens here. The nullable result is returned as is.
    /// </summary>
    public Task<BroadcastResponse?> SaveBroadcastAsync(
        long? broadcastId,
        SaveBroadcastRequest request,
        long userId,
        CancellationToken cancellationToken) =>
        repository.SaveBroadcastAsync(broadcastId, request, userId, cancellationToken);

    /// <summary>
    /// The rowVersion array is forwarded without a null or length check in this method.
    /// QueueBroadcastAsync and CancelBroadcastAsync do the same.
    /// </summary>
    public Task<BroadcastResponse?> SubmitBroadcastAsync(
        long broadcastId,
        byte[] rowVersion,
        long userId,
        CancellationToken cancellationToken) =>
        repository.SubmitBroadcastAsync(broadcastId, rowVersion, userId, cancellationToken);

    public Task<BroadcastResponse?> DecideBroadcastAsync(
        long broadcastId,
        BroadcastDecisionRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Decision is not trimmed here, so " Approve" fails. A null Decision also fails the
        // case-insensitive match and throws this message.
        if (!new[] { "Approve", "Reject" }.Contains(request.Decision, StringComparer.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Decision must be Approve or Reject.");
        }

        // Only a rejection requires comments, to guide rework.
        if (request.Decision.Equals("Reject", StringComparison.OrdinalIgnoreCase) &&
            string.IsNullOrWhiteSpace(request.Comments))
        {
            throw new ArgumentException("Rework comments are required when rejecting a broadcast.");
        }

        return repository.DecideBroadcastAsync(broadcastId, request, userId, cancellationToken);
    }

    public Task<BroadcastResponse?> DecideBroadcastAttachmentAsync(
        long broadcastId,
        long recipientId,
        AttachmentDecisionRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // The same decision and comment rules apply per recipient attachment. recipientId is not
        // validated here.
        if (!new[] { "Approve", "Reject" }.Contains(request.Decision, StringComparer.OrdinalIgnoreCase))
        {
            throw new ArgumentException("Decision must be Approve or Reject.");
        }

        if (request.Decision.Equals("Reject", StringComparison.OrdinalIgnoreCase) &&
            string.IsNullOrWhiteSpace(request.Comments))
        {
            throw new ArgumentException("Rework comments are required when rejecting an attachment.");
        }

        return repository.DecideBroadcastAttachmentAsync(broadcastId, recipientId, request, userId, cancellationToken);
    }

    public Task<BroadcastResponse?> QueueBroadcastAsync(
        long broadcastId,
        byte[] rowVersion,
        long userId,
        CancellationToken cancellationToken) =>
        repository.QueueBroadcastAsync(broadcastId, rowVersion, userId, cancellationToken);

    public Task<BroadcastResponse?> CancelBroadcastAsync(
        long broadcastId,
        byte[] rowVersion,
        long userId,
        CancellationToken cancellationToken) =>
        repository.CancelBroadcastAsync(broadcastId, rowVersion, userId, cancellationToken);

    public Task<IReadOnlyCollection<BroadcastProviderConfigurationResponse>> GetBroadcastProviderConfigurationsAsync(
        CancellationToken cancellationToken) =>
        repository.GetBroadcastProviderConfigurationsAsync(cancellationToken);

    public Task<BroadcastProviderConfigurationResponse?> SaveBroadcastProviderConfigurationAsync(
        string channel,
        SaveBroadcastProviderConfigurationRequest request,
        CancellationToken cancellationToken)
    {
        // The channel match is exact and case-sensitive, so "sms" is rejected, unlike the
        // case-insensitive checks elsewhere in this class.
        if (channel is not ("Email" or "WhatsApp" or "SMS"))
        {
            throw new ArgumentException("Channel must be Email, WhatsApp, or SMS.");
        }

        // The four fields are required only when the channel is enabled. A disabled configuration
        // can be saved with any of them blank.
        if (request.IsEnabled && (
            string.IsNullOrWhiteSpace(request.ProviderName) ||
            string.IsNullOrWhiteSpace(request.Endpoint) ||
            string.IsNullOrWhiteSpace(request.SenderIdentity) ||
            string.IsNullOrWhiteSpace(request.CredentialReference)))
        {
            throw new ArgumentException("Provider, endpoint, sender identity, and credential environment-variable reference are required when a channel is enabled.");
        }

        return repository.SaveBroadcastProviderConfigurationAsync(channel, request, cancellationToken);
    }

    /// <summary>
    /// The isSuperAdmin flag is forwarded unchanged. Nothing is checked here.
    /// </summary>
    public Task<IReadOnlyCollection<RecipientGroupResponse>> GetRecipientGroupsAsync(
        long userId, bool isSuperAdmin, CancellationToken cancellationToken) =>
        repository.GetRecipientGroupsAsync(userId, isSuperAdmin, cancellationToken);

    public Task<RecipientGroupResponse?> SaveRecipientGroupAsync(
        long? recipientGroupId,
        SaveRecipientGroupRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Both name and purpose must be non-blank.
        if (string.IsNullOrWhiteSpace(request.GroupName) || string.IsNullOrWhiteSpace(request.Purpose))
        {
            throw new ArgumentException("Group name and purpose are required.");
        }

        // An empty member list is rejected before any member is examined.
        if (request.Members.Count == 0)
        {
            throw new ArgumentException("Select at least one student, parent, teacher, or staff member.");
        }

        // Every member needs a positive ID and one of four exact, case-sensitive types. A single
        // bad entry rejects the whole request.
        if (request.Members.Any(member => member.MemberId <= 0 || member.MemberType
            is not ("Student" or "Parent" or "Teacher" or "Staff")))
        {
            throw new ArgumentException("Every group member must have a valid type and ID.");
        }

        return repository.SaveRecipientGroupAsync(recipientGroupId, request, userId, cancellationToken);
    }

    public Task<RecipientGroupMemberResponse?> AddRecipientGroupContactAsync(
        long recipientGroupId, AddRecipientGroupContactRequest request, CancellationToken cancellationToken)
    {
        // A name is always required, plus a phone or an email. For example, a name with only an
        // email passes. Formats are not validated.
        if (string.IsNullOrWhiteSpace(request.Name) || (string.IsNullOrWhiteSpace(request.Phone) &&
            string.IsNullOrWhiteSpace(request.Email)))
        {
            throw new ArgumentException(
                "Contact name and at least one phone number or email address are required.");
        }

        return repository.AddRecipientGroupContactAsync(recipientGroupId, request, cancellationToken);
    }

    /// <summary>
    /// The membership deletion is forwarded unchecked, and the repository's boolean is returned.
    /// </summary>
    public Task<bool> DeleteRecipientGroupMemberAsync(
        long recipientGroupId, long recipientGroupMemberId, CancellationToken cancellationToken) =>
        repository.DeleteRecipientGroupMemberAsync(recipientGroupId, recipientGroupMemberId, cancellationToken);

    public Task<bool> DeleteRecipientGroupAsync(long recipientGroupId, CancellationToken cancellationToken) =>
        repository.DeleteRecipientGroupAsync(recipientGroupId, cancellationToken);

    public Task<IReadOnlyCollection<HomeworkAssignmentResponse>> GetHomeworkAssignmentsAsync(
        long userId, bool canViewAll, CancellationToken cancellationToken) =>
        repository.GetHomeworkAssignmentsAsync(userId, canViewAll, cancellationToken);

    public Task<HomeworkAssignmentResponse?> GetHomeworkAssignmentAsync(
        long homeworkId, long userId, bool canViewAll, CancellationToken cancellationToken) =>
        repository.GetHomeworkAssignmentAsync(homeworkId, userId, canViewAll, cancellationToken);

    public Task<HomeworkAssignmentDocumentResponse?> GetHomeworkAssignmentDocumentAsync(
        long homeworkId, long userId, bool canViewAll, CancellationToken cancellationToken) =>
        repository.GetHomeworkAssignmentDocumentAsync(homeworkId, userId, canViewAll, cancellationToken);

    public Task<HomeworkAssignmentResponse?> SaveHomeworkAssignmentAsync(
        long? homeworkId,
        SaveHomeworkAssignmentRequest request,
        long userId,
        bool canManageAll,
        CancellationToken cancellationToken)
    {
        // All three scope IDs must be positive.
        if (request.AcademicYearId <= 0 || request.CampusId <= 0 || request.GradeLevelId <= 0)
        {
            throw new ArgumentException("Academic year, campus, and grade are required.");
        }

        if (string.IsNullOrWhiteSpace(request.Title))
        {
            throw new ArgumentException("Assignment title is required.");
        }

        // The file is optional. When present, null or empty content fails, as does content over
        // 10_485_760 bytes (10 × 1024 × 1024).
        if (request.File is not null)
        {
            var content = request.File.Content;
            if (content is null || content.Length is <= 0 or > 10_485_760)
            {
                throw new ArgumentException("The assignment document must be no larger than 10 MB.");
            }

            // The content type must be non-blank, but only the file name's extension is checked
            // against the allowed list.
            if (string.IsNullOrWhiteSpace(request.File.FileName) || string.IsNullOrWhiteSpace(request.File.ContentType))
            {
                throw new ArgumentException("The assignment document name and content type are required.");
            }

            // Path.GetExtension returns the last dot segment, including the dot. For example,
            // "report.PDF" gives ".PDF" and matches ignoring case, "archive.tar.gz" gives ".gz"
            // and fails, and a name without an extension gives an empty string and fails.
            if (!AllowedAssignmentExtensions.Contains(Path.GetExtension(request.File.FileName)))
            {
                throw new ArgumentException("Upload a PDF, Office document, image, ZIP, text, or CSV file.");
            }
        }

        return repository.SaveHomeworkAssignmentAsync(
            homeworkId, request, userId, canManageAll, cancellationToken);
    }

    /// <summary>
    /// The canManageAll flag is forwarded with the delete. Nothing is checked here.
    /// </summary>
    public Task<bool> DeleteHomeworkAssignmentAsync(
        long homeworkId, long userId, bool canManageAll, CancellationToken cancellationToken) =>
        repository.DeleteHomeworkAssignmentAsync(homeworkId, userId, canManageAll, cancellationToken);

    /// <summary>
    /// A static set shared by all instances and read only by SaveHomeworkAssignmentAsync. Its
    /// comparer makes extension matching ignore case.
    /// </summary>
    private static readonly HashSet<string> AllowedAssignmentExtensions = new(StringComparer.OrdinalIgnoreCase)
    {
        ".pdf", ".doc", ".docx", ".xls", ".xlsx", ".ppt", ".pptx",
        ".jpg", ".jpeg", ".png", ".gif", ".webp", ".zip", ".txt", ".csv"
    };
}
