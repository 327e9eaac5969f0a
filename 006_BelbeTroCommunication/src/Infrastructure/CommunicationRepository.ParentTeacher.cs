/*
 * Parent-teacher messaging. One method stores a message in a thread keyed by student, subject,
 * teacher and parent; the other queues the thread's latest message for WhatsApp. Each runs a
 * single T-SQL batch that resolves the caller's person, parent and staff records from the user id,
 * checks participation, raises numbered errors with THROW, and returns one new id through
 * ExecuteScalarAsync. A message has to be sent before the same thread can be queued, because
 * queueing refuses a thread with no message.
 */
using Dapper;
using BelbeTro.Communication.Contracts;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository
{
    /// <summary>
    /// Adds a message to the parent-teacher thread of one student, subject and teacher, opening the
    /// thread on first use. Without canViewAll the sender must be an active linked parent of the
    /// student (51041) or the teacher named on the request, and must hold a parent or staff record
    /// at all (51040). The teacher must currently teach that subject to the student (51042). A
    /// thread opened by a teacher or an administrator goes to the student's primary guardian.
    /// </summary>
    public async Task<CommunicationEntityCreatedResponse> SendParentEngagementMessageAsync(
        SendParentEngagementMessageRequest request,
        long userId,
        bool canViewAll,
        CancellationToken cancellationToken)
    {
        // XACT_ABORT ON makes any run-time error, the THROWs included, roll back the whole
        // transaction, so a new thread is never kept without its first message. The thread lookup
        // holds UPDLOCK and HOLDLOCK, so two first messages for the same key run one after the
        // other, and the later one finds the thread the earlier one created. A linked parent only
        // matches their own thread; a teacher or administrator takes the most recently active
        // thread of any parent. Error 51042 is also raised when the student has no active parent.
        const string sql = """
SET XACT_ABORT ON;
BEGIN TRANSACTION;
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @ParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId AND IsActive=1);
DECLARE @StaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId AND IsActive=1);
DECLARE @LinkedParentId bigint=(SELECT ParentID FROM core.ParentStudent WHERE ParentID=@ParentId AND StudentID=@StudentId AND IsActive=1);
IF @CanViewAll=0 AND @ParentId IS NULL AND @StaffId IS NULL
    THROW 51040,'Your account is not linked to a parent or staff record.',1;
IF @CanViewAll=0 AND @LinkedParentId IS NULL AND ISNULL(@StaffId,0)<>@TeacherStaffId
    THROW 51041,'You are not a participant in this student''s subject conversation.',1;
IF NOT EXISTS (
    SELECT 1 FROM core.StudentEnrollment enrollment
    INNER JOIN academic.SubjectTeacherAssignment assignment ON assignment.AcademicYearID=enrollment.AcademicYearID AND assignment.CampusID=enrollment.CampusID
        AND assignment.GradeLevelID=enrollment.GradeLevelID AND (assignment.SectionID=enrollment.SectionID OR assignment.SectionID IS NULL)
    WHERE enrollment.StudentID=@StudentId AND enrollment.Status=N'Active' AND assignment.SubjectID=@SubjectId AND assignment.StaffID=@TeacherStaffId
      AND CAST(SYSUTCDATETIME() AS date) BETWEEN assignment.FromDate AND ISNULL(assignment.ToDate,'99991231'))
    THROW 51042,'This teacher does not teach the selected subject to this student.',1;

DECLARE @ThreadId bigint,@ThreadParentId bigint=@LinkedParentId;
SELECT TOP (1) @ThreadId=ThreadID,@ThreadParentId=ParentID
FROM communication.ParentTeacherThread WITH (UPDLOCK,HOLDLOCK)
WHERE StudentID=@StudentId AND SubjectID=@SubjectId AND TeacherStaffID=@TeacherStaffId AND (@ThreadParentId IS NULL OR ParentID=@ThreadParentId)
ORDER BY LastMessageAt DESC,ThreadID DESC;
IF @ThreadId IS NULL
BEGIN
    IF @ThreadParentId IS NULL
        SELECT TOP (1) @ThreadParentId=link.ParentID
        FROM core.ParentStudent link INNER JOIN core.Parent parent ON parent.ParentID=link.ParentID AND parent.IsActive=1
        WHERE link.StudentID=@StudentId AND link.IsActive=1
        ORDER BY link.IsPrimaryGuardian DESC,link.GuardianPriority,link.ParentStudentID;
    IF @ThreadParentId IS NULL THROW 51042,'This student has no active parent to message.',1;
    INSERT INTO communication.ParentTeacherThread (StudentID,SubjectID,TeacherStaffID,ParentID,Channel,CreatedAt,LastMessageAt)
    VALUES (@StudentId,@SubjectId,@TeacherStaffId,@ThreadParentId,@Channel,SYSUTCDATETIME(),SYSUTCDATETIME());
    SET @ThreadId=SCOPE_IDENTITY();
END;

INSERT INTO communication.ParentTeacherMessage (ThreadID,SenderUserID,MessageBody,SentAt)
VALUES (@ThreadId,@UserId,@MessageBody,SYSUTCDATETIME());
DECLARE @MessageId bigint=SCOPE_IDENTITY();
UPDATE communication.ParentTeacherThread SET LastMessageAt=SYSUTCDATETIME() WHERE ThreadID=@ThreadId;
COMMIT TRANSACTION;
SELECT @MessageId;
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // A blank Channel becomes WhatsApp; any other value is trimmed. The channel is only stored
        // when a new thread is opened, so an existing thread keeps its own. The scalar read is the
        // batch's final SELECT @MessageId, which runs after the commit.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            UserId = userId,
            CanViewAll = canViewAll,
            request.StudentId,
            request.SubjectId,
            request.TeacherStaffId,
            Channel = string.IsNullOrWhiteSpace(request.Channel) ? "WhatsApp" : request.Channel.Trim(),
            request.MessageBody
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // The id returned is the new message's, not the thread's.
        return new CommunicationEntityCreatedResponse(id, "ParentTeacherMessage");
    }

    /// <summary>
    /// Queues the thread's latest message as a WhatsApp notification to the other participant: the
    /// teacher when the thread's parent asks, the parent when the teacher asks. Nothing is sent
    /// here; the row waits in NotificationQueue. 51040/51041 refuse a caller outside the thread,
    /// 51043 a thread without messages and 51044 a recipient without a phone number.
    /// </summary>
    public async Task<CommunicationEntityCreatedResponse> QueueParentTeacherWhatsAppAsync(
        QueueParentTeacherWhatsAppRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Runs without an explicit transaction and inserts one row at the end. The thread search
        // prefers the caller's own parent thread, then the most recently active one. A linked
        // parent or the named teacher with no thread yet passes the 51041 check but stops at
        // 51043, since there is no message. The sender is treated as the parent only when the
        // thread's parent equals the caller's parent record; otherwise the thread's parent is
        // notified. A blank or whitespace phone number counts as missing.
        const string sql = """
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @ParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId AND IsActive=1);
DECLARE @StaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId AND IsActive=1);
IF @ParentId IS NULL AND @StaffId IS NULL
    THROW 51040,'Your account is not linked to a parent or staff record.',1;
DECLARE @ThreadId bigint,@ThreadParentId bigint;
SELECT TOP (1) @ThreadId=thread.ThreadID,@ThreadParentId=thread.ParentID
FROM communication.ParentTeacherThread thread
WHERE thread.StudentID=@StudentId AND thread.SubjectID=@SubjectId AND thread.TeacherStaffID=@TeacherStaffId
  AND (thread.ParentID=@ParentId OR thread.TeacherStaffID=@StaffId)
ORDER BY CASE WHEN thread.ParentID=@ParentId THEN 0 ELSE 1 END,thread.LastMessageAt DESC,thread.ThreadID DESC;
IF @ThreadId IS NULL AND NOT EXISTS (SELECT 1 FROM core.ParentStudent WHERE ParentID=@ParentId AND StudentID=@StudentId AND IsActive=1)
    AND ISNULL(@StaffId,0)<>@TeacherStaffId
    THROW 51041,'You are not a participant in this student''s subject conversation.',1;
DECLARE @Body nvarchar(max)=(SELECT TOP (1) MessageBody FROM communication.ParentTeacherMessage WHERE ThreadID=@ThreadId ORDER BY SentAt DESC,MessageID DESC);
IF @Body IS NULL THROW 51043,'Send a message in this conversation before sharing it on WhatsApp.',1;

DECLARE @SenderIsParent bit=CASE WHEN @ThreadParentId=@ParentId THEN 1 ELSE 0 END;
DECLARE @RecipientPersonId bigint=CASE WHEN @SenderIsParent=1
    THEN (SELECT PersonID FROM core.Staff WHERE StaffID=@TeacherStaffId)
    ELSE (SELECT PersonID FROM core.Parent WHERE ParentID=@ThreadParentId) END;
IF NULLIF(LTRIM(RTRIM((SELECT PrimaryPhone FROM core.Person WHERE PersonID=@RecipientPersonId))),N'') IS NULL
    THROW 51044,'The other participant has no phone number for WhatsApp.',1;

INSERT INTO communication.NotificationQueue(RecipientPersonID,ParentID,StaffID,Channel,Subject,Body,Status,ScheduledAt,SourceModule,SourceRecordID)
OUTPUT INSERTED.NotificationID
VALUES (@RecipientPersonId,CASE WHEN @SenderIsParent=0 THEN @ThreadParentId END,CASE WHEN @SenderIsParent=1 THEN @TeacherStaffId END,
    N'WhatsApp',(SELECT SubjectName FROM academic.Subject WHERE SubjectID=@SubjectId),@Body,N'Pending',SYSUTCDATETIME(),N'Communication.ParentTeacher',@ThreadId);
""";
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // OUTPUT INSERTED.NotificationID makes the insert itself yield the scalar read here.
        // ParentID is filled only when the parent is the recipient, and StaffID only when the
        // teacher is. The subject's name is stored as the notification subject.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            UserId = userId,
            request.StudentId,
            request.SubjectId,
            request.TeacherStaffId
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        return new CommunicationEntityCreatedResponse(id, "NotificationQueue");
    }
}
