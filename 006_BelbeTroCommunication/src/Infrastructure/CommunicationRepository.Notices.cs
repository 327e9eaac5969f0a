/*
 * Reads and writes school communication data through Dapper on SQL Server: it deletes homework
 * along with its media asset, lists notices, counts unread ones and marks them read, manages leave
 * types and reports staff leave balances. The three notice methods repeat one audience rule inside
 * their SQL. A published post inside its publish window is visible when the caller can view all,
 * has active access to its campus, or reaches it as a whole-school post, a recipient-group member,
 * through their own or a linked child's active enrollment, or as staff. Each notice batch first
 * turns the user id into person, staff, student and parent ids held in local variables. Only the
 * homework delete runs its commands inside a transaction.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Communication.Infrastructure;

public sealed partial class CommunicationRepository : DapperRepository, ICommunicationRepository
{
    /// <summary>
    /// Returns true only when a homework row was actually removed. The caller must pass
    /// canManageAll or be the app user whose person is the homework's staff member. Otherwise
    /// nothing is deleted and false comes back. The asset id is read first, inside the same
    /// transaction, because the row that holds it is gone after the delete.
    /// </summary>
    public async Task<bool> DeleteHomeworkAssignmentAsync(long homeworkId, long userId, bool canManageAll, CancellationToken cancellationToken)
    {
        using IDbConnection connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using IDbTransaction transaction = connection.BeginTransaction();
        // The AppUser join matches only when @UserId belongs to the homework's staff person, so
        // appUser.UserID IS NOT NULL works as an ownership test. With @CanManageAll=1, any
        // existing homework id matches.
        const string findAssetSql = """
SELECT homework.AssetID FROM academic.HomeworkAssignment homework
LEFT JOIN core.Staff staff ON staff.StaffID=homework.StaffID
LEFT JOIN security.AppUser appUser ON appUser.PersonID=staff.PersonID AND appUser.UserID=@UserId
WHERE homework.HomeworkID=@HomeworkId AND (@CanManageAll=1 OR appUser.UserID IS NOT NULL);
""";
        // Null comes back both when no row matches and when the homework has no AssetID, so
        // assetId alone does not show that the homework exists. The delete's row count decides
        // that.
        long? assetId = await connection.ExecuteScalarAsync<long?>(new CommandDefinition(
            findAssetSql,
            new { HomeworkId = homeworkId, UserId = userId, CanManageAll = canManageAll },
            transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Uses the same ownership filter as the lookup, so the delete removes exactly the row the
        // lookup was allowed to see.
        const string deleteSql = """
DELETE homework FROM academic.HomeworkAssignment homework
LEFT JOIN core.Staff staff ON staff.StaffID=homework.StaffID
LEFT JOIN security.AppUser appUser ON appUser.PersonID=staff.PersonID AND appUser.UserID=@UserId
WHERE homework.HomeworkID=@HomeworkId AND (@CanManageAll=1 OR appUser.UserID IS NOT NULL);
""";
        int affected = await connection.ExecuteAsync(new CommandDefinition(
            deleteSql,
            new { HomeworkId = homeworkId, UserId = userId, CanManageAll = canManageAll },
            transaction,
            flags: CommandFlags.Buffered,
            cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Example: a teacher passing another teacher's homework id with canManageAll false deletes
        // 0 rows, so deleted is false and the asset is left alone.
        bool deleted = affected > 0;
        if (deleted && assetId.HasValue)
        {
            // Runs after the homework row is gone, so that row no longer refers to the asset. The
            // row count of this delete is not checked.
            await connection.ExecuteAsync(new CommandDefinition(
                "DELETE FROM content.MediaAsset WHERE AssetID=@AssetId;",
                new { AssetId = assetId.Value },
                transaction,
                flags: CommandFlags.Buffered,
                cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        // Reached only when every command succeeded. If one throws, the transaction is disposed
        // without a commit, so the homework and asset deletes take effect together or not at all.
        // A commit after zero affected rows changes nothing.
        transaction.Commit();
        return deleted;
    }

    /// <summary>
    /// With management set, every post is listed whatever its publish state, as long as it is
    /// unscoped by campus or the user has active access to its campus. Otherwise only posts that
    /// are published and inside their publish window are shown, and only when the user reaches them
    /// through campus access, a whole-school post, recipient-group membership, their own or a
    /// linked child's active enrollment, or staff campus. A recipient-group post is reached only
    /// through membership. A grade or section left null matches any grade or section. CanManage is worked out separately for each row.
    /// </summary>
    public async Task<IReadOnlyCollection<NoticeboardPostResponse>> GetNoticesAsync(long userId, bool canViewAll, bool management, int take, CancellationToken cancellationToken)
    {
        // Each DECLARE expects at most one matching row. A user with no AppUser, Staff, Student or
        // Parent row leaves that variable null, which switches off the membership, enrollment and
        // staff paths tied to it. AudienceLabel picks the most specific target: the group name,
        // else a campus / grade / section path with "All campuses" or "All grades" filling gaps,
        // else campus / grade, else the campus, else "Whole school". Example: no campus, grade
        // "Grade 5", section "B" gives "All campuses / Grade 5 / B". IsRead and ViewedAt come from
        // this user's view row, if any. Staff reach only posts with no grade, section or group,
        // either unscoped or on their own campus. The ORDER BY puts pinned posts first, then newer
        // PublishStart, with nulls last under DESC, and NoticeID breaks ties.
        const string sql = """
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @StaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId);
DECLARE @StudentId bigint=(SELECT StudentID FROM core.Student WHERE PersonID=@PersonId);
DECLARE @ParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId);
SELECT TOP (@Take)
    n.NoticeID AS NoticeId,
    n.Title,
    n.Body,
        n.CampusID AS CampusId,
    c.CampusName,
        n.GradeLevelID AS GradeLevelId,
        grade.GradeName,
        n.SectionID AS SectionId,
        section.SectionName,
        n.RecipientGroupID AS RecipientGroupId,
        recipientGroup.GroupName AS RecipientGroupName,
        CASE WHEN recipientGroup.GroupName IS NOT NULL THEN recipientGroup.GroupName
                 WHEN section.SectionName IS NOT NULL THEN CONCAT(ISNULL(c.CampusName,N'All campuses'),N' / ',ISNULL(grade.GradeName,N'All grades'),N' / ',section.SectionName)
                 WHEN grade.GradeName IS NOT NULL THEN CONCAT(ISNULL(c.CampusName,N'All campuses'),N' / ',grade.GradeName)
                 WHEN c.CampusName IS NOT NULL THEN c.CampusName ELSE N'Whole school' END AS AudienceLabel,
    n.PublishStart,
    n.PublishEnd,
    n.IsPinned,
    n.IsPublished,
    ma.StoragePath AS AssetPath,
    n.ActionUrl,
    n.ActionLabel,
    CAST(CASE WHEN viewed.NoticeViewID IS NULL THEN 0 ELSE 1 END AS bit) AS IsRead,
    viewed.ViewedAt,
    CAST(CASE WHEN @IsSuperAdmin=1 OR n.CreatedByStaffID=@StaffId OR (n.CampusID IS NOT NULL AND EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID=@UserId AND access.CampusID=n.CampusID AND access.IsActive=1)) THEN 1 ELSE 0 END AS bit) AS CanManage
FROM content.NoticeboardPost n
LEFT JOIN core.Campus c ON c.CampusID = n.CampusID
LEFT JOIN core.GradeLevel grade ON grade.GradeLevelID=n.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID=n.SectionID
LEFT JOIN communication.RecipientGroup recipientGroup ON recipientGroup.RecipientGroupID=n.RecipientGroupID
LEFT JOIN content.MediaAsset ma ON ma.AssetID = n.AssetID
LEFT JOIN content.NoticeboardPostView viewed ON viewed.NoticeID=n.NoticeID AND viewed.UserID=@UserId
WHERE ((@Management=1 AND (@IsSuperAdmin=1 OR n.CampusID IS NULL OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID=@UserId AND access.CampusID=n.CampusID AND access.IsActive=1))) OR (
n.IsPublished=1
AND (n.PublishStart IS NULL OR n.PublishStart<=SYSUTCDATETIME())
AND (n.PublishEnd IS NULL OR n.PublishEnd>=SYSUTCDATETIME())
AND (@IsSuperAdmin=1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID=@UserId AND access.CampusID=n.CampusID AND access.IsActive=1)
    OR (
        (n.CampusID IS NULL AND n.GradeLevelID IS NULL AND n.SectionID IS NULL AND n.RecipientGroupID IS NULL)
        OR EXISTS (
                SELECT 1 FROM communication.RecipientGroupMember member
                WHERE member.RecipientGroupID=n.RecipientGroupID
                    AND ((member.StudentID IS NOT NULL AND member.StudentID=@StudentId)
                        OR (member.ParentID IS NOT NULL AND member.ParentID=@ParentId)
                        OR (member.StaffID IS NOT NULL AND member.StaffID=@StaffId)))
        OR EXISTS (
                SELECT 1 FROM core.StudentEnrollment enrollment
                WHERE enrollment.StudentID=@StudentId AND enrollment.Status=N'Active'
                    AND n.RecipientGroupID IS NULL
                    AND (n.CampusID IS NULL OR enrollment.CampusID=n.CampusID)
                    AND (n.GradeLevelID IS NULL OR enrollment.GradeLevelID=n.GradeLevelID)
                    AND (n.SectionID IS NULL OR enrollment.SectionID=n.SectionID))
        OR EXISTS (
                SELECT 1 FROM core.ParentStudent parentStudent
                INNER JOIN core.StudentEnrollment enrollment ON enrollment.StudentID=parentStudent.StudentID AND enrollment.Status=N'Active'
                WHERE parentStudent.ParentID=@ParentId AND parentStudent.IsActive=1
                    AND n.RecipientGroupID IS NULL
                    AND (n.CampusID IS NULL OR enrollment.CampusID=n.CampusID)
                    AND (n.GradeLevelID IS NULL OR enrollment.GradeLevelID=n.GradeLevelID)
                    AND (n.SectionID IS NULL OR enrollment.SectionID=n.SectionID))
        OR (n.GradeLevelID IS NULL AND n.SectionID IS NULL AND n.RecipientGroupID IS NULL AND @StaffId IS NOT NULL
                AND (n.CampusID IS NULL OR EXISTS (SELECT 1 FROM core.Staff staff WHERE staff.StaffID=@StaffId AND staff.CampusID=n.CampusID)))
))))
ORDER BY n.IsPinned DESC, n.PublishStart DESC, n.NoticeID DESC;
""";
        // A take of zero or less falls back to 10; any positive take is passed to TOP unchanged.
        // canViewAll is bound as @IsSuperAdmin, which widens visibility in both branches and makes
        // CanManage true for every row.
        return (await QueryAsync<NoticeboardPostResponse>(sql, new
        {
            UserId = userId,
            IsSuperAdmin = canViewAll,
            Management = management,
            Take = take <= 0 ? 10 : take
        }, cancellationToken).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// Counts notices the user could see as an ordinary reader and has not yet viewed. It applies
    /// the same rule as the non-management branch of GetNoticesAsync, so it equals the number of
    /// rows that method returns with IsRead false, when management is off and take is large enough.
    /// </summary>
    public async Task<int> GetUnreadNoticeCountAsync(long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        // Unpublished posts and posts outside their window are never counted, even for callers who
        // can view all. The closing NOT EXISTS drops any post that already has a view row for this
        // user.
        const string sql = """
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @StaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId);
DECLARE @StudentId bigint=(SELECT StudentID FROM core.Student WHERE PersonID=@PersonId);
DECLARE @ParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId);
SELECT COUNT(*) FROM content.NoticeboardPost n
WHERE 
n.IsPublished=1
AND (n.PublishStart IS NULL OR n.PublishStart<=SYSUTCDATETIME())
AND (n.PublishEnd IS NULL OR n.PublishEnd>=SYSUTCDATETIME())
AND (@IsSuperAdmin=1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID=@UserId AND access.CampusID=n.CampusID AND access.IsActive=1)
    OR (
        (n.CampusID IS NULL AND n.GradeLevelID IS NULL AND n.SectionID IS NULL AND n.RecipientGroupID IS NULL)
        OR EXISTS (
                SELECT 1 FROM communication.RecipientGroupMember member
                WHERE member.RecipientGroupID=n.RecipientGroupID
                    AND ((member.StudentID IS NOT NULL AND member.StudentID=@StudentId)
                        OR (member.ParentID IS NOT NULL AND member.ParentID=@ParentId)
                        OR (member.StaffID IS NOT NULL AND member.StaffID=@StaffId)))
        OR EXISTS (
                SELECT 1 FROM core.StudentEnrollment enrollment
                WHERE enrollment.StudentID=@StudentId AND enrollment.Status=N'Active'
                    AND n.RecipientGroupID IS NULL
                    AND (n.CampusID IS NULL OR enrollment.CampusID=n.CampusID)
                    AND (n.GradeLevelID IS NULL OR enrollment.GradeLevelID=n.GradeLevelID)
                    AND (n.SectionID IS NULL OR enrollment.SectionID=n.SectionID))
        OR EXISTS (
                SELECT 1 FROM core.ParentStudent parentStudent
                INNER JOIN core.StudentEnrollment enrollment ON enrollment.StudentID=parentStudent.StudentID AND enrollment.Status=N'Active'
                WHERE parentStudent.ParentID=@ParentId AND parentStudent.IsActive=1
                    AND n.RecipientGroupID IS NULL
                    AND (n.CampusID IS NULL OR enrollment.CampusID=n.CampusID)
                    AND (n.GradeLevelID IS NULL OR enrollment.GradeLevelID=n.GradeLevelID)
                    AND (n.SectionID IS NULL OR enrollment.SectionID=n.SectionID))
        OR (n.GradeLevelID IS NULL AND n.SectionID IS NULL AND n.RecipientGroupID IS NULL AND @StaffId IS NOT NULL
                AND (n.CampusID IS NULL OR EXISTS (SELECT 1 FROM core.Staff staff WHERE staff.StaffID=@StaffId AND staff.CampusID=n.CampusID)))
))
AND NOT EXISTS (SELECT 1 FROM content.NoticeboardPostView viewed WHERE viewed.NoticeID=n.NoticeID AND viewed.UserID=@UserId);
""";
        using var connection=await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // COUNT(*) always returns a row, so the result is zero rather than null when nothing
        // matches. No transaction is involved.
        return await connection.ExecuteScalarAsync<int>(new CommandDefinition(sql,new{UserId=userId,IsSuperAdmin=canViewAll},flags:CommandFlags.Buffered,cancellationToken:cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Records a view only for a notice the user can see right now under the shared audience rule.
    /// It returns true when the notice is visible, whether it was newly marked or already read. It
    /// returns false for an unknown, unpublished, expired, not-yet-started or out-of-audience
    /// notice, and in that case writes nothing.
    /// </summary>
    public async Task<bool> MarkNoticeReadAsync(long noticeId, long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        // The inner IF NOT EXISTS makes a repeated call a no-op. For example, marking the same
        // notice twice leaves one view row and still returns 1. The outer IF checks the notice id
        // against the same conditions the list and count queries use.
        const string sql = """
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @StaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId);
DECLARE @StudentId bigint=(SELECT StudentID FROM core.Student WHERE PersonID=@PersonId);
DECLARE @ParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId);
IF EXISTS (SELECT 1 FROM content.NoticeboardPost n WHERE n.NoticeID=@NoticeId AND 
n.IsPublished=1
AND (n.PublishStart IS NULL OR n.PublishStart<=SYSUTCDATETIME())
AND (n.PublishEnd IS NULL OR n.PublishEnd>=SYSUTCDATETIME())
AND (@IsSuperAdmin=1 OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID=@UserId AND access.CampusID=n.CampusID AND access.IsActive=1)
    OR (
        (n.CampusID IS NULL AND n.GradeLevelID IS NULL AND n.SectionID IS NULL AND n.RecipientGroupID IS NULL)
        OR EXISTS (
                SELECT 1 FROM communication.RecipientGroupMember member
                WHERE member.RecipientGroupID=n.RecipientGroupID
                    AND ((member.StudentID IS NOT NULL AND member.StudentID=@StudentId)
                        OR (member.ParentID IS NOT NULL AND member.ParentID=@ParentId)
                        OR (member.StaffID IS NOT NULL AND member.StaffID=@StaffId)))
        OR EXISTS (
                SELECT 1 FROM core.StudentEnrollment enrollment
                WHERE enrollment.StudentID=@StudentId AND enrollment.Status=N'Active'
                    AND n.RecipientGroupID IS NULL
                    AND (n.CampusID IS NULL OR enrollment.CampusID=n.CampusID)
                    AND (n.GradeLevelID IS NULL OR enrollment.GradeLevelID=n.GradeLevelID)
                    AND (n.SectionID IS NULL OR enrollment.SectionID=n.SectionID))
        OR EXISTS (
                SELECT 1 FROM core.ParentStudent parentStudent
                INNER JOIN core.StudentEnrollment enrollment ON enrollment.StudentID=parentStudent.StudentID AND enrollment.Status=N'Active'
                WHERE parentStudent.ParentID=@ParentId AND parentStudent.IsActive=1
                    AND n.RecipientGroupID IS NULL
                    AND (n.CampusID IS NULL OR enrollment.CampusID=n.CampusID)
                    AND (n.GradeLevelID IS NULL OR enrollment.GradeLevelID=n.GradeLevelID)
                    AND (n.SectionID IS NULL OR enrollment.SectionID=n.SectionID))
        OR (n.GradeLevelID IS NULL AND n.SectionID IS NULL AND n.RecipientGroupID IS NULL AND @StaffId IS NOT NULL
                AND (n.CampusID IS NULL OR EXISTS (SELECT 1 FROM core.Staff staff WHERE staff.StaffID=@StaffId AND staff.CampusID=n.CampusID)))
)))
BEGIN
    IF NOT EXISTS (SELECT 1 FROM content.NoticeboardPostView WHERE NoticeID=@NoticeId AND UserID=@UserId)
        INSERT INTO content.NoticeboardPostView (NoticeID,UserID) VALUES (@NoticeId,@UserId);
    SELECT CAST(1 AS bit);
END
ELSE SELECT CAST(0 AS bit);
""";
        using var connection=await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // Both branches of the batch end in a single bit, which Dapper maps to the bool result.
        return await connection.ExecuteScalarAsync<bool>(new CommandDefinition(sql,new{NoticeId=noticeId,UserId=userId,IsSuperAdmin=canViewAll},flags:CommandFlags.Buffered,cancellationToken:cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// Lists only active leave types, sorted by name, for picking a type. HODReviewAfterDays is
    /// aliased so it binds to the response's HodReviewAfterDays property.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypesAsync(CancellationToken cancellationToken) =>
        (await QueryAsync<LeaveTypeResponse>("""
SELECT LeaveTypeID AS LeaveTypeId, LeaveTypeCode, LeaveTypeName, AppliesToStudent, AppliesToStaff,
       RequiresEvidence, EvidenceRequiredAfterDays, IsPaid, TracksBalance, AnnualEntitlementDays,
       HODReviewAfterDays AS HodReviewAfterDays, RequiresHrReview, RequiresPrincipalReview, IsActive
FROM communication.LeaveType
WHERE IsActive=1
ORDER BY LeaveTypeName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Unlike GetLeaveTypesAsync, this also returns inactive types, with active ones first because
    /// IsActive sorts DESC, then by name.
    /// </summary>
    public async Task<IReadOnlyCollection<LeaveTypeResponse>> GetLeaveTypeSettingsAsync(CancellationToken cancellationToken) =>
        (await QueryAsync<LeaveTypeResponse>(@"
SELECT LeaveTypeID AS LeaveTypeId,LeaveTypeCode,LeaveTypeName,AppliesToStudent,AppliesToStaff,
       RequiresEvidence,EvidenceRequiredAfterDays,IsPaid,TracksBalance,AnnualEntitlementDays,
       HODReviewAfterDays AS HodReviewAfterDays,RequiresHrReview,RequiresPrincipalReview,IsActive
FROM communication.LeaveType ORDER BY IsActive DESC,LeaveTypeName;",cancellationToken:cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// A null leaveTypeId inserts a new type; any other value updates that row. Both paths then
    /// read the row back, so the response shows what was stored. LeaveTypeCode and LeaveTypeName
    /// must be non-null because they are trimmed before binding.
    /// </summary>
    public async Task<LeaveTypeResponse> SaveLeaveTypeAsync(long? leaveTypeId, SaveLeaveTypeRequest request, CancellationToken cancellationToken)
    {
        using var connection=await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // SCOPE_IDENTITY() is written into @LeaveTypeId so the final SELECT finds the newly
        // inserted row. If an update targets an id with no row, the SELECT returns nothing and
        // QuerySingleAsync throws.
        const string sql="""
IF @LeaveTypeId IS NULL
BEGIN
    INSERT INTO communication.LeaveType
        (LeaveTypeCode,LeaveTypeName,AppliesToStudent,AppliesToStaff,RequiresEvidence,EvidenceRequiredAfterDays,IsPaid,TracksBalance,AnnualEntitlementDays,HODReviewAfterDays,RequiresHrReview,RequiresPrincipalReview,IsActive)
    VALUES
        (@LeaveTypeCode,@LeaveTypeName,@AppliesToStudent,@AppliesToStaff,@RequiresEvidence,@EvidenceRequiredAfterDays,@IsPaid,@TracksBalance,@AnnualEntitlementDays,@HodReviewAfterDays,@RequiresHrReview,@RequiresPrincipalReview,@IsActive);
    SET @LeaveTypeId=SCOPE_IDENTITY();
END
ELSE
BEGIN
    UPDATE communication.LeaveType SET LeaveTypeCode=@LeaveTypeCode,LeaveTypeName=@LeaveTypeName,
        AppliesToStudent=@AppliesToStudent,AppliesToStaff=@AppliesToStaff,RequiresEvidence=@RequiresEvidence,
        EvidenceRequiredAfterDays=@EvidenceRequiredAfterDays,IsPaid=@IsPaid,TracksBalance=@TracksBalance,
        AnnualEntitlementDays=@AnnualEntitlementDays,HODReviewAfterDays=@HodReviewAfterDays,
        RequiresHrReview=@RequiresHrReview,RequiresPrincipalReview=@RequiresPrincipalReview,IsActive=@IsActive
    WHERE LeaveTypeID=@LeaveTypeId;
END;
SELECT LeaveTypeID AS LeaveTypeId,LeaveTypeCode,LeaveTypeName,AppliesToStudent,AppliesToStaff,RequiresEvidence,
       EvidenceRequiredAfterDays,IsPaid,TracksBalance,AnnualEntitlementDays,HODReviewAfterDays AS HodReviewAfterDays,
       RequiresHrReview,RequiresPrincipalReview,IsActive
FROM communication.LeaveType WHERE LeaveTypeID=@LeaveTypeId;
""";
        // The code is trimmed and upper-cased, so " sick " is stored as "SICK"; the name is only
        // trimmed. AnnualEntitlementDays is sent only when TracksBalance is true. Otherwise null
        // is written, which clears any earlier value on an update.
        return await connection.QuerySingleAsync<LeaveTypeResponse>(new CommandDefinition(sql,new{
            LeaveTypeId=leaveTypeId,LeaveTypeCode=request.LeaveTypeCode.Trim().ToUpperInvariant(),
            LeaveTypeName=request.LeaveTypeName.Trim(),AppliesToStudent=request.AppliesToStudent,
            AppliesToStaff=request.AppliesToStaff,RequiresEvidence=request.RequiresEvidence,
            EvidenceRequiredAfterDays=request.EvidenceRequiredAfterDays,IsPaid=request.IsPaid,
            TracksBalance=request.TracksBalance,AnnualEntitlementDays=request.TracksBalance?request.AnnualEntitlementDays:null,
            HodReviewAfterDays=request.HodReviewAfterDays,RequiresHrReview=request.RequiresHrReview,
            RequiresPrincipalReview=request.RequiresPrincipalReview,IsActive=request.IsActive
        },flags:CommandFlags.Buffered,cancellationToken:cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// The cross join gives one row for each pair of an active staff member and an active,
    /// staff-applicable, balance-tracking leave type, even with no entitlement or ledger rows.
    /// Those pairs show zeros. EntitledDays comes from the entitlement table, while the other three
    /// figures sum ledger rows for the same year. Reserved is Reserve minus Release. Available is
    /// Credit plus Adjustment minus Reserve and Consume, plus Release. Example: Credit 20, Reserve
    /// 5, Release 2, Consume 3 gives reserved 3, consumed 3 and available 14. Staff lacking a
    /// Person or Campus row drop out through the inner joins. A null last name leaves a trailing
    /// space in StaffName.
    /// </summary>
    public async Task<IReadOnlyCollection<StaffLeaveEntitlementResponse>> GetStaffLeaveEntitlementsAsync(int year, CancellationToken cancellationToken) =>
        (await QueryAsync<StaffLeaveEntitlementResponse>("""
SELECT staff.StaffID AS StaffId,staff.StaffCode,CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')) AS StaffName,
       campus.CampusName,leaveType.LeaveTypeID AS LeaveTypeId,leaveType.LeaveTypeName,@Year AS EntitlementYear,
       ISNULL(entitlement.EntitledDays,0) AS EntitledDays,
       ISNULL(SUM(CASE WHEN ledger.EntryType=N'Reserve' THEN ledger.Days WHEN ledger.EntryType=N'Release' THEN -ledger.Days ELSE 0 END),0) AS ReservedDays,
       ISNULL(SUM(CASE WHEN ledger.EntryType=N'Consume' THEN ledger.Days ELSE 0 END),0) AS ConsumedDays,
       ISNULL(SUM(CASE WHEN ledger.EntryType IN (N'Credit',N'Adjustment') THEN ledger.Days WHEN ledger.EntryType IN (N'Reserve',N'Consume') THEN -ledger.Days WHEN ledger.EntryType=N'Release' THEN ledger.Days ELSE 0 END),0) AS AvailableDays
FROM core.Staff staff
INNER JOIN core.Person person ON person.PersonID=staff.PersonID
INNER JOIN core.Campus campus ON campus.CampusID=staff.CampusID
CROSS JOIN communication.LeaveType leaveType
LEFT JOIN communication.StaffLeaveEntitlement entitlement ON entitlement.StaffID=staff.StaffID AND entitlement.LeaveTypeID=leaveType.LeaveTypeID AND entitlement.EntitlementYear=@Year
LEFT JOIN communication.StaffLeaveLedger ledger ON ledger.StaffID=staff.StaffID AND ledger.LeaveTypeID=leaveType.LeaveTypeID AND ledger.EntitlementYear=@Year
WHERE staff.IsActive=1 AND leaveType.IsActive=1 AND leaveType.AppliesToStaff=1 AND leaveType.TracksBalance=1
GROUP BY staff.StaffID,staff.StaffCode,person.FirstName,person.LastName,campus.CampusName,leaveType.LeaveTypeID,leaveType.LeaveTypeName,entitlement.EntitledDays
ORDER BY campus.CampusName,StaffName,leaveType.LeaveTypeName;
""", new { Year = year }, cancellationToken).ConfigureAwait(false)).ToArray();
}
