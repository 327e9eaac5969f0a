/*
 * Moves leave requests through their review workflow and stores public and parent-teacher messages
 * in SQL Server through Dapper. Every method opens its own connection with OpenConnectionAsync and
 * disposes it on return. Both leave methods run one T-SQL batch that holds its own transaction.
 * The batch locks the request row, compares the caller's RowVersion, checks status and permission,
 * moves LeaveApprovalStage rows forward, writes a LeaveDecision audit row and adjusts
 * StaffLeaveLedger. It then returns the new RowVersion, which the caller sends back for its next
 * optimistic check. The reply method spans two commands with a client-side transaction, and the
 * dashboard joins two result sets in memory.
 */
using Dapper;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using System.Data;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository : DapperRepository, ICommunicationRepository
{
    /// <summary>
    /// Applies an Approve, Reject or Return decision to the request's one Active approval stage.
    /// Unless IsAdmin is set, the caller needs the flag for the current stage. The Teacher stage
    /// also requires the stage to be unassigned or assigned to the caller's own staff record. Any
    /// THROW (51031–51038) aborts the batch, and XACT_ABORT rolls back every change made so far. An
    /// approval with a later Waiting stage keeps the request Pending and moves CurrentStage
    /// forward. Example: stages 1 Teacher (Active), 2 HOD and 3 HR (Waiting). Approving stage 1
    /// activates HOD, and approving stage 3 makes the request Approved with CurrentStage NULL.
    /// Reject and Return end the request at once and also clear CurrentStage.
    /// </summary>
    public async Task<LeaveDecisionResponse> DecideLeaveRequestAsync(
        long leaveRequestId,
        DecideLeaveRequestRequest request,
        long userId,
        LeaveReviewAccess access,
        CancellationToken cancellationToken)
    {
        // The batch runs its own BEGIN/COMMIT, so no client transaction is opened on this
        // connection.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);

        // QuerySingleAsync needs exactly one row, which the final SELECT inside the batch supplies
        // after every update. A THROW in the batch reaches the caller as an exception from this
        // call instead. The terminal ledger step touches only leave types with TracksBalance=1. It
        // writes a Release only when a Reserve entry exists and no Release does yet. An Approved
        // result also writes a Consume unless one exists, so a 3-day request gets Release 3 and
        // Consume 3, keyed by YEAR(FromDate). The NOT EXISTS guards keep a repeated ledger step
        // from booking twice. ReviewedAt changes only on Approved, Rejected or Returned.
        return await connection.QuerySingleAsync<LeaveDecisionResponse>(new CommandDefinition(
            """
SET XACT_ABORT ON;
BEGIN TRANSACTION;

DECLARE @CurrentStatus nvarchar(20);
DECLARE @CurrentVersion binary(8);
DECLARE @CurrentStage nvarchar(30);
DECLARE @StageOrder int;
DECLARE @AssignedStaffId bigint;
DECLARE @ActorStaffId bigint=(SELECT staff.StaffID FROM security.AppUser appUser INNER JOIN core.Staff staff ON staff.PersonID=appUser.PersonID WHERE appUser.UserID=@UserId);
DECLARE @NextStage nvarchar(30);
DECLARE @NextStatus nvarchar(20);

SELECT @CurrentStatus = Status, @CurrentVersion = RowVersion, @CurrentStage=CurrentStage
FROM communication.LeaveRequest WITH (UPDLOCK, HOLDLOCK)
WHERE LeaveRequestID = @LeaveRequestId;

IF @CurrentStatus IS NULL THROW 51031, 'Leave request was not found.', 1;
IF @CurrentVersion <> @RowVersion THROW 51032, 'Leave request was changed by another user. Reload and try again.', 1;
IF @CurrentStatus <> N'Pending' THROW 51033, 'Only pending leave requests can be reviewed.', 1;

SELECT @StageOrder=StageOrder,@AssignedStaffId=AssignedStaffID
FROM communication.LeaveApprovalStage WITH (UPDLOCK,HOLDLOCK)
WHERE LeaveRequestID=@LeaveRequestId AND Status=N'Active';
IF @StageOrder IS NULL THROW 51037, 'This request has no active review stage.', 1;
IF @IsAdmin=0 AND NOT
(
    (@CurrentStage=N'Teacher' AND @CanReviewTeacher=1 AND (@AssignedStaffId IS NULL OR @AssignedStaffId=@ActorStaffId)) OR
    (@CurrentStage=N'HOD' AND @CanReviewHod=1) OR
    (@CurrentStage=N'HR' AND @CanReviewHr=1) OR
    (@CurrentStage=N'Principal' AND @CanReviewPrincipal=1)
) THROW 51038, 'You are not authorized for the active leave review stage.', 1;

SET @NextStatus=CASE @Decision WHEN N'Reject' THEN N'Rejected' WHEN N'Return' THEN N'Returned' ELSE N'Pending' END;

UPDATE communication.LeaveApprovalStage
SET Status=CASE @Decision WHEN N'Approve' THEN N'Approved' WHEN N'Reject' THEN N'Rejected' ELSE N'Returned' END,
    CompletedAt=SYSUTCDATETIME()
WHERE LeaveRequestID=@LeaveRequestId AND StageOrder=@StageOrder;

IF @Decision=N'Approve'
BEGIN
    SELECT TOP (1) @NextStage=StageKey
    FROM communication.LeaveApprovalStage
    WHERE LeaveRequestID=@LeaveRequestId AND StageOrder>@StageOrder AND Status=N'Waiting'
    ORDER BY StageOrder;

    IF @NextStage IS NULL SET @NextStatus=N'Approved';
    ELSE
        UPDATE communication.LeaveApprovalStage SET Status=N'Active',ActivatedAt=SYSUTCDATETIME()
        WHERE LeaveRequestID=@LeaveRequestId AND StageKey=@NextStage AND Status=N'Waiting';
END;

UPDATE communication.LeaveRequest
SET Status = @NextStatus,
    CurrentStage = @NextStage,
    ReviewedAt = CASE WHEN @NextStatus IN (N'Approved',N'Rejected',N'Returned') THEN SYSUTCDATETIME() ELSE ReviewedAt END
WHERE LeaveRequestID = @LeaveRequestId;

INSERT INTO communication.LeaveDecision
    (LeaveRequestID, Decision, FromStatus, ToStatus, StageKey, Comments, DecidedByUserID)
VALUES
    (@LeaveRequestId, @Decision, @CurrentStatus, @NextStatus, @CurrentStage, NULLIF(@Comments, N''), @UserId);

IF @NextStatus IN (N'Approved',N'Rejected',N'Returned')
BEGIN
    INSERT INTO communication.StaffLeaveLedger (StaffID,LeaveTypeID,EntitlementYear,LeaveRequestID,EntryType,Days,Notes,CreatedByUserID)
    SELECT request.StaffID,request.LeaveTypeID,YEAR(request.FromDate),request.LeaveRequestID,N'Release',request.DurationDays,N'Reservation released',@UserId
    FROM communication.LeaveRequest request
    INNER JOIN communication.LeaveType leaveType ON leaveType.LeaveTypeID=request.LeaveTypeID AND leaveType.TracksBalance=1
    WHERE request.LeaveRequestID=@LeaveRequestId
      AND EXISTS (SELECT 1 FROM communication.StaffLeaveLedger WHERE LeaveRequestID=@LeaveRequestId AND EntryType=N'Reserve')
      AND NOT EXISTS (SELECT 1 FROM communication.StaffLeaveLedger WHERE LeaveRequestID=@LeaveRequestId AND EntryType=N'Release');

    IF @NextStatus=N'Approved'
        INSERT INTO communication.StaffLeaveLedger (StaffID,LeaveTypeID,EntitlementYear,LeaveRequestID,EntryType,Days,Notes,CreatedByUserID)
        SELECT request.StaffID,request.LeaveTypeID,YEAR(request.FromDate),request.LeaveRequestID,N'Consume',request.DurationDays,N'Approved leave consumed',@UserId
        FROM communication.LeaveRequest request
        INNER JOIN communication.LeaveType leaveType ON leaveType.LeaveTypeID=request.LeaveTypeID AND leaveType.TracksBalance=1
        WHERE request.LeaveRequestID=@LeaveRequestId
          AND NOT EXISTS (SELECT 1 FROM communication.StaffLeaveLedger WHERE LeaveRequestID=@LeaveRequestId AND EntryType=N'Consume');
END;

SELECT LeaveRequestID AS LeaveRequestId, Status, ReviewedAt, RowVersion
FROM communication.LeaveRequest
WHERE LeaveRequestID = @LeaveRequestId;

COMMIT TRANSACTION;
""",
            new
            {
                LeaveRequestId = leaveRequestId,
                Decision = request.Decision.Trim(),
                Comments = request.Comments?.Trim(),
                request.RowVersion,
                UserId = userId,
                access.IsAdmin,
                access.CanReviewTeacher,
                access.CanReviewHod,
                access.CanReviewHr,
                access.CanReviewPrincipal
            },
            cancellationToken: cancellationToken)).ConfigureAwait(false);
    }


    /// <summary>
    /// Handles the nominated proxy's answer for a request in ProxyPending status. The caller is
    /// matched through AppUser to Staff and must own a Pending LeaveProxyCoverage row. The coverage
    /// update filters only on LeaveRequestID, so it sets the response on every coverage row of the
    /// request. Accepting activates the lowest-ordered Waiting stage and puts the request back to
    /// Pending at that stage. Declining returns the request, clears CurrentStage, stamps ReviewedAt
    /// and releases an existing Reserve once. The audit row always uses stage key 'Proxy' and
    /// records Approve or Return.
    /// </summary>
    public async Task<LeaveDecisionResponse> RespondLeaveProxyAsync(long leaveRequestId, RespondLeaveProxyRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The returned ReviewedAt falls back to the current UTC time through ISNULL. An accepted
        // request does not set ReviewedAt, so without the fallback it would come back NULL.
        // Comments are trimmed here, and the batch stores an empty string as NULL through NULLIF.
        return await connection.QuerySingleAsync<LeaveDecisionResponse>(new CommandDefinition(
            """
SET XACT_ABORT ON;
BEGIN TRANSACTION;
DECLARE @ActorStaffId bigint=(SELECT staff.StaffID FROM security.AppUser appUser INNER JOIN core.Staff staff ON staff.PersonID=appUser.PersonID WHERE appUser.UserID=@UserId);
DECLARE @CurrentVersion binary(8),@CurrentStatus nvarchar(20),@NextStage nvarchar(30);
SELECT @CurrentVersion=RowVersion,@CurrentStatus=Status FROM communication.LeaveRequest WITH (UPDLOCK,HOLDLOCK) WHERE LeaveRequestID=@LeaveRequestId;
IF @CurrentStatus IS NULL THROW 51031, 'Leave request was not found.', 1;
IF @CurrentVersion<>@RowVersion THROW 51032, 'Leave request was changed by another user. Reload and try again.', 1;
IF @CurrentStatus<>N'ProxyPending' THROW 51039, 'This request is not waiting for proxy coverage.', 1;
IF NOT EXISTS (SELECT 1 FROM communication.LeaveProxyCoverage WHERE LeaveRequestID=@LeaveRequestId AND ProxyStaffID=@ActorStaffId AND Status=N'Pending')
    THROW 51040, 'Only the nominated proxy can respond.', 1;

UPDATE communication.LeaveProxyCoverage SET Status=CASE WHEN @Accept=1 THEN N'Accepted' ELSE N'Declined' END,
    ResponseComments=NULLIF(@Comments,N''),RespondedByUserID=@UserId,RespondedAt=SYSUTCDATETIME()
WHERE LeaveRequestID=@LeaveRequestId;

IF @Accept=1
BEGIN
    SELECT TOP (1) @NextStage=StageKey FROM communication.LeaveApprovalStage WHERE LeaveRequestID=@LeaveRequestId AND Status=N'Waiting' ORDER BY StageOrder;
    UPDATE communication.LeaveApprovalStage SET Status=N'Active',ActivatedAt=SYSUTCDATETIME() WHERE LeaveRequestID=@LeaveRequestId AND StageKey=@NextStage AND Status=N'Waiting';
    UPDATE communication.LeaveRequest SET Status=N'Pending',CurrentStage=@NextStage WHERE LeaveRequestID=@LeaveRequestId;
END
ELSE
BEGIN
    UPDATE communication.LeaveRequest SET Status=N'Returned',CurrentStage=NULL,ReviewedAt=SYSUTCDATETIME() WHERE LeaveRequestID=@LeaveRequestId;
    INSERT INTO communication.StaffLeaveLedger (StaffID,LeaveTypeID,EntitlementYear,LeaveRequestID,EntryType,Days,Notes,CreatedByUserID)
    SELECT request.StaffID,request.LeaveTypeID,YEAR(request.FromDate),request.LeaveRequestID,N'Release',request.DurationDays,N'Proxy declined; reservation released',@UserId
    FROM communication.LeaveRequest request WHERE request.LeaveRequestID=@LeaveRequestId
      AND EXISTS (SELECT 1 FROM communication.StaffLeaveLedger WHERE LeaveRequestID=@LeaveRequestId AND EntryType=N'Reserve')
      AND NOT EXISTS (SELECT 1 FROM communication.StaffLeaveLedger WHERE LeaveRequestID=@LeaveRequestId AND EntryType=N'Release');
END;

INSERT INTO communication.LeaveDecision (LeaveRequestID,Decision,FromStatus,ToStatus,StageKey,Comments,DecidedByUserID)
VALUES (@LeaveRequestId,CASE WHEN @Accept=1 THEN N'Approve' ELSE N'Return' END,N'ProxyPending',CASE WHEN @Accept=1 THEN N'Pending' ELSE N'Returned' END,N'Proxy',NULLIF(@Comments,N''),@UserId);
SELECT LeaveRequestID AS LeaveRequestId,Status,ISNULL(ReviewedAt,SYSUTCDATETIME()) AS ReviewedAt,RowVersion FROM communication.LeaveRequest WHERE LeaveRequestID=@LeaveRequestId;
COMMIT TRANSACTION;
""",
            new { LeaveRequestId=leaveRequestId,request.Accept,Comments=request.Comments?.Trim(),request.RowVersion,UserId=userId },
            cancellationToken:cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Stores a message from a public sender and returns the new thread's generated ID. Status
    /// defaults to "Open" when it is null or whitespace; otherwise it is trimmed. Name, subject and
    /// body are trimmed, so a null value for any of them throws before the insert runs. Email and
    /// phone are passed through as given.
    /// </summary>
    public async Task<CommunicationEntityCreatedResponse> CreatePublicMessageThreadAsync(
        CreatePublicMessageThreadRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // OUTPUT INSERTED.ThreadID yields one row with one column, which ExecuteScalarAsync reads
        // as the new key.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            """
INSERT INTO communication.PublicMessageThread (
    SenderName, SenderEmail, SenderPhone, Subject, MessageBody, Status)
OUTPUT INSERTED.ThreadID
VALUES (
    @SenderName, @SenderEmail, @SenderPhone, @Subject, @MessageBody, @Status);
""",
            new
            {
                SenderName = request.SenderName.Trim(),
                request.SenderEmail,
                request.SenderPhone,
                Subject = request.Subject.Trim(),
                MessageBody = request.MessageBody.Trim(),
                Status = string.IsNullOrWhiteSpace(request.Status) ? "Open" : request.Status.Trim()
            },
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The response pairs the generated key with a fixed label naming the table it came from.
        return new CommunicationEntityCreatedResponse(id, "PublicMessageThread");
    }

    /// <summary>
    /// Inserts a staff reply and stamps the thread's LastReplyAt with the current UTC time, both
    /// inside one transaction. Either both changes persist or neither does. The reply body is
    /// trimmed, so a null body throws before any command runs.
    /// </summary>
    public async Task<CommunicationEntityCreatedResponse> CreatePublicMessageReplyAsync(
        CreatePublicMessageReplyRequest request,
        CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Both commands below pass this transaction explicitly, so they run inside it on this
        // connection.
        using var transaction = connection.BeginTransaction();

        // The generated ReplyID comes from the OUTPUT clause and is read as a scalar.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(
            """
INSERT INTO communication.PublicMessageReply (
    ThreadID, RepliedByStaffID, RepliedByPersonID, ReplyBody)
OUTPUT INSERTED.ReplyID
VALUES (
    @ThreadId, @RepliedByStaffId, @RepliedByPersonId, @ReplyBody);
""",
            new
            {
                request.ThreadId,
                request.RepliedByStaffId,
                request.RepliedByPersonId,
                ReplyBody = request.ReplyBody.Trim()
            },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // If this update fails, Commit is never reached, and disposing the uncommitted transaction
        // rolls back the reply insert too.
        await connection.ExecuteAsync(new CommandDefinition(
            """
UPDATE communication.PublicMessageThread
SET LastReplyAt = SYSUTCDATETIME()
WHERE ThreadID = @ThreadId;
""",
            new { request.ThreadId },
            transaction,
            cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The commit happens only after both commands have succeeded.
        transaction.Commit();
        return new CommunicationEntityCreatedResponse(id, "PublicMessageReply");
    }

    /// <summary>
    /// Builds a per-student view of currently taught subjects, each with its rank and its
    /// parent-teacher thread messages. canViewAll skips the parent and teacher filters in both
    /// result sets.
    /// </summary>
    public async Task<ParentEngagementDashboardResponse> GetParentEngagementDashboardAsync(long userId,bool canViewAll,CancellationToken cancellationToken)
    {
        using var connection=await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Both result sets use one round trip. Each student's enrollment is picked by preferring
        // one that has a subject assignment valid today, then the current academic year, then the
        // highest EnrollmentID. Ranking uses only published marks from the latest exam term per
        // subject within each campus, grade and academic year, so students with no marks in that
        // term are not ranked. DENSE_RANK gives tied percentages the same position, so 90, 90, 85 rank as 1,
        // 1, 2. A zero MaximumMarks yields a NULL percentage instead of a divide error. A row is
        // visible with CanViewAll, to a linked active parent, or to the assigned teacher.
        using var results=await connection.QueryMultipleAsync(new CommandDefinition("""
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @ParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId AND IsActive=1);
DECLARE @StaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId AND IsActive=1);
;WITH LatestEnrollment AS (
 SELECT enrollment.*,ROW_NUMBER() OVER(PARTITION BY enrollment.StudentID ORDER BY
    CASE WHEN EXISTS(SELECT 1 FROM academic.SubjectTeacherAssignment assignment WHERE assignment.AcademicYearID=enrollment.AcademicYearID AND assignment.CampusID=enrollment.CampusID AND assignment.GradeLevelID=enrollment.GradeLevelID AND (assignment.SectionID=enrollment.SectionID OR assignment.SectionID IS NULL) AND CAST(SYSUTCDATETIME() AS date) BETWEEN assignment.FromDate AND ISNULL(assignment.ToDate,'99991231')) THEN 0 ELSE 1 END,
    academicYear.IsCurrent DESC,enrollment.EnrollmentID DESC) rowNumber
 FROM core.StudentEnrollment enrollment INNER JOIN core.AcademicYear academicYear ON academicYear.AcademicYearID=enrollment.AcademicYearID
 WHERE enrollment.Status=N'Active'
), SubjectScores AS (
 SELECT mark.StudentID,exam.SubjectID,exam.ExamTermID,SUM(ISNULL(mark.TotalMarks,0)) ObtainedMarks,SUM(exam.MaxMarks) MaximumMarks,
  ROW_NUMBER() OVER(PARTITION BY mark.StudentID,exam.SubjectID ORDER BY exam.ExamTermID DESC) rowNumber
 FROM academic.ExamMark mark INNER JOIN academic.Exam exam ON exam.ExamID=mark.ExamID
 WHERE mark.IsPublished=1 AND exam.IsPublished=1 GROUP BY mark.StudentID,exam.SubjectID,exam.ExamTermID
), CohortScores AS (
 SELECT score.*,enrollment.AcademicYearID CohortYearID,enrollment.CampusID CohortCampusID,enrollment.GradeLevelID CohortGradeLevelID,
  MAX(score.ExamTermID) OVER(PARTITION BY enrollment.AcademicYearID,enrollment.CampusID,enrollment.GradeLevelID,score.SubjectID) LatestTermID
 FROM SubjectScores score INNER JOIN LatestEnrollment enrollment ON enrollment.StudentID=score.StudentID AND enrollment.rowNumber=1
), RankedScores AS (
 SELECT score.StudentID,score.SubjectID,CAST(score.ObtainedMarks*100.0/NULLIF(score.MaximumMarks,0) AS decimal(5,2)) Percentage,
  DENSE_RANK() OVER(PARTITION BY score.CohortYearID,score.CohortCampusID,score.CohortGradeLevelID,score.SubjectID ORDER BY score.ObtainedMarks*100.0/NULLIF(score.MaximumMarks,0) DESC) SubjectPosition
 FROM CohortScores score WHERE score.ExamTermID=score.LatestTermID
)
SELECT student.StudentID StudentId,student.StudentCode,LTRIM(RTRIM(CONCAT(studentPerson.FirstName,N' ',ISNULL(studentPerson.LastName,N'')))) StudentName,
 campus.CampusName,grade.GradeName,section.SectionName,subject.SubjectID SubjectId,subject.SubjectName,teacher.StaffID TeacherStaffId,
 LTRIM(RTRIM(CONCAT(teacherPerson.FirstName,N' ',ISNULL(teacherPerson.LastName,N'')))) TeacherName,
 CAST(rank.SubjectPosition AS int) SubjectPosition,rank.Percentage,thread.ThreadID ThreadId
FROM LatestEnrollment enrollment
INNER JOIN core.Student student ON student.StudentID=enrollment.StudentID
INNER JOIN core.Person studentPerson ON studentPerson.PersonID=student.PersonID
INNER JOIN core.Campus campus ON campus.CampusID=enrollment.CampusID INNER JOIN core.GradeLevel grade ON grade.GradeLevelID=enrollment.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID=enrollment.SectionID
INNER JOIN academic.SubjectTeacherAssignment assignment ON assignment.AcademicYearID=enrollment.AcademicYearID AND assignment.CampusID=enrollment.CampusID AND assignment.GradeLevelID=enrollment.GradeLevelID
 AND assignment.SubjectID IS NOT NULL AND (assignment.SectionID=enrollment.SectionID OR assignment.SectionID IS NULL) AND CAST(SYSUTCDATETIME() AS date) BETWEEN assignment.FromDate AND ISNULL(assignment.ToDate,'99991231')
INNER JOIN academic.Subject subject ON subject.SubjectID=assignment.SubjectID INNER JOIN core.Staff teacher ON teacher.StaffID=assignment.StaffID INNER JOIN core.Person teacherPerson ON teacherPerson.PersonID=teacher.PersonID
LEFT JOIN RankedScores rank ON rank.StudentID=student.StudentID AND rank.SubjectID=subject.SubjectID
LEFT JOIN core.ParentStudent parentStudent ON parentStudent.StudentID=student.StudentID AND parentStudent.ParentID=@ParentId AND parentStudent.IsActive=1
LEFT JOIN communication.ParentTeacherThread thread ON thread.StudentID=student.StudentID AND thread.SubjectID=subject.SubjectID AND thread.TeacherStaffID=teacher.StaffID AND (thread.ParentID=@ParentId OR @CanViewAll=1 OR @StaffId=teacher.StaffID)
WHERE enrollment.rowNumber=1 AND (@CanViewAll=1 OR parentStudent.ParentStudentID IS NOT NULL OR @StaffId=teacher.StaffID)
ORDER BY student.StudentCode,subject.SubjectName;

SELECT message.MessageID MessageId,message.SenderUserID SenderUserId,LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) SenderName,
 role.RoleName SenderRole,message.MessageBody,message.SentAt,message.ThreadID ThreadId
FROM communication.ParentTeacherMessage message INNER JOIN communication.ParentTeacherThread thread ON thread.ThreadID=message.ThreadID
INNER JOIN security.AppUser appUser ON appUser.UserID=message.SenderUserID LEFT JOIN core.Person person ON person.PersonID=appUser.PersonID
OUTER APPLY (SELECT TOP (1) appRole.RoleName FROM security.AppUserRole userRole INNER JOIN security.AppRole appRole ON appRole.RoleID=userRole.RoleID WHERE userRole.UserID=appUser.UserID ORDER BY appRole.RoleID) role
WHERE @CanViewAll=1 OR thread.ParentID=@ParentId OR thread.TeacherStaffID=@StaffId ORDER BY message.SentAt,message.MessageID;
""",new{UserId=userId,CanViewAll=canViewAll},cancellationToken:cancellationToken)).ConfigureAwait(false);
        // A GridReader must be read in query order, so the subject rows are taken and materialized
        // before the messages.
        var subjects=(await results.ReadAsync<ParentEngagementSubjectRow>().ConfigureAwait(false)).ToArray();
        // The message set repeats the visibility filter at thread level. Its OUTER APPLY picks the
        // sender's role with the lowest RoleID, and a sender with no role gets a null SenderRole.
        // GroupBy keeps source order, so each thread's list stays ordered by SentAt and then
        // MessageID. Messages whose thread matches no subject row are read but never attached.
        var messages=(await results.ReadAsync<ParentEngagementMessageRow>().ConfigureAwait(false)).GroupBy(row=>row.ThreadId)
            .ToDictionary(group=>group.Key,group=>(IReadOnlyCollection<ParentEngagementMessageResponse>)group.Select(row=>new ParentEngagementMessageResponse(row.MessageId,row.SenderUserId,row.SenderName,row.SenderRole,row.MessageBody,row.SentAt)).ToArray());

        // Subject rows are grouped by the student fields, and the anonymous key compares them by
        // value. Students therefore appear in the StudentCode order the SQL returns. A subject
        // without a thread, or with a thread that has no messages, gets an empty array rather than
        // null.
        return new ParentEngagementDashboardResponse(subjects.GroupBy(row=>new{row.StudentId,row.StudentCode,row.StudentName,row.CampusName,row.GradeName,row.SectionName})
            .Select(group=>new ParentEngagementStudentResponse(group.Key.StudentId,group.Key.StudentCode,group.Key.StudentName,group.Key.CampusName,group.Key.GradeName,group.Key.SectionName,
                (IReadOnlyCollection<ParentEngagementSubjectResponse>)group.Select(row=>new ParentEngagementSubjectResponse(row.SubjectId,row.SubjectName,row.TeacherStaffId,row.TeacherName,row.SubjectPosition,row.Percentage,row.ThreadId,
                    row.ThreadId is not null && messages.TryGetValue(row.ThreadId.Value,out var threadMessages)?threadMessages:Array.Empty<ParentEngagementMessageResponse>())).ToArray())).ToArray());
    }
}
