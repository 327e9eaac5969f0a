/*
 * Persists school broadcasts and their recipients, and moves each broadcast through its review
 * workflow: Draft or Rework, then Submitted, then Approved or back to Rework, then Queued or
 * Cancelled. Each step after saving runs as one SQL batch whose guarded UPDATE checks the expected
 * Status and, for most steps, the caller's RowVersion, so a stale screen gets a THROW in the 511xx
 * range. Queueing needs per-channel provider settings stored as content.WebsiteSetting keys, which
 * the provider methods read and upsert. Recipient groups are stored here too and are expanded into
 * student recipients when a broadcast is saved. Every mutating method returns the row re-read
 * through GetBroadcastAsync or the group listing.
 */
using Dapper;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository : DapperRepository, ICommunicationRepository
{
    /// <summary>
    /// Creates a draft when broadcastId is null; otherwise rewrites an existing one. The header,
    /// the recipient rebuild and the per-student document rows share one transaction, so any THROW
    /// rolls back everything before Commit.
    /// </summary>
    public async Task<BroadcastResponse> SaveBroadcastAsync(long? broadcastId, SaveBroadcastRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // The edit branch accepts only the creator's Draft or Rework row and resets it to Draft
        // with the review fields cleared. Attachment decisions are detached from recipient rows
        // before those rows are deleted, so the decision history stays linked to the broadcast
        // while the recipients are rebuilt.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(@"
IF @BroadcastId IS NULL
BEGIN
 INSERT INTO communication.Broadcast(BroadcastType,Subject,MessageBody,Channels,DeliveryMode,ScheduledAt,SourceRecordID,RecipientGroupID,Status,CreatedByUserID)
 OUTPUT INSERTED.BroadcastID VALUES(@BroadcastType,@Subject,@MessageBody,@Channels,@DeliveryMode,@ScheduledAt,@SourceRecordId,@RecipientGroupId,N'Draft',@UserId);
END
ELSE
BEGIN
 IF NOT EXISTS(SELECT 1 FROM communication.Broadcast WHERE BroadcastID=@BroadcastId AND CreatedByUserID=@UserId AND Status IN(N'Draft',N'Rework')) THROW 51101,'Only your Draft or Rework broadcast can be edited.',1;
 UPDATE communication.Broadcast SET BroadcastType=@BroadcastType,Subject=@Subject,MessageBody=@MessageBody,Channels=@Channels,DeliveryMode=@DeliveryMode,
 ScheduledAt=@ScheduledAt,SourceRecordID=@SourceRecordId,RecipientGroupID=@RecipientGroupId,Status=N'Draft',ReworkComments=NULL,UpdatedAt=SYSUTCDATETIME(),ReviewedByUserID=NULL,ReviewedAt=NULL WHERE BroadcastID=@BroadcastId;
 UPDATE communication.BroadcastDecision SET BroadcastRecipientID=NULL WHERE BroadcastID=@BroadcastId AND BroadcastRecipientID IS NOT NULL;
 DELETE FROM communication.BroadcastRecipient WHERE BroadcastID=@BroadcastId;
 SELECT @BroadcastId;
END;",
            new
            {
                BroadcastId = broadcastId,
                BroadcastType = request.BroadcastType.Trim(),
                Subject = request.Subject.Trim(),
                MessageBody = request.MessageBody.Trim(),
                Channels = request.Channels.Trim(),
                DeliveryMode = request.DeliveryMode.Trim(),
                request.ScheduledAt,
                request.SourceRecordId,
                request.RecipientGroupId,
                UserId = userId
            },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Explicit students are combined with group-derived students and de-duplicated again in
        // the loop. For example, StudentIds [5,5,7] plus group students [7,9] gives the list
        // [5,7,7,9], and the loop inserts 5, 7 and 9 once each.
        var studentIds = request.StudentIds.Distinct().ToList();
        if (request.RecipientGroupId.HasValue)
        {
            // A member row yields its own StudentID, or, for a parent member, every student linked
            // through an active ParentStudent row. Members with neither, such as staff-only rows,
            // produce NULL and are filtered out.
            var groupedStudents = await connection.QueryAsync<long>(new CommandDefinition(@"
SELECT DISTINCT COALESCE(member.StudentID,parentStudent.StudentID)
FROM communication.RecipientGroupMember member
LEFT JOIN core.ParentStudent parentStudent ON parentStudent.ParentID=member.ParentID AND parentStudent.IsActive=1
WHERE member.RecipientGroupID=@RecipientGroupId AND COALESCE(member.StudentID,parentStudent.StudentID) IS NOT NULL;",
                new { request.RecipientGroupId },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
            studentIds.AddRange(groupedStudents);
        }

        foreach (var studentId in studentIds.Distinct())
        {
            // Only "Result card" and "Fee challan" broadcasts get a per-student document. A result
            // card uses the broadcast's SourceRecordId for every student. A challan uses that
            // student's latest invoice by InvoiceDate, then InvoiceID, and throws 51102 when the
            // student has none. The file name is the lowered type with spaces turned into dashes
            // plus the student code, e.g. "fee-challan-S001.pdf".
            await connection.ExecuteAsync(new CommandDefinition(@"
DECLARE @DocumentType nvarchar(30)=CASE WHEN @BroadcastType IN(N'Result card',N'Fee challan') THEN @BroadcastType ELSE NULL END;
DECLARE @DocumentSourceId bigint=CASE WHEN @BroadcastType=N'Result card' THEN @SourceRecordId WHEN @BroadcastType=N'Fee challan' THEN (SELECT TOP(1) InvoiceID FROM finance.FeeInvoice WHERE StudentID=@StudentId ORDER BY InvoiceDate DESC,InvoiceID DESC) ELSE NULL END;
DECLARE @StudentCode nvarchar(30)=(SELECT StudentCode FROM core.Student WHERE StudentID=@StudentId);
IF @DocumentType=N'Fee challan' AND @DocumentSourceId IS NULL THROW 51102,'A selected student has no fee invoice available for a challan.',1;
INSERT INTO communication.BroadcastRecipient(BroadcastID,StudentID,DocumentType,DocumentSourceID,DocumentFileName)
VALUES(@BroadcastId,@StudentId,@DocumentType,@DocumentSourceId,CASE WHEN @DocumentType IS NULL THEN NULL ELSE CONCAT(REPLACE(LOWER(@DocumentType),N' ',N'-'),N'-',@StudentCode,N'.pdf') END);",
                new { BroadcastId = id, StudentId = studentId, BroadcastType = request.BroadcastType.Trim(), request.SourceRecordId },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        }

        // The broadcast is re-read only after the commit.
        transaction.Commit();
        return await GetBroadcastAsync(id, userId, true, cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Checks completeness before changing status. Subject, body and channels must be non-blank, a
    /// result card needs its SourceRecordID, and at least one recipient row must exist. Both
    /// failures raise the same 51106 message.
    /// </summary>
    public async Task<BroadcastResponse> SubmitBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken)
    {
        // The final UPDATE also requires the creator, a Draft or Rework status and a matching
        // RowVersion. A zero row count covers a wrong owner, a wrong state and a concurrent edit
        // alike.
        await ExecuteAsync(@"
IF EXISTS (
    SELECT 1 FROM communication.Broadcast
    WHERE BroadcastID=@BroadcastId AND CreatedByUserID=@UserId
      AND (NULLIF(LTRIM(RTRIM(Subject)),N'') IS NULL
        OR NULLIF(LTRIM(RTRIM(MessageBody)),N'') IS NULL
        OR NULLIF(LTRIM(RTRIM(Channels)),N'') IS NULL
        OR (BroadcastType=N'Result card' AND SourceRecordID IS NULL)))
    THROW 51106,'Add a title, message, delivery channel, exam term when required, and at least one student recipient before submitting.',1;
IF NOT EXISTS (SELECT 1 FROM communication.BroadcastRecipient WHERE BroadcastID=@BroadcastId)
    THROW 51106,'Add a title, message, delivery channel, exam term when required, and at least one student recipient before submitting.',1;
UPDATE communication.Broadcast SET Status=N'Submitted',SubmittedAt=SYSUTCDATETIME(),UpdatedAt=SYSUTCDATETIME()
WHERE BroadcastID=@BroadcastId AND CreatedByUserID=@UserId AND Status IN(N'Draft',N'Rework') AND RowVersion=@RowVersion;
IF @@ROWCOUNT=0 THROW 51103,'The broadcast cannot be submitted or was changed. Reload and try again.',1;",
            new { BroadcastId = broadcastId, RowVersion = rowVersion, UserId = userId }, cancellationToken).ConfigureAwait(false);
        return await GetBroadcastAsync(broadcastId, userId, true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reviews a whole Submitted broadcast. XACT_ABORT makes any THROW roll back the open
    /// transaction, so the status change and the decision row are kept together or not at all.
    /// </summary>
    public async Task<BroadcastResponse> DecideBroadcastAsync(long broadcastId, BroadcastDecisionRequest request, long userId, CancellationToken cancellationToken)
    {
        // Approval is refused while any document-bearing recipient has an AttachmentStatus other
        // than Approved. Every Decision other than "Approve" sends the broadcast to Rework, but
        // ReworkComments is filled only for "Reject". The decision log stores empty comments as
        // NULL.
        await ExecuteAsync(@"
SET XACT_ABORT ON; BEGIN TRANSACTION;
IF @Decision=N'Approve' AND EXISTS(SELECT 1 FROM communication.BroadcastRecipient WHERE BroadcastID=@BroadcastId AND DocumentType IS NOT NULL AND AttachmentStatus<>N'Approved') THROW 51104,'Approve every student attachment before approving the broadcast.',1;
UPDATE communication.Broadcast SET Status=CASE WHEN @Decision=N'Approve' THEN N'Approved' ELSE N'Rework' END,ReworkComments=CASE WHEN @Decision=N'Reject' THEN @Comments ELSE NULL END,
ReviewedByUserID=@UserId,ReviewedAt=SYSUTCDATETIME(),UpdatedAt=SYSUTCDATETIME() WHERE BroadcastID=@BroadcastId AND Status=N'Submitted' AND RowVersion=@RowVersion;
IF @@ROWCOUNT=0 THROW 51105,'Only an unchanged Submitted broadcast can be reviewed.',1;
INSERT INTO communication.BroadcastDecision(BroadcastID,Decision,Comments,DecidedByUserID) VALUES(@BroadcastId,@Decision,NULLIF(@Comments,N''),@UserId);
COMMIT TRANSACTION;",
            new { BroadcastId = broadcastId, Decision = request.Decision.Trim(), Comments = request.Comments?.Trim(), request.RowVersion, UserId = userId }, cancellationToken).ConfigureAwait(false);
        return await GetBroadcastAsync(broadcastId, userId, true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reviews one student's attachment while the broadcast is Submitted. Only recipients that have
    /// a DocumentType can match, so a recipient without a document or one from another broadcast
    /// gives 51107.
    /// </summary>
    public async Task<BroadcastResponse> DecideBroadcastAttachmentAsync(long broadcastId, long recipientId, AttachmentDecisionRequest request, long userId, CancellationToken cancellationToken)
    {
        // A non-Approve decision marks the attachment Rejected. A "Reject" also returns the whole
        // broadcast to Rework, copying the comments into ReworkComments so the creator sees why.
        // The decision row carries the recipient id, which SaveBroadcastAsync later detaches when
        // recipients are rebuilt.
        await ExecuteAsync(@"
SET XACT_ABORT ON; BEGIN TRANSACTION;
IF NOT EXISTS(SELECT 1 FROM communication.Broadcast WHERE BroadcastID=@BroadcastId AND Status=N'Submitted') THROW 51106,'Attachments can be reviewed only while the broadcast is Submitted.',1;
UPDATE communication.BroadcastRecipient SET AttachmentStatus=CASE WHEN @Decision=N'Approve' THEN N'Approved' ELSE N'Rejected' END,ReviewComments=NULLIF(@Comments,N''),ReviewedByUserID=@UserId,ReviewedAt=SYSUTCDATETIME()
WHERE BroadcastRecipientID=@RecipientId AND BroadcastID=@BroadcastId AND DocumentType IS NOT NULL;
IF @@ROWCOUNT=0 THROW 51107,'The student attachment was not found.',1;
INSERT INTO communication.BroadcastDecision(BroadcastID,BroadcastRecipientID,Decision,Comments,DecidedByUserID) VALUES(@BroadcastId,@RecipientId,@Decision,NULLIF(@Comments,N''),@UserId);
IF @Decision=N'Reject' UPDATE communication.Broadcast SET Status=N'Rework',ReworkComments=@Comments,ReviewedByUserID=@UserId,ReviewedAt=SYSUTCDATETIME(),UpdatedAt=SYSUTCDATETIME() WHERE BroadcastID=@BroadcastId;
COMMIT TRANSACTION;",
            new { BroadcastId = broadcastId, RecipientId = recipientId, Decision = request.Decision.Trim(), Comments = request.Comments?.Trim(), UserId = userId }, cancellationToken).ConfigureAwait(false);
        return await GetBroadcastAsync(broadcastId, userId, true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Turns an Approved broadcast into pending NotificationQueue rows and marks it Queued.
    /// </summary>
    public async Task<BroadcastResponse> QueueBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken)
    {
        // UPDLOCK with HOLDLOCK keeps the broadcast row locked until commit, so two concurrent
        // starts run one after the other and the second then fails the status or duplicate check.
        // Each comma-separated channel, trimmed (e.g. " SMS" becomes SMS), needs Enabled set to
        // 'true' plus non-blank Provider, Endpoint, Sender and CredentialReference settings. Rows
        // are one per recipient per non-blank channel, so 3 students with "Email,SMS" give 6 rows.
        // Each goes to the highest-ranked active guardian (primary first, then GuardianPriority,
        // then link id), or to the student's own person when no guardian exists. Schedule mode
        // uses ScheduledAt, and any other mode uses the current time.
        await ExecuteAsync(@"
SET XACT_ABORT ON; BEGIN TRANSACTION;
IF NOT EXISTS(SELECT 1 FROM communication.Broadcast WITH(UPDLOCK,HOLDLOCK) WHERE BroadcastID=@BroadcastId AND Status=N'Approved' AND RowVersion=@RowVersion)
    THROW 51108,'Only an unchanged Approved broadcast can be started.',1;
IF EXISTS(SELECT 1 FROM communication.NotificationQueue WHERE SourceModule=N'Communication.Broadcast' AND SourceRecordID=@BroadcastId)
    THROW 51109,'This broadcast has already been queued for delivery.',1;
IF EXISTS (
    SELECT 1 FROM communication.Broadcast broadcast CROSS APPLY STRING_SPLIT(broadcast.Channels,N',') channel
    WHERE broadcast.BroadcastID=@BroadcastId AND NOT EXISTS (
        SELECT 1
        FROM content.WebsiteSetting enabled
        INNER JOIN content.WebsiteSetting provider ON provider.SettingKey=CONCAT(N'Communication.Provider.',LTRIM(RTRIM(channel.value)),N'.Provider') AND NULLIF(LTRIM(RTRIM(provider.SettingValue)),N'') IS NOT NULL
        INNER JOIN content.WebsiteSetting endpoint ON endpoint.SettingKey=CONCAT(N'Communication.Provider.',LTRIM(RTRIM(channel.value)),N'.Endpoint') AND NULLIF(LTRIM(RTRIM(endpoint.SettingValue)),N'') IS NOT NULL
        INNER JOIN content.WebsiteSetting sender ON sender.SettingKey=CONCAT(N'Communication.Provider.',LTRIM(RTRIM(channel.value)),N'.Sender') AND NULLIF(LTRIM(RTRIM(sender.SettingValue)),N'') IS NOT NULL
        INNER JOIN content.WebsiteSetting credential ON credential.SettingKey=CONCAT(N'Communication.Provider.',LTRIM(RTRIM(channel.value)),N'.CredentialReference') AND NULLIF(LTRIM(RTRIM(credential.SettingValue)),N'') IS NOT NULL
        WHERE enabled.SettingKey=CONCAT(N'Communication.Provider.',LTRIM(RTRIM(channel.value)),N'.Enabled') AND enabled.SettingValue=N'true'))
    THROW 51111,'Configure every selected Email, SMS, or WhatsApp provider before starting this broadcast.',1;
INSERT INTO communication.NotificationQueue(RecipientPersonID,StudentID,ParentID,Channel,Subject,Body,Status,ScheduledAt,SourceModule,SourceRecordID)
SELECT COALESCE(guardian.PersonID,student.PersonID),recipient.StudentID,guardian.ParentID,LTRIM(RTRIM(channel.value)),broadcast.Subject,broadcast.MessageBody,N'Pending',
       CASE WHEN broadcast.DeliveryMode=N'Schedule' THEN broadcast.ScheduledAt ELSE SYSUTCDATETIME() END,N'Communication.Broadcast',broadcast.BroadcastID
FROM communication.Broadcast broadcast
INNER JOIN communication.BroadcastRecipient recipient ON recipient.BroadcastID=broadcast.BroadcastID
INNER JOIN core.Student student ON student.StudentID=recipient.StudentID
CROSS APPLY STRING_SPLIT(broadcast.Channels,N',') channel
OUTER APPLY (
    SELECT TOP(1) parent.ParentID,parent.PersonID
    FROM core.ParentStudent link
    INNER JOIN core.Parent parent ON parent.ParentID=link.ParentID
    WHERE link.StudentID=recipient.StudentID AND link.IsActive=1 AND parent.IsActive=1
    ORDER BY link.IsPrimaryGuardian DESC,link.GuardianPriority,link.ParentStudentID
) guardian
WHERE broadcast.BroadcastID=@BroadcastId AND NULLIF(LTRIM(RTRIM(channel.value)),N'') IS NOT NULL;
IF @@ROWCOUNT=0 THROW 51110,'No recipient deliveries could be created for this broadcast.',1;
UPDATE communication.Broadcast SET Status=N'Queued',UpdatedAt=SYSUTCDATETIME() WHERE BroadcastID=@BroadcastId;
COMMIT TRANSACTION;",
            new { BroadcastId = broadcastId, RowVersion = rowVersion, UserId = userId }, cancellationToken).ConfigureAwait(false);
        return await GetBroadcastAsync(broadcastId, userId, true, cancellationToken).ConfigureAwait(false);
    }
    /// <summary>
    /// Cancellation is allowed only for an unchanged Approved broadcast with no queue rows. The
    /// canceller is recorded in the review columns.
    /// </summary>
    public async Task<BroadcastResponse> CancelBroadcastAsync(long broadcastId, byte[] rowVersion, long userId, CancellationToken cancellationToken)
    {
        await ExecuteAsync(@"
SET XACT_ABORT ON; BEGIN TRANSACTION;
IF EXISTS(SELECT 1 FROM communication.NotificationQueue WHERE SourceModule=N'Communication.Broadcast' AND SourceRecordID=@BroadcastId)
    THROW 51113,'A broadcast with delivery queue items cannot be cancelled.',1;
UPDATE communication.Broadcast
SET Status=N'Cancelled',UpdatedAt=SYSUTCDATETIME(),ReviewedByUserID=@UserId,ReviewedAt=SYSUTCDATETIME()
WHERE BroadcastID=@BroadcastId AND Status=N'Approved' AND RowVersion=@RowVersion;
IF @@ROWCOUNT=0 THROW 51112,'Only an unchanged Approved broadcast can be cancelled.',1;
COMMIT TRANSACTION;",
            new { BroadcastId = broadcastId, RowVersion = rowVersion, UserId = userId }, cancellationToken).ConfigureAwait(false);
        return await GetBroadcastAsync(broadcastId, userId, true, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Reports the three fixed channels (Email, WhatsApp, SMS) in alphabetical order. A missing
    /// setting reads as disabled or as an empty string, so every channel always yields one row.
    /// </summary>
    public async Task<IReadOnlyCollection<BroadcastProviderConfigurationResponse>> GetBroadcastProviderConfigurationsAsync(CancellationToken cancellationToken)
    {
        var rows = await QueryAsync<ProviderConfigurationRow>(@"
WITH channels AS (SELECT Channel FROM (VALUES(N'Email'),(N'WhatsApp'),(N'SMS')) source(Channel))
SELECT channels.Channel,
       CONVERT(bit,CASE WHEN enabled.SettingValue=N'true' THEN 1 ELSE 0 END) AS IsEnabled,
       ISNULL(provider.SettingValue,N'') AS ProviderName,ISNULL(endpoint.SettingValue,N'') AS Endpoint,
       ISNULL(sender.SettingValue,N'') AS SenderIdentity,ISNULL(credential.SettingValue,N'') AS CredentialReference
FROM channels
LEFT JOIN content.WebsiteSetting enabled ON enabled.SettingKey=CONCAT(N'Communication.Provider.',channels.Channel,N'.Enabled')
LEFT JOIN content.WebsiteSetting provider ON provider.SettingKey=CONCAT(N'Communication.Provider.',channels.Channel,N'.Provider')
LEFT JOIN content.WebsiteSetting endpoint ON endpoint.SettingKey=CONCAT(N'Communication.Provider.',channels.Channel,N'.Endpoint')
LEFT JOIN content.WebsiteSetting sender ON sender.SettingKey=CONCAT(N'Communication.Provider.',channels.Channel,N'.Sender')
LEFT JOIN content.WebsiteSetting credential ON credential.SettingKey=CONCAT(N'Communication.Provider.',channels.Channel,N'.CredentialReference')
ORDER BY channels.Channel;", cancellationToken: cancellationToken).ConfigureAwait(false);
        // The readiness flag in the last argument needs the channel enabled and all four values
        // non-whitespace, the same conditions QueueBroadcastAsync requires before it starts a
        // broadcast.
        return rows.Select(row => new BroadcastProviderConfigurationResponse(row.Channel,row.IsEnabled,row.ProviderName,row.Endpoint,row.SenderIdentity,row.CredentialReference,row.IsEnabled && !string.IsNullOrWhiteSpace(row.ProviderName) && !string.IsNullOrWhiteSpace(row.Endpoint) && !string.IsNullOrWhiteSpace(row.SenderIdentity) && !string.IsNullOrWhiteSpace(row.CredentialReference))).ToArray();
    }

    /// <summary>
    /// Upserts the five setting keys for one channel, each in the "Communication Providers" group
    /// with IsPublic cleared. IsEnabled is stored as the text 'true' or 'false', which the readers
    /// compare against 'true'.
    /// </summary>
    public async Task<BroadcastProviderConfigurationResponse> SaveBroadcastProviderConfigurationAsync(string channel, SaveBroadcastProviderConfigurationRequest request, CancellationToken cancellationToken)
    {
        await ExecuteAsync(@"
MERGE content.WebsiteSetting AS target USING (VALUES
 (CONCAT(N'Communication.Provider.',@Channel,N'.Enabled'),CASE WHEN @IsEnabled=1 THEN N'true' ELSE N'false' END),
 (CONCAT(N'Communication.Provider.',@Channel,N'.Provider'),@ProviderName),
 (CONCAT(N'Communication.Provider.',@Channel,N'.Endpoint'),@Endpoint),
 (CONCAT(N'Communication.Provider.',@Channel,N'.Sender'),@SenderIdentity),
 (CONCAT(N'Communication.Provider.',@Channel,N'.CredentialReference'),@CredentialReference)
) AS source(SettingKey,SettingValue) ON target.SettingKey=source.SettingKey
WHEN MATCHED THEN UPDATE SET SettingValue=source.SettingValue,SettingGroup=N'Communication Providers',IsPublic=0
WHEN NOT MATCHED THEN INSERT(SettingKey,SettingValue,SettingGroup,IsPublic) VALUES(source.SettingKey,source.SettingValue,N'Communication Providers',0);",
            new { Channel = channel, request.IsEnabled, ProviderName = request.ProviderName.Trim(), Endpoint = request.Endpoint.Trim(), SenderIdentity = request.SenderIdentity.Trim(), CredentialReference = request.CredentialReference.Trim() }, cancellationToken).ConfigureAwait(false);
        // The saved channel is picked from the full listing with ordinal equality. Single throws
        // unless channel exactly matches Email, WhatsApp or SMS, even though the settings are
        // already written.
        return (await GetBroadcastProviderConfigurationsAsync(cancellationToken).ConfigureAwait(false)).Single(item => item.Channel == channel);
    }

    /// <summary>
    /// Super admins see every group. Other users see groups without a campus, plus groups whose
    /// campus they hold active access to. Active groups come first, then the list is sorted by
    /// name.
    /// </summary>
    public async Task<IReadOnlyCollection<RecipientGroupResponse>> GetRecipientGroupsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        var groups = (await QueryAsync<RecipientGroupHeader>(@"
SELECT recipientGroup.RecipientGroupID AS RecipientGroupId,recipientGroup.GroupName,recipientGroup.Purpose,
recipientGroup.CampusID AS CampusId,campus.CampusName,recipientGroup.GradeLevelID AS GradeLevelId,grade.GradeName,
recipientGroup.SectionID AS SectionId,section.SectionName,recipientGroup.IsActive,recipientGroup.CreatedAt,recipientGroup.UpdatedAt
FROM communication.RecipientGroup recipientGroup
LEFT JOIN core.Campus campus ON campus.CampusID=recipientGroup.CampusID
LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID=recipientGroup.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID=recipientGroup.SectionID
WHERE @IsSuperAdmin = 1
   OR recipientGroup.CampusID IS NULL
   OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID = @UserId AND access.CampusID = recipientGroup.CampusID AND access.IsActive = 1)
ORDER BY recipientGroup.IsActive DESC,recipientGroup.GroupName;",
            new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false)).ToArray();
        var results = new List<RecipientGroupResponse>(groups.Length);
        foreach (var group in groups)
        {
            // Members are loaded with one query per group, so the cost grows with the number of
            // visible groups.
            var members = await LoadRecipientGroupMembersAsync(group.RecipientGroupId, cancellationToken).ConfigureAwait(false);
            results.Add(new RecipientGroupResponse(group.RecipientGroupId, group.GroupName, group.Purpose, group.CampusId, group.CampusName, group.GradeLevelId, group.GradeName, group.SectionId, group.SectionName, group.IsActive, group.CreatedAt, group.UpdatedAt, members));
        }
        return results;
    }

    /// <summary>
    /// Creates or updates a group and replaces its non-Contact members inside one transaction. An
    /// update on a missing id throws 51120 and rolls back.
    /// </summary>
    public async Task<RecipientGroupResponse> SaveRecipientGroupAsync(long? recipientGroupId, SaveRecipientGroupRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // Contact members survive the delete, because the request path below inserts only its own
        // typed members.
        var groupId = await connection.ExecuteScalarAsync<long>(new CommandDefinition(@"
IF @RecipientGroupId IS NULL
BEGIN
 INSERT INTO communication.RecipientGroup(GroupName,Purpose,CampusID,GradeLevelID,SectionID,IsActive,CreatedByUserID)
 OUTPUT INSERTED.RecipientGroupID VALUES(@GroupName,@Purpose,@CampusId,@GradeLevelId,@SectionId,@IsActive,@UserId);
END
ELSE
BEGIN
 UPDATE communication.RecipientGroup SET GroupName=@GroupName,Purpose=@Purpose,CampusID=@CampusId,GradeLevelID=@GradeLevelId,
 SectionID=@SectionId,IsActive=@IsActive,UpdatedAt=SYSUTCDATETIME() WHERE RecipientGroupID=@RecipientGroupId;
 IF @@ROWCOUNT=0 THROW 51120,'Recipient group was not found.',1;
 DELETE FROM communication.RecipientGroupMember WHERE RecipientGroupID=@RecipientGroupId AND MemberType<>N'Contact';
 SELECT @RecipientGroupId;
END;",
            new { RecipientGroupId = recipientGroupId, GroupName = request.GroupName.Trim(), Purpose = request.Purpose.Trim(), request.CampusId, request.GradeLevelId, request.SectionId, request.IsActive, UserId = userId },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Duplicate (MemberType, MemberId) pairs are dropped. The member id lands in StudentID,
        // ParentID or StaffID according to the type, with Teacher and Staff both using StaffID.
        foreach (var member in request.Members.DistinctBy(item => (item.MemberType, item.MemberId)))
        {
            await connection.ExecuteAsync(new CommandDefinition(@"
INSERT INTO communication.RecipientGroupMember(RecipientGroupID,MemberType,StudentID,ParentID,StaffID)
VALUES(@RecipientGroupId,@MemberType,
 CASE WHEN @MemberType=N'Student' THEN @MemberId END,
 CASE WHEN @MemberType=N'Parent' THEN @MemberId END,
 CASE WHEN @MemberType IN(N'Teacher',N'Staff') THEN @MemberId END);",
                new { RecipientGroupId = groupId, MemberType = member.MemberType, MemberId = member.MemberId },
                transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        }

        transaction.Commit();
        // The listing is read as a super admin, so the saved group is found even when its campus
        // is outside the caller's access.
        return (await GetRecipientGroupsAsync(userId, true, cancellationToken).ConfigureAwait(false)).Single(group => group.RecipientGroupId == groupId);
    }
}
