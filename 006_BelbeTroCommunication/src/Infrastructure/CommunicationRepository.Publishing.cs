/*
 * Writes new noticeboard posts, gallery items and website settings, and reads broadcasts and a
 * multi-part communication report from SQL Server through Dapper. Each public method opens its own
 * connection through the base repository and runs parameterised SQL. Inserts return the new key
 * through OUTPUT INSERTED and wrap it with an entity name. Reads take the caller's user id and a
 * can-view-all flag, which every query uses to limit rows to campuses the user has active access
 * to. Broadcast reads fetch header rows first and then hand each header to LoadBroadcastAsync to
 * build the full response.
 */
using Dapper;
using BelbeTro.Communication.Application;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Communication.Infrastructure;

/// <summary>Dapper/SQL Server implementation of the communication repository.</summary>
public sealed partial class CommunicationRepository : DapperRepository, ICommunicationRepository
{
    // -- Noticeboard --
    public async Task<CommunicationEntityCreatedResponse> CreateNoticeboardPostAsync(CreateNoticeboardPostRequest request, long userId, CancellationToken cancellationToken)
    {
        // The staff lookup and the insert share this connection but run as two separate commands
        // with no transaction around them.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        // ExecuteScalarAsync returns the first column of the first row, or null when the user has
        // no linked Staff row; that null is then passed as CreatedByStaffId.
        var staffId = await connection.ExecuteScalarAsync<long?>(new CommandDefinition("""
SELECT staff.StaffID FROM security.AppUser appUser
INNER JOIN core.Staff staff ON staff.PersonID=appUser.PersonID
WHERE appUser.UserID=@UserId;
""", new { UserId = userId }, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // If a recipient group id is given but does not match an active group, THROW ends the
        // batch before the INSERT. The caller then sees an exception from ExecuteScalarAsync with
        // error number 51140, and no row is written. A null group id skips the check entirely.
        const string sql = """
IF @RecipientGroupId IS NOT NULL AND NOT EXISTS (SELECT 1 FROM communication.RecipientGroup WHERE RecipientGroupID=@RecipientGroupId AND IsActive=1)
    THROW 51140,N'The selected recipient group is invalid or inactive.',1;
INSERT INTO content.NoticeboardPost (
    CampusID, GradeLevelID, SectionID, RecipientGroupID, Title, Body, PublishStart, PublishEnd,
    IsPinned, IsPublished, CreatedByStaffID, AssetID)
OUTPUT INSERTED.NoticeID
VALUES (
    @CampusId, @GradeLevelId, @SectionId, @RecipientGroupId, @Title, @Body, @PublishStart, @PublishEnd,
    @IsPinned, @IsPublished, @CreatedByStaffId, @AssetId);
""";
        // Title and Body must be non-null because Trim is called on them. The other fields are
        // passed as they stand, and the OUTPUT clause makes the new NoticeID the scalar result.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            request.CampusId, request.GradeLevelId, request.SectionId, request.RecipientGroupId,
            Title = request.Title.Trim(), Body = request.Body.Trim(), request.PublishStart, request.PublishEnd,
            request.IsPinned, request.IsPublished, CreatedByStaffId = staffId,
            request.AssetId
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The second argument names the entity type and differs for each create method.
        return new CommunicationEntityCreatedResponse(id, "NoticeboardPost");
    }

    // -- Gallery --
    public async Task<CommunicationEntityCreatedResponse> CreateGalleryItemAsync(CreateGalleryItemRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Only Title is trimmed here. Description is stored exactly as given.
        const string sql = """
INSERT INTO content.GalleryItem (
    CampusID, Title, Description, AssetID, SortOrder, IsPublished)
OUTPUT INSERTED.GalleryItemID
VALUES (
    @CampusId, @Title, @Description, @AssetId, @SortOrder, @IsPublished);
""";
        // A null Title throws before any SQL runs, because Trim is called on it.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            request.CampusId, Title = request.Title.Trim(), request.Description, request.AssetId,
            request.SortOrder, request.IsPublished
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new CommunicationEntityCreatedResponse(id, "GalleryItem");
    }

    // -- Website Settings --
    public async Task<CommunicationEntityCreatedResponse> CreateWebsiteSettingAsync(CreateWebsiteSettingRequest request, CancellationToken cancellationToken)
    {
        // The setting key is trimmed so that a key with surrounding spaces is stored the same as
        // without them. SettingValue is kept verbatim.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        const string sql = """
INSERT INTO content.WebsiteSetting (
    SettingKey, SettingValue, SettingGroup, IsPublic)
OUTPUT INSERTED.SettingID
VALUES (
    @SettingKey, @SettingValue, @SettingGroup, @IsPublic);
""";
        // OUTPUT INSERTED.SettingID makes the new id the single scalar that ExecuteScalarAsync
        // reads.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            SettingKey = request.SettingKey.Trim(), request.SettingValue,
            request.SettingGroup, request.IsPublic
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The id and the entity name "WebsiteSetting" are returned together in the response.
        return new CommunicationEntityCreatedResponse(id, "WebsiteSetting");
    }

    /// <summary>
    /// Five SELECTs run in one batch, in this order: broadcasts, deliveries, notices, audiences and
    /// conversations. GetCommunicationReportSnapshotAsync reads them in that same order, so
    /// reordering or inserting a SELECT here breaks the mapping. In the broadcast set, ISNULL turns
    /// the NULL that SUM gives over no rows into 0. A groupless broadcast is visible to its
    /// creator, or to a user with campus access where any recipient student is enrolled. Delivered
    /// counts include Sent, Posted and Delivered. In the delivery set, a row whose scope campus is
    /// NULL can never match an access row, so only CanViewAll users see it.
    /// </summary>
    private const string ReportSnapshotSql = """
SELECT broadcast.BroadcastID AS BroadcastId,broadcast.BroadcastType,broadcast.Subject,broadcast.Channels,broadcast.DeliveryMode,broadcast.ScheduledAt,broadcast.Status,
       broadcast.RecipientGroupID AS RecipientGroupId,recipientGroup.GroupName AS RecipientGroupName,recipientGroup.CampusID AS CampusId,campus.CampusName,
       broadcast.CreatedAt,broadcast.UpdatedAt,broadcast.SubmittedAt,broadcast.ReviewedAt,creator.Username AS CreatedBy,reviewer.Username AS ReviewedBy,
       ISNULL(recipientTotals.RecipientCount,0) AS RecipientCount,ISNULL(recipientTotals.PendingAttachments,0) AS PendingAttachments,
       ISNULL(recipientTotals.ApprovedAttachments,0) AS ApprovedAttachments,ISNULL(recipientTotals.RejectedAttachments,0) AS RejectedAttachments,
       ISNULL(deliveryTotals.QueuedDeliveries,0) AS QueuedDeliveries,ISNULL(deliveryTotals.SentDeliveries,0) AS SentDeliveries,ISNULL(deliveryTotals.FailedDeliveries,0) AS FailedDeliveries
FROM communication.Broadcast broadcast
INNER JOIN security.AppUser creator ON creator.UserID=broadcast.CreatedByUserID
LEFT JOIN security.AppUser reviewer ON reviewer.UserID=broadcast.ReviewedByUserID
LEFT JOIN communication.RecipientGroup recipientGroup ON recipientGroup.RecipientGroupID=broadcast.RecipientGroupID
LEFT JOIN core.Campus campus ON campus.CampusID=recipientGroup.CampusID
OUTER APPLY (SELECT COUNT(*) RecipientCount,SUM(CASE WHEN recipient.AttachmentStatus=N'Pending' THEN 1 ELSE 0 END) PendingAttachments,SUM(CASE WHEN recipient.AttachmentStatus=N'Approved' THEN 1 ELSE 0 END) ApprovedAttachments,SUM(CASE WHEN recipient.AttachmentStatus=N'Rejected' THEN 1 ELSE 0 END) RejectedAttachments FROM communication.BroadcastRecipient recipient WHERE recipient.BroadcastID=broadcast.BroadcastID) recipientTotals
OUTER APPLY (SELECT COUNT(*) QueuedDeliveries,SUM(CASE WHEN queue.Status IN(N'Sent',N'Posted',N'Delivered') THEN 1 ELSE 0 END) SentDeliveries,SUM(CASE WHEN queue.Status=N'Failed' THEN 1 ELSE 0 END) FailedDeliveries FROM communication.NotificationQueue queue WHERE queue.SourceModule=N'Communication.Broadcast' AND queue.SourceRecordID=broadcast.BroadcastID) deliveryTotals
WHERE @CanViewAll=1
    OR (recipientGroup.CampusID IS NOT NULL AND EXISTS(SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=recipientGroup.CampusID AND access.IsActive=1))
    OR (recipientGroup.CampusID IS NULL AND (broadcast.CreatedByUserID=@UserId OR EXISTS(SELECT 1 FROM communication.BroadcastRecipient recipient INNER JOIN core.StudentEnrollment enrollment ON enrollment.StudentID=recipient.StudentID INNER JOIN security.UserCampusAccess access ON access.CampusID=enrollment.CampusID AND access.UserID=@UserId AND access.IsActive=1 WHERE recipient.BroadcastID=broadcast.BroadcastID)))
ORDER BY broadcast.UpdatedAt DESC,broadcast.BroadcastID DESC;

SELECT queue.NotificationID,queue.Channel,queue.Status,queue.ScheduledAt,queue.SentAt,queue.ErrorMessage,queue.SourceModule,queue.SourceRecordID,
       CASE WHEN queue.StudentID IS NOT NULL THEN N'Student' WHEN queue.ParentID IS NOT NULL THEN N'Parent' WHEN queue.StaffID IS NOT NULL THEN N'Staff' ELSE N'Person' END AS RecipientType,
       COALESCE(NULLIF(LTRIM(RTRIM(CONCAT(studentPerson.FirstName,N' ',studentPerson.LastName))),N''),NULLIF(LTRIM(RTRIM(CONCAT(parentPerson.FirstName,N' ',parentPerson.LastName))),N''),NULLIF(LTRIM(RTRIM(CONCAT(staffPerson.FirstName,N' ',staffPerson.LastName))),N''),NULLIF(LTRIM(RTRIM(CONCAT(recipientPerson.FirstName,N' ',recipientPerson.LastName))),N''),N'Unresolved recipient') AS RecipientName,
       scope.CampusID AS CampusId,campus.CampusName
FROM communication.NotificationQueue queue
LEFT JOIN core.Student student ON student.StudentID=queue.StudentID LEFT JOIN core.Person studentPerson ON studentPerson.PersonID=student.PersonID
LEFT JOIN core.Parent parent ON parent.ParentID=queue.ParentID LEFT JOIN core.Person parentPerson ON parentPerson.PersonID=parent.PersonID
LEFT JOIN core.Staff staff ON staff.StaffID=queue.StaffID LEFT JOIN core.Person staffPerson ON staffPerson.PersonID=staff.PersonID
LEFT JOIN core.Person recipientPerson ON recipientPerson.PersonID=queue.RecipientPersonID
OUTER APPLY (SELECT TOP(1) candidate.CampusID FROM (SELECT enrollment.CampusID FROM core.StudentEnrollment enrollment WHERE enrollment.StudentID=queue.StudentID UNION ALL SELECT staffScope.CampusID FROM core.Staff staffScope WHERE staffScope.StaffID=queue.StaffID UNION ALL SELECT enrollment.CampusID FROM core.ParentStudent parentStudent INNER JOIN core.StudentEnrollment enrollment ON enrollment.StudentID=parentStudent.StudentID WHERE parentStudent.ParentID=queue.ParentID AND parentStudent.IsActive=1) candidate) scope
LEFT JOIN core.Campus campus ON campus.CampusID=scope.CampusID
WHERE @CanViewAll=1 OR EXISTS(SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=scope.CampusID AND access.IsActive=1)
ORDER BY COALESCE(queue.SentAt,queue.ScheduledAt) DESC,queue.NotificationID DESC;

SELECT notice.NoticeID,notice.Title,notice.CampusID AS CampusId,campus.CampusName,
       CASE WHEN recipientGroup.GroupName IS NOT NULL THEN recipientGroup.GroupName WHEN section.SectionName IS NOT NULL THEN CONCAT(grade.GradeName,N' / ',section.SectionName) WHEN grade.GradeName IS NOT NULL THEN grade.GradeName WHEN notice.CampusID IS NOT NULL THEN campus.CampusName ELSE N'Whole school' END AS Audience,
       notice.PublishStart,notice.PublishEnd,notice.IsPinned,notice.IsPublished,COUNT(DISTINCT viewed.UserID) AS ViewCount
FROM content.NoticeboardPost notice
LEFT JOIN core.Campus campus ON campus.CampusID=notice.CampusID LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID=notice.GradeLevelID LEFT JOIN core.Section section ON section.SectionID=notice.SectionID LEFT JOIN communication.RecipientGroup recipientGroup ON recipientGroup.RecipientGroupID=notice.RecipientGroupID LEFT JOIN content.NoticeboardPostView viewed ON viewed.NoticeID=notice.NoticeID
WHERE @CanViewAll=1 OR notice.CampusID IS NULL OR EXISTS(SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=notice.CampusID AND access.IsActive=1)
GROUP BY notice.NoticeID,notice.Title,notice.CampusID,campus.CampusName,recipientGroup.GroupName,grade.GradeName,section.SectionName,notice.PublishStart,notice.PublishEnd,notice.IsPinned,notice.IsPublished
ORDER BY notice.PublishStart DESC,notice.NoticeID DESC;

SELECT recipientGroup.RecipientGroupID,recipientGroup.GroupName,recipientGroup.Purpose,recipientGroup.CampusID AS CampusId,campus.CampusName,grade.GradeName,section.SectionName,recipientGroup.IsActive,recipientGroup.CreatedAt,recipientGroup.UpdatedAt,
    COUNT(member.RecipientGroupMemberID) AS MemberCount,SUM(CASE WHEN member.MemberType=N'Student' THEN 1 ELSE 0 END) AS StudentCount,SUM(CASE WHEN member.MemberType=N'Parent' THEN 1 ELSE 0 END) AS ParentCount,SUM(CASE WHEN member.MemberType IN(N'Teacher',N'Staff') THEN 1 ELSE 0 END) AS StaffCount,SUM(CASE WHEN member.MemberType=N'Contact' THEN 1 ELSE 0 END) AS ContactCount,
    SUM(CASE WHEN member.MemberType=N'Student' AND (NULLIF(studentMemberPerson.PrimaryPhone,N'') IS NOT NULL OR NULLIF(studentMemberPerson.Email,N'') IS NOT NULL) THEN 1 WHEN member.MemberType=N'Parent' AND (NULLIF(parentMemberPerson.PrimaryPhone,N'') IS NOT NULL OR NULLIF(parentMemberPerson.Email,N'') IS NOT NULL) THEN 1 WHEN member.MemberType IN(N'Teacher',N'Staff') AND (NULLIF(staffMemberPerson.PrimaryPhone,N'') IS NOT NULL OR NULLIF(staffMemberPerson.Email,N'') IS NOT NULL) THEN 1 WHEN member.MemberType=N'Contact' AND (NULLIF(member.Phone,N'') IS NOT NULL OR NULLIF(member.Email,N'') IS NOT NULL) THEN 1 ELSE 0 END) AS ContactableCount
FROM communication.RecipientGroup recipientGroup
LEFT JOIN core.Campus campus ON campus.CampusID=recipientGroup.CampusID LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID=recipientGroup.GradeLevelID LEFT JOIN core.Section section ON section.SectionID=recipientGroup.SectionID LEFT JOIN communication.RecipientGroupMember member ON member.RecipientGroupID=recipientGroup.RecipientGroupID
LEFT JOIN core.Student studentMember ON studentMember.StudentID=member.StudentID LEFT JOIN core.Person studentMemberPerson ON studentMemberPerson.PersonID=studentMember.PersonID
LEFT JOIN core.Parent parentMember ON parentMember.ParentID=member.ParentID LEFT JOIN core.Person parentMemberPerson ON parentMemberPerson.PersonID=parentMember.PersonID
LEFT JOIN core.Staff staffMember ON staffMember.StaffID=member.StaffID LEFT JOIN core.Person staffMemberPerson ON staffMemberPerson.PersonID=staffMember.PersonID
WHERE @CanViewAll=1 OR recipientGroup.CampusID IS NULL OR EXISTS(SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=recipientGroup.CampusID AND access.IsActive=1)
GROUP BY recipientGroup.RecipientGroupID,recipientGroup.GroupName,recipientGroup.Purpose,recipientGroup.CampusID,campus.CampusName,grade.GradeName,section.SectionName,recipientGroup.IsActive,recipientGroup.CreatedAt,recipientGroup.UpdatedAt
ORDER BY recipientGroup.GroupName;

SELECT thread.ThreadID AS ActivityId,N'Parent-teacher' AS ActivityType,thread.Channel,N'Active' AS Status,enrollment.CampusID AS CampusId,campus.CampusName,subject.SubjectName AS Subject,
       LTRIM(RTRIM(CONCAT(parentPerson.FirstName,N' ',parentPerson.LastName,N' / ',studentPerson.FirstName,N' ',studentPerson.LastName))) AS Participant,thread.CreatedAt,thread.LastMessageAt AS LastActivityAt,COUNT(message.MessageID) AS MessageCount,
       DATEDIFF(MINUTE,thread.CreatedAt,MIN(message.SentAt)) AS ResponseMinutes
FROM communication.ParentTeacherThread thread
INNER JOIN core.Parent parent ON parent.ParentID=thread.ParentID INNER JOIN core.Person parentPerson ON parentPerson.PersonID=parent.PersonID INNER JOIN core.Student student ON student.StudentID=thread.StudentID INNER JOIN core.Person studentPerson ON studentPerson.PersonID=student.PersonID INNER JOIN academic.Subject subject ON subject.SubjectID=thread.SubjectID
OUTER APPLY (SELECT TOP(1) studentEnrollment.CampusID FROM core.StudentEnrollment studentEnrollment WHERE studentEnrollment.StudentID=thread.StudentID ORDER BY studentEnrollment.EnrollmentID DESC) enrollment
LEFT JOIN core.Campus campus ON campus.CampusID=enrollment.CampusID LEFT JOIN communication.ParentTeacherMessage message ON message.ThreadID=thread.ThreadID
WHERE @CanViewAll=1 OR EXISTS(SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=enrollment.CampusID AND access.IsActive=1)
GROUP BY thread.ThreadID,thread.Channel,enrollment.CampusID,campus.CampusName,subject.SubjectName,parentPerson.FirstName,parentPerson.LastName,studentPerson.FirstName,studentPerson.LastName,thread.CreatedAt,thread.LastMessageAt
UNION ALL
SELECT thread.ThreadID,N'Public inquiry',N'Portal',thread.Status,NULL,NULL,thread.Subject,thread.SenderName,thread.CreatedAt,thread.LastReplyAt,COUNT(reply.ReplyID),DATEDIFF(MINUTE,thread.CreatedAt,MIN(reply.RepliedAt))
FROM communication.PublicMessageThread thread LEFT JOIN communication.PublicMessageReply reply ON reply.ThreadID=thread.ThreadID
WHERE @CanViewAll=1
GROUP BY thread.ThreadID,thread.Status,thread.Subject,thread.SenderName,thread.CreatedAt,thread.LastReplyAt
ORDER BY LastActivityAt DESC,ActivityId DESC;
""";

    // -- Reports --
    public async Task<CommunicationReportSnapshotResponse> GetCommunicationReportSnapshotAsync(long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        // The connection is disposed when the method returns, which happens after all five grids
        // have been read.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Both parameters are shared by all five SELECTs. The whole report comes back in one round
        // trip as a forward-only set of grids.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition(ReportSnapshotSql, new { UserId = userId, CanViewAll = canViewAll }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Each ReadAsync consumes the next result set. ToArray materialises it before the
        // following read moves the reader on.
        var broadcastRows = (await grid.ReadAsync<CommunicationReportBroadcastRowResponse>()).ToArray();
        var deliveryRows = (await grid.ReadAsync<CommunicationReportDeliveryRowResponse>()).ToArray();
        // Audience text in the notice set follows a fixed precedence: recipient group name, then
        // grade and section, then grade alone, then campus, then Whole school. For example, with
        // no group, grade Grade 5 and section A, it gives "Grade 5 / A". Notices without a campus
        // are visible to every user.
        var noticeRows = (await grid.ReadAsync<CommunicationReportNoticeRowResponse>()).ToArray();
        // Group counts come from a LEFT JOIN, so a group with no members gets one joined row with
        // a null member, and every count is 0. Teacher and Staff members both add to StaffCount.
        // ContactableCount counts members with a non-empty phone or email.
        var audienceRows = (await grid.ReadAsync<CommunicationReportAudienceRowResponse>()).ToArray();
        // Parent-teacher threads take the campus of the enrollment with the highest EnrollmentID.
        // Public inquiries appear only with CanViewAll. ResponseMinutes is the time from thread
        // creation to the earliest message: a thread created at 09:00 whose first message is at
        // 09:45 gives 45, and a thread with no messages gives NULL. The UNION ALL takes its column
        // names from the first branch, which is why the ORDER BY can use LastActivityAt.
        var conversationRows = (await grid.ReadAsync<CommunicationReportConversationRowResponse>()).ToArray();
        // The five arrays are passed in the order they were read.
        return new CommunicationReportSnapshotResponse(broadcastRows, deliveryRows, noticeRows, audienceRows, conversationRows);
    }

    /// <summary>
    /// Visibility here is narrower than in the list query: without CanViewAll, only the creator can
    /// fetch a broadcast, and campus access does not count.
    /// </summary>
    public async Task<BroadcastResponse?> GetBroadcastAsync(long broadcastId, long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<BroadcastHeader>("""
SELECT broadcast.BroadcastID AS BroadcastId,BroadcastType,Subject,MessageBody,Channels,DeliveryMode,ScheduledAt,SourceRecordID AS SourceRecordId,broadcast.RecipientGroupID AS RecipientGroupId,recipientGroup.GroupName AS RecipientGroupName,
    broadcast.Status,broadcast.ReworkComments,broadcast.CreatedAt,broadcast.UpdatedAt,broadcast.SubmittedAt,creator.Username AS CreatedBy,reviewer.Username AS ReviewedBy,broadcast.ReviewedAt,broadcast.RowVersion
FROM communication.Broadcast broadcast
INNER JOIN security.AppUser creator ON creator.UserID=broadcast.CreatedByUserID
LEFT JOIN security.AppUser reviewer ON reviewer.UserID=broadcast.ReviewedByUserID
LEFT JOIN communication.RecipientGroup recipientGroup ON recipientGroup.RecipientGroupID=broadcast.RecipientGroupID
WHERE broadcast.BroadcastID=@BroadcastId AND (@CanViewAll=1 OR broadcast.CreatedByUserID=@UserId);
""", new { BroadcastId = broadcastId, UserId = userId, CanViewAll = canViewAll }, cancellationToken).ConfigureAwait(false);
        // Null results when the id does not exist or the user may not see it. SingleOrDefault
        // throws if the query ever returns more than one row.
        var header = rows.SingleOrDefault();
        // The header, including RowVersion, is passed to LoadBroadcastAsync, which builds the full
        // response.
        return header is null ? null : await LoadBroadcastAsync(header, cancellationToken).ConfigureAwait(false);
    }
    public async Task<IReadOnlyCollection<BroadcastResponse>> GetBroadcastsAsync(long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        // Campus access here requires an active UserCampusAccess row, as the report query also
        // does. Results list Rework first, then Draft, Submitted, Approved and Queued, then
        // every other status, newest within each status.
        var headers = (await QueryAsync<BroadcastHeader>("""
SELECT broadcast.BroadcastID AS BroadcastId,BroadcastType,Subject,MessageBody,Channels,DeliveryMode,ScheduledAt,SourceRecordID AS SourceRecordId,broadcast.RecipientGroupID AS RecipientGroupId,recipientGroup.GroupName AS RecipientGroupName,
    broadcast.Status,broadcast.ReworkComments,broadcast.CreatedAt,broadcast.UpdatedAt,broadcast.SubmittedAt,creator.Username AS CreatedBy,reviewer.Username AS ReviewedBy,broadcast.ReviewedAt,broadcast.RowVersion
FROM communication.Broadcast broadcast
INNER JOIN security.AppUser creator ON creator.UserID=broadcast.CreatedByUserID
LEFT JOIN security.AppUser reviewer ON reviewer.UserID=broadcast.ReviewedByUserID
LEFT JOIN communication.RecipientGroup recipientGroup ON recipientGroup.RecipientGroupID=broadcast.RecipientGroupID
WHERE @CanViewAll=1 OR broadcast.CreatedByUserID=@UserId
    OR (recipientGroup.CampusID IS NOT NULL AND EXISTS(SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID=@UserId AND access.CampusID=recipientGroup.CampusID AND access.IsActive=1))
ORDER BY CASE broadcast.Status WHEN N'Rework' THEN 0 WHEN N'Draft' THEN 1 WHEN N'Submitted' THEN 2 WHEN N'Approved' THEN 3 WHEN N'Queued' THEN 4 ELSE 5 END,broadcast.UpdatedAt DESC,broadcast.BroadcastID DESC;
""", new { UserId = userId, CanViewAll = canViewAll }, cancellationToken).ConfigureAwait(false)).ToArray();
        // The list is sized to the header count, because each header yields exactly one response.
        var results = new List<BroadcastResponse>(headers.Length);
        // Headers are loaded one after another with an await each, so the output keeps the query's
        // status and date order. There is one LoadBroadcastAsync call per broadcast.
        foreach (var header in headers) results.Add(await LoadBroadcastAsync(header, cancellationToken).ConfigureAwait(false));
        // With no visible broadcasts, the result is an empty list rather than null.
        return results;
    }
}
