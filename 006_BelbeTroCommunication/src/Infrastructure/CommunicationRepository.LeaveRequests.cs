/*
 * Creates leave requests and media asset records, each through one SQL statement or batch run by
 * Dapper on a freshly opened connection, and returns the new id paired with its entity's table
 * name. The leave batch first resolves the caller's person, staff, student and parent ids from the
 * user id. It then runs the permission, evidence, proxy and balance checks before any write.
 * Finally it builds the stage list in a table variable and copies it into the stored stages. A
 * media asset is a single metadata insert.
 */
using Dapper;
using BelbeTro.Communication.Contracts;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository
{
    /// <summary>
    /// Files a leave request with its review stages, optional proxy cover, evidence and balance
    /// reservation in one transaction. Student and Parent requests get a Teacher stage, assigned to
    /// the student's homeroom teacher when there is one; staff requests get an HOD stage (unless
    /// the leave is within HodReviewAfterDays and HR or the principal reviews) and an HR stage
    /// when the type asks for it; a Principal stage follows when the type asks for it. With a proxy
    /// the request waits as ProxyPending with every stage Waiting, which RespondLeaveProxyAsync
    /// later opens; otherwise it starts Pending at its first stage. A balance-tracked staff leave
    /// reserves its days, which DecideLeaveRequestAsync later releases or consumes. Without
    /// canCreateForOthers the caller may file only for themselves or an actively linked child.
    /// </summary>
    public async Task<CommunicationEntityCreatedResponse> CreateLeaveRequestAsync(
        CreateLeaveRequestRequest request,
        long? userId,
        bool canCreateForOthers,
        CancellationToken cancellationToken)
    {
        // Under XACT_ABORT a THROW rolls back the whole batch, and all checks come before the
        // first insert, so a rejected request leaves no rows. DurationDays counts both ends, so a
        // FromDate two days before ToDate gives 3. The balance is Credit, Adjustment and Release
        // minus Reserve and Consume for the FromDate year: credit 10 and reserve 4 leave 6, so a
        // 7-day request fails with 51043. The IDENTITY column numbers stages in insert order. With
        // HodAfterDays 2 and RequiresHr 1, a 2-day leave skips HOD and starts at HR, while a 3-day
        // one starts at HOD.
        const string sql = """
SET XACT_ABORT ON;
BEGIN TRANSACTION;
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @OwnStaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId);
DECLARE @OwnStudentId bigint=(SELECT StudentID FROM core.Student WHERE PersonID=@PersonId);
DECLARE @OwnParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId);
DECLARE @IsStudentRequest bit=CASE WHEN @StudentId IS NOT NULL THEN 1 ELSE 0 END;
DECLARE @DurationDays decimal(6,2)=DATEDIFF(day,@FromDate,@ToDate)+1;
DECLARE @AppliesToStudent bit,@AppliesToStaff bit,@RequiresEvidence bit,@EvidenceAfterDays decimal(6,2),
        @TracksBalance bit,@HodAfterDays decimal(6,2),@RequiresHr bit,@RequiresPrincipal bit;
SELECT @AppliesToStudent=AppliesToStudent,@AppliesToStaff=AppliesToStaff,@RequiresEvidence=RequiresEvidence,
       @EvidenceAfterDays=EvidenceRequiredAfterDays,@TracksBalance=TracksBalance,@HodAfterDays=HODReviewAfterDays,
       @RequiresHr=RequiresHrReview,@RequiresPrincipal=RequiresPrincipalReview
FROM communication.LeaveType WHERE LeaveTypeID=@LeaveTypeId AND IsActive=1;

IF @AppliesToStudent IS NULL OR (@IsStudentRequest=1 AND @AppliesToStudent=0) OR (@IsStudentRequest=0 AND @AppliesToStaff=0)
    THROW 51034,'Choose an active leave type that applies to this requester.',1;
IF @CanCreateForOthers=0 AND NOT (
    (@RequesterType=N'Student' AND @StudentId=@OwnStudentId)
    OR (@RequesterType=N'Parent' AND EXISTS (SELECT 1 FROM core.ParentStudent WHERE ParentID=@OwnParentId AND StudentID=@StudentId AND IsActive=1))
    OR (@RequesterType IN (N'Staff',N'Teacher') AND @StaffId=@OwnStaffId))
    THROW 51035,'You can request leave only for yourself or your own child.',1;
IF @RequiresEvidence=1 AND @EvidenceContent IS NULL AND (@EvidenceAfterDays IS NULL OR @DurationDays>@EvidenceAfterDays)
    THROW 51041,'This leave type requires supporting evidence.',1;
IF @ProxyStaffId IS NOT NULL AND (@IsStudentRequest=1 OR @ProxyStaffId=@StaffId
    OR NOT EXISTS (SELECT 1 FROM core.Staff WHERE StaffID=@ProxyStaffId AND IsActive=1))
    THROW 51042,'Choose another active staff member to cover this leave.',1;
IF @IsStudentRequest=0 AND @TracksBalance=1 AND ISNULL((
    SELECT SUM(CASE WHEN EntryType IN (N'Credit',N'Adjustment',N'Release') THEN Days WHEN EntryType IN (N'Reserve',N'Consume') THEN -Days ELSE 0 END)
    FROM communication.StaffLeaveLedger WHERE StaffID=@StaffId AND LeaveTypeID=@LeaveTypeId AND EntitlementYear=YEAR(@FromDate)),0)<@DurationDays
    THROW 51043,'Not enough leave balance for this request.',1;

DECLARE @Stages TABLE (StageOrder int IDENTITY(1,1),StageKey nvarchar(30),AssignedStaffID bigint NULL);
IF @IsStudentRequest=1
    INSERT INTO @Stages (StageKey,AssignedStaffID)
    SELECT N'Teacher',(SELECT TOP (1) assignment.StaffID
        FROM core.StudentEnrollment enrollment
        INNER JOIN academic.ClassTeacherAssignment assignment ON assignment.AcademicYearID=enrollment.AcademicYearID AND assignment.CampusID=enrollment.CampusID
            AND assignment.GradeLevelID=enrollment.GradeLevelID AND (assignment.SectionID IS NULL OR assignment.SectionID=enrollment.SectionID)
        WHERE enrollment.StudentID=@StudentId AND enrollment.Status=N'Active' AND assignment.IsHomeroomTeacher=1
          AND CAST(SYSUTCDATETIME() AS date) BETWEEN assignment.FromDate AND ISNULL(assignment.ToDate,'99991231')
        ORDER BY assignment.AssignmentID DESC);
ELSE
BEGIN
    IF @HodAfterDays IS NULL OR @DurationDays>@HodAfterDays OR (@RequiresHr=0 AND @RequiresPrincipal=0)
        INSERT INTO @Stages (StageKey) VALUES (N'HOD');
    IF @RequiresHr=1 INSERT INTO @Stages (StageKey) VALUES (N'HR');
END;
IF @RequiresPrincipal=1 INSERT INTO @Stages (StageKey) VALUES (N'Principal');
DECLARE @FirstStage nvarchar(30)=(SELECT StageKey FROM @Stages WHERE StageOrder=1);

INSERT INTO communication.LeaveRequest (RequestedByPersonID,StudentID,StaffID,RequesterType,FromDate,ToDate,Reason,Status,LeaveTypeID,DurationDays,CurrentStage,SubmittedAt)
VALUES (COALESCE(@PersonId,@RequestedByPersonId),@StudentId,@StaffId,@RequesterType,@FromDate,@ToDate,@Reason,
    CASE WHEN @ProxyStaffId IS NULL THEN N'Pending' ELSE N'ProxyPending' END,@LeaveTypeId,@DurationDays,
    CASE WHEN @ProxyStaffId IS NULL THEN @FirstStage END,SYSUTCDATETIME());
DECLARE @LeaveRequestId bigint=SCOPE_IDENTITY();

INSERT INTO communication.LeaveApprovalStage (LeaveRequestID,StageKey,StageOrder,Status,AssignedStaffID,ActivatedAt)
SELECT @LeaveRequestId,StageKey,StageOrder,
    CASE WHEN StageOrder=1 AND @ProxyStaffId IS NULL THEN N'Active' ELSE N'Waiting' END,AssignedStaffID,
    CASE WHEN StageOrder=1 AND @ProxyStaffId IS NULL THEN SYSUTCDATETIME() END
FROM @Stages;
IF @ProxyStaffId IS NOT NULL
    INSERT INTO communication.LeaveProxyCoverage (LeaveRequestID,ProxyStaffID,Status) VALUES (@LeaveRequestId,@ProxyStaffId,N'Pending');
IF @EvidenceContent IS NOT NULL
    INSERT INTO communication.LeaveDocument (LeaveRequestID,FileName,ContentType,FileSizeBytes,Content,UploadedAt)
    VALUES (@LeaveRequestId,@EvidenceFileName,@EvidenceContentType,@EvidenceFileSizeBytes,@EvidenceContent,SYSUTCDATETIME());
IF @IsStudentRequest=0 AND @TracksBalance=1
    INSERT INTO communication.StaffLeaveLedger (StaffID,LeaveTypeID,EntitlementYear,LeaveRequestID,EntryType,Days,Notes,CreatedByUserID)
    VALUES (@StaffId,@LeaveTypeId,YEAR(@FromDate),@LeaveRequestId,N'Reserve',@DurationDays,N'Leave requested',@UserId);
COMMIT TRANSACTION;
SELECT @LeaveRequestId;
""";
        // Dates go down as midnight DateTime values, as homework due dates do. The stored file name
        // drops any client-supplied directory part.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // ExecuteScalarAsync returns the first column of the first row, which here is the SELECT
        // that follows COMMIT. RequestedByPersonId is stored only when the user id maps to no
        // person, because the COALESCE prefers @PersonId. When Evidence is null, all four evidence
        // parameters are null, so the evidence check sees no content.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            UserId = userId,
            CanCreateForOthers = canCreateForOthers,
            request.RequestedByPersonId,
            request.StudentId,
            request.StaffId,
            RequesterType = request.RequesterType.Trim(),
            FromDate = request.FromDate.ToDateTime(TimeOnly.MinValue),
            ToDate = request.ToDate.ToDateTime(TimeOnly.MinValue),
            Reason = request.Reason.Trim(),
            request.LeaveTypeId,
            request.ProxyStaffId,
            EvidenceFileName = request.Evidence is null ? null : Path.GetFileName(request.Evidence.FileName),
            EvidenceContentType = request.Evidence?.ContentType,
            EvidenceFileSizeBytes = request.Evidence?.Content.LongLength,
            EvidenceContent = request.Evidence?.Content
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Pairs the new LeaveRequestID with the name of the table it belongs to.
        return new CommunicationEntityCreatedResponse(id, "LeaveRequest");
    }

    /// <summary>
    /// Records a media file kept at StoragePath; the bytes are not stored here.
    /// </summary>
    public async Task<CommunicationEntityCreatedResponse> CreateMediaAssetAsync(CreateMediaAssetRequest request, CancellationToken cancellationToken)
    {
        // The using declaration disposes the connection when the method returns, including when
        // the insert throws.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // OUTPUT INSERTED.AssetID hands back the identity created by this insert as the
        // statement's only result row, which ExecuteScalarAsync then reads.
        const string sql = """
INSERT INTO content.MediaAsset (
    FileName, OriginalFileName, ContentType, FileSizeBytes, StoragePath, IsPublic, UploadedByUserID)
OUTPUT INSERTED.AssetID
VALUES (
    @FileName, @OriginalFileName, @ContentType, @FileSizeBytes, @StoragePath, @IsPublic, @UploadedByUserId);
""";
        // Only FileName is trimmed. OriginalFileName, ContentType, size, path, the public flag and
        // the uploader go in as given. A null request.FileName makes Trim throw before any SQL
        // runs.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, new
        {
            FileName = request.FileName.Trim(), request.OriginalFileName, request.ContentType,
            request.FileSizeBytes, request.StoragePath, request.IsPublic, request.UploadedByUserId
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Pairs the new AssetID with the MediaAsset table name.
        return new CommunicationEntityCreatedResponse(id, "MediaAsset");
    }
}
