/*
 * Reads and saves homework assignments and defines the SQL that decides who may see homework and
 * notices, using Dapper over connections from the shared base repository. Each read concatenates
 * the user-ID declarations, a SELECT, and the homework access predicate into one batch, so the
 * predicate can use @StaffId, @StudentId and @ParentId resolved from @UserId. Saving runs its
 * lookups, the optional file insert, the insert or update, and old-file removal in one
 * transaction. After committing, it reloads the row through the same visibility rules as the
 * reads.
 */
using Dapper;
using BelbeTro.Communication.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Communication.Infrastructure;

/// <summary>Provides parameterized Dapper access to communication data.</summary>
public sealed partial class CommunicationRepository(IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), ICommunicationRepository
{
    /// <summary>
    /// Null section, subject, group or asset still yields a row through the LEFT JOINs, while the
    /// INNER JOINs drop homework without a matching year, campus, grade, staff or person. StaffName
    /// trims the concatenation, so a missing last name gives "First " trimmed to "First". CanManage
    /// is true for super admins, the author, or users with active access to the homework's campus.
    /// </summary>
    private const string HomeworkAssignmentSelect = """
SELECT homework.HomeworkID AS HomeworkId, homework.AcademicYearID AS AcademicYearId,
       academicYear.YearName AS AcademicYearName, homework.CampusID AS CampusId, campus.CampusName,
       homework.GradeLevelID AS GradeLevelId, grade.GradeName, homework.SectionID AS SectionId,
       section.SectionName, homework.SubjectID AS SubjectId, subject.SubjectName,
       homework.StaffID AS StaffId, LTRIM(RTRIM(CONCAT(person.FirstName,N' ',ISNULL(person.LastName,N'')))) AS StaffName,
       homework.RecipientGroupID AS RecipientGroupId, recipientGroup.GroupName AS RecipientGroupName,
    homework.Title, homework.Details, homework.DueDate, homework.IsPublished,
    asset.OriginalFileName AS FileName, asset.ContentType, asset.FileSizeBytes,
    CAST(CASE WHEN asset.FileContent IS NOT NULL THEN 1 ELSE 0 END AS bit) AS HasDocument,
    CAST(CASE WHEN @IsSuperAdmin=1 OR homework.StaffID=@StaffId OR EXISTS (
        SELECT 1 FROM security.UserCampusAccess access
        WHERE access.UserID=@UserId AND access.CampusID=homework.CampusID AND access.IsActive=1) THEN 1 ELSE 0 END AS bit) AS CanManage
FROM academic.HomeworkAssignment homework
INNER JOIN core.AcademicYear academicYear ON academicYear.AcademicYearID=homework.AcademicYearID
INNER JOIN core.Campus campus ON campus.CampusID=homework.CampusID
INNER JOIN core.GradeLevel grade ON grade.GradeLevelID=homework.GradeLevelID
LEFT JOIN core.Section section ON section.SectionID=homework.SectionID
LEFT JOIN academic.Subject subject ON subject.SubjectID=homework.SubjectID
INNER JOIN core.Staff staff ON staff.StaffID=homework.StaffID
INNER JOIN core.Person person ON person.PersonID=staff.PersonID
LEFT JOIN communication.RecipientGroup recipientGroup ON recipientGroup.RecipientGroupID=homework.RecipientGroupID
LEFT JOIN content.MediaAsset asset ON asset.AssetID=homework.AssetID
""";

    private const string HomeworkAssignmentAccess = """
(@IsSuperAdmin=1 OR EXISTS (
    SELECT 1 FROM security.UserCampusAccess access
    WHERE access.UserID=@UserId AND access.CampusID=homework.CampusID AND access.IsActive=1)
 OR homework.StaffID=@StaffId OR (homework.IsPublished=1 AND (
    EXISTS (
        SELECT 1 FROM core.StudentEnrollment enrollment
        WHERE enrollment.StudentID=@StudentId AND enrollment.AcademicYearID=homework.AcademicYearID
          AND enrollment.CampusID=homework.CampusID AND enrollment.GradeLevelID=homework.GradeLevelID
          AND (homework.SectionID IS NULL OR enrollment.SectionID=homework.SectionID)
          AND enrollment.Status=N'Active')
    OR EXISTS (
        SELECT 1 FROM core.ParentStudent parentStudent
        INNER JOIN core.StudentEnrollment enrollment ON enrollment.StudentID=parentStudent.StudentID
        WHERE parentStudent.ParentID=@ParentId AND parentStudent.IsActive=1
          AND enrollment.AcademicYearID=homework.AcademicYearID AND enrollment.CampusID=homework.CampusID
          AND enrollment.GradeLevelID=homework.GradeLevelID
          AND (homework.SectionID IS NULL OR enrollment.SectionID=homework.SectionID)
          AND enrollment.Status=N'Active')
    OR EXISTS (
        SELECT 1 FROM communication.RecipientGroupMember member
        WHERE member.RecipientGroupID=homework.RecipientGroupID
          AND ((member.StudentID IS NOT NULL AND member.StudentID=@StudentId)
            OR (member.ParentID IS NOT NULL AND member.ParentID=@ParentId)
            OR (member.StaffID IS NOT NULL AND member.StaffID=@StaffId)))
)))
""";

    /// <summary>
    /// Each variable is NULL when no row matches. A scalar subquery returning more than one row
    /// raises an error and fails the whole batch.
    /// </summary>
    private const string HomeworkAssignmentUserDeclarations = """
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @StaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId);
DECLARE @StudentId bigint=(SELECT StudentID FROM core.Student WHERE PersonID=@PersonId);
DECLARE @ParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId);
""";

    /// <summary>
    /// Same declarations as the homework set, for use ahead of ActiveNoticeAccess.
    /// </summary>
    private const string NoticeUserDeclarations = """
DECLARE @PersonId bigint=(SELECT PersonID FROM security.AppUser WHERE UserID=@UserId);
DECLARE @StaffId bigint=(SELECT StaffID FROM core.Staff WHERE PersonID=@PersonId);
DECLARE @StudentId bigint=(SELECT StudentID FROM core.Student WHERE PersonID=@PersonId);
DECLARE @ParentId bigint=(SELECT ParentID FROM core.Parent WHERE PersonID=@PersonId);
""";

    /// <summary>
    /// Expects a notice aliased n plus the declared user variables. A notice is active only while
    /// published and inside its optional UTC window. A notice with all four targeting columns null
    /// reaches everyone. Staff see notices with no grade or section when the notice has no campus
    /// or matches their own campus.
    /// </summary>
    private const string ActiveNoticeAccess = """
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
                    AND (n.CampusID IS NULL OR enrollment.CampusID=n.CampusID)
                    AND (n.GradeLevelID IS NULL OR enrollment.GradeLevelID=n.GradeLevelID)
                    AND (n.SectionID IS NULL OR enrollment.SectionID=n.SectionID))
        OR EXISTS (
                SELECT 1 FROM core.ParentStudent parentStudent
                INNER JOIN core.StudentEnrollment enrollment ON enrollment.StudentID=parentStudent.StudentID AND enrollment.Status=N'Active'
                WHERE parentStudent.ParentID=@ParentId AND parentStudent.IsActive=1
                    AND (n.CampusID IS NULL OR enrollment.CampusID=n.CampusID)
                    AND (n.GradeLevelID IS NULL OR enrollment.GradeLevelID=n.GradeLevelID)
                    AND (n.SectionID IS NULL OR enrollment.SectionID=n.SectionID))
        OR (n.GradeLevelID IS NULL AND n.SectionID IS NULL AND @StaffId IS NOT NULL
                AND (n.CampusID IS NULL OR EXISTS (SELECT 1 FROM core.Staff staff WHERE staff.StaffID=@StaffId AND staff.CampusID=n.CampusID)))
))
""";

    public async Task<IReadOnlyCollection<HomeworkAssignmentResponse>> GetHomeworkAssignmentsAsync(long userId, bool canViewAll, CancellationToken cancellationToken)
        => (await QueryAsync<HomeworkAssignmentResponse>(HomeworkAssignmentUserDeclarations+HomeworkAssignmentSelect+" WHERE "+HomeworkAssignmentAccess+" ORDER BY homework.DueDate DESC, homework.HomeworkID DESC;", new { UserId=userId, IsSuperAdmin=canViewAll }, cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Returns null both when the ID does not exist and when the access predicate hides it, so
    /// callers cannot tell the two apart.
    /// </summary>
    public async Task<HomeworkAssignmentResponse?> GetHomeworkAssignmentAsync(long homeworkId, long userId, bool canViewAll, CancellationToken cancellationToken)
        => (await QueryAsync<HomeworkAssignmentResponse>(HomeworkAssignmentUserDeclarations+HomeworkAssignmentSelect+" WHERE homework.HomeworkID=@HomeworkId AND "+HomeworkAssignmentAccess+";", new { HomeworkId=homeworkId, UserId=userId, IsSuperAdmin=canViewAll }, cancellationToken).ConfigureAwait(false)).SingleOrDefault();

    /// <summary>
    /// The INNER JOIN and the FileContent test make the result null when no asset or no stored
    /// bytes exist. A missing content type falls back to application/octet-stream.
    /// </summary>
    public async Task<HomeworkAssignmentDocumentResponse?> GetHomeworkAssignmentDocumentAsync(long homeworkId, long userId, bool canViewAll, CancellationToken cancellationToken)
        => (await QueryAsync<HomeworkAssignmentDocumentResponse>(HomeworkAssignmentUserDeclarations+"""
SELECT asset.OriginalFileName AS FileName,ISNULL(asset.ContentType,N'application/octet-stream') AS ContentType,asset.FileContent AS Content
FROM academic.HomeworkAssignment homework
INNER JOIN content.MediaAsset asset ON asset.AssetID=homework.AssetID
WHERE homework.HomeworkID=@HomeworkId AND asset.FileContent IS NOT NULL AND
"""+HomeworkAssignmentAccess+";", new { HomeworkId=homeworkId, UserId=userId, IsSuperAdmin=canViewAll }, cancellationToken).ConfigureAwait(false)).SingleOrDefault();

    /// <summary>
    /// Every command uses the same transaction. Disposal rolls back uncommitted work, so an
    /// exception before Commit leaves no partial insert, update or orphaned asset.
    /// </summary>
    public async Task<HomeworkAssignmentResponse> SaveHomeworkAssignmentAsync(long? homeworkId, SaveHomeworkAssignmentRequest request, long userId, bool canManageAll, CancellationToken cancellationToken)
    {
        using var connection=await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction=connection.BeginTransaction();
        // Resolves the caller's staff record. It is stored as the author on insert and used for
        // the ownership checks below.
        var staffId=await connection.ExecuteScalarAsync<long?>(new CommandDefinition("""
SELECT staff.StaffID FROM security.AppUser appUser
INNER JOIN core.Staff staff ON staff.PersonID=appUser.PersonID
WHERE appUser.UserID=@UserId;
""",new{UserId=userId},transaction,commandType:System.Data.CommandType.Text,cancellationToken:cancellationToken)).ConfigureAwait(false);
        // Thrown before any write, so non-staff users cannot create or edit homework.
        if(staffId is null) throw new InvalidOperationException("The signed-in user is not linked to a staff record.");
        // Null when creating, when the row is missing or not manageable, or when the row has no
        // asset. That is why the existence check follows separately.
        var previousAssetId=homeworkId is null?null:await connection.ExecuteScalarAsync<long?>(new CommandDefinition("""
SELECT AssetID FROM academic.HomeworkAssignment
WHERE HomeworkID=@HomeworkId AND (@CanManageAll=1 OR StaffID=@StaffId);
""",new{HomeworkId=homeworkId,CanManageAll=canManageAll,StaffId=staffId.Value},transaction,commandType:System.Data.CommandType.Text,cancellationToken:cancellationToken)).ConfigureAwait(false);
        // Distinguishes an existing row with a null AssetID from a missing or unmanageable one.
        // Only the latter is rejected.
        if(homeworkId is not null && !await connection.ExecuteScalarAsync<bool>(new CommandDefinition("""
SELECT CAST(CASE WHEN EXISTS (SELECT 1 FROM academic.HomeworkAssignment WHERE HomeworkID=@HomeworkId AND (@CanManageAll=1 OR StaffID=@StaffId)) THEN 1 ELSE 0 END AS bit);
""",new{HomeworkId=homeworkId,CanManageAll=canManageAll,StaffId=staffId.Value},transaction,commandType:System.Data.CommandType.Text,cancellationToken:cancellationToken)).ConfigureAwait(false)) throw new InvalidOperationException("Assignment not found or you cannot manage it.");
        // Stays null when no file is supplied, which makes the UPDATE keep the current AssetID
        // through COALESCE.
        long? newAssetId=null;
        if(request.File is not null)
        {
            // A random GUID in "N" format is 32 hex digits, and the original extension is kept.
            // For example, "notes.pdf" becomes 32 hex digits followed by ".pdf".
            var storedName=$"{Guid.NewGuid():N}{Path.GetExtension(request.File.FileName)}";
            // Stores the bytes in the row itself with IsPublic 0. FileName drops any directory
            // portion of the upload name. The checksum is the SHA-256 as 64 uppercase hex
            // characters, and OUTPUT returns the new AssetID.
            newAssetId=await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO content.MediaAsset (FileName,OriginalFileName,ContentType,FileSizeBytes,StorageProvider,StoragePath,Checksum,IsPublic,UploadedByUserID,FileContent)
OUTPUT INSERTED.AssetID
VALUES (@StoredName,@FileName,@ContentType,@FileSizeBytes,N'Database',@StoragePath,@Checksum,0,@UserId,@Content);
""",new{StoredName=storedName,FileName=Path.GetFileName(request.File.FileName),request.File.ContentType,FileSizeBytes=request.File.Content.LongLength,StoragePath="database://homework/"+storedName,Checksum=Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(request.File.Content)),UserId=userId,request.File.Content},transaction,commandType:System.Data.CommandType.Text,cancellationToken:cancellationToken)).ConfigureAwait(false);
        }
        // A null @HomeworkId inserts with the caller as StaffID. Otherwise the update leaves
        // StaffID untouched, so the original author keeps ownership. Title is trimmed and must be
        // non-null. Whitespace-only details become NULL. A DateOnly due date is stored at
        // midnight.
        var savedId=await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
IF @HomeworkId IS NULL
BEGIN
    INSERT INTO academic.HomeworkAssignment (AcademicYearID,CampusID,GradeLevelID,SectionID,SubjectID,StaffID,RecipientGroupID,Title,Details,DueDate,IsPublished,AssetID)
    VALUES (@AcademicYearId,@CampusId,@GradeLevelId,@SectionId,@SubjectId,@StaffId,@RecipientGroupId,@Title,@Details,@DueDate,@IsPublished,@NewAssetId);
    SELECT CAST(SCOPE_IDENTITY() AS bigint);
END
ELSE
BEGIN
    UPDATE academic.HomeworkAssignment SET AcademicYearID=@AcademicYearId,CampusID=@CampusId,GradeLevelID=@GradeLevelId,
        SectionID=@SectionId,SubjectID=@SubjectId,RecipientGroupID=@RecipientGroupId,
        Title=@Title,Details=@Details,DueDate=@DueDate,IsPublished=@IsPublished,AssetID=COALESCE(@NewAssetId,AssetID)
    WHERE HomeworkID=@HomeworkId;
    SELECT @HomeworkId;
END;
""",new{HomeworkId=homeworkId,request.AcademicYearId,request.CampusId,request.GradeLevelId,request.SectionId,request.SubjectId,StaffId=staffId.Value,request.RecipientGroupId,Title=request.Title.Trim(),Details=string.IsNullOrWhiteSpace(request.Details)?null:request.Details.Trim(),DueDate=request.DueDate?.ToDateTime(TimeOnly.MinValue),request.IsPublished,NewAssetId=newAssetId},transaction,commandType:System.Data.CommandType.Text,cancellationToken:cancellationToken)).ConfigureAwait(false);
        // Runs only when a new file replaced an existing one. It comes after the UPDATE has
        // repointed AssetID, so the row no longer references the deleted asset.
        if(newAssetId is not null && previousAssetId is not null) await connection.ExecuteAsync(new CommandDefinition("DELETE FROM content.MediaAsset WHERE AssetID=@AssetId;",new{AssetId=previousAssetId.Value},transaction,commandType:System.Data.CommandType.Text,cancellationToken:cancellationToken)).ConfigureAwait(false);
        // Commits before the reload, because the reload opens its own query outside this
        // transaction.
        transaction.Commit();
        // canManageAll becomes @IsSuperAdmin in the read. The author branch matches @StaffId
        // otherwise, since inserts set StaffID to the caller.
        return (await GetHomeworkAssignmentAsync(savedId,userId,canManageAll,cancellationToken).ConfigureAwait(false))!;
    }
}
