/*
 * Lists, streams and creates study materials shared with recipient groups, and issues numbered
 * school documents. Listing and download both splice the StudyMaterialVisibleSql predicate into
 * their queries, and each caller binds @IsSuperAdmin and @UserId for it. UserStaffSql goes in
 * front of a batch to turn the caller's user into @StaffId before later statements read it.
 * Creating a material writes the material row and its group rows inside one client-side
 * transaction. Issuing a document checks, numbers and inserts inside one server-side transaction,
 * then reads the printed view back in the same batch.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// Study materials shared with recipient groups, and issued school documents (leaving
/// certificates and experience letters).
/// </summary>
public sealed partial class AcademicRepository : DapperRepository, IAcademicRepository
{
    private const string UserStaffSql = "DECLARE @StaffId bigint=(SELECT st.StaffID FROM security.AppUser u INNER JOIN core.Staff st ON st.PersonID=u.PersonID WHERE u.UserID=@UserId);\n";

    /// <summary>
    /// A material is visible to a super admin, to users with access to its campus, and to members
    /// of a recipient group it is published to.
    /// </summary>
    private const string StudyMaterialVisibleSql = """
(@IsSuperAdmin = 1
 OR EXISTS (SELECT 1 FROM security.UserCampusAccess access WHERE access.UserID = @UserId AND access.CampusID = m.CampusID AND access.IsActive = 1)
 OR (m.IsPublished = 1 AND EXISTS (
    SELECT 1 FROM academic.StudyMaterialRecipientGroup grant_ INNER JOIN communication.RecipientGroupMember member ON member.RecipientGroupID = grant_.RecipientGroupID
    INNER JOIN security.AppUser u ON u.UserID = @UserId
    LEFT JOIN core.Student student ON student.StudentID = member.StudentID
    LEFT JOIN core.Parent parent ON parent.ParentID = member.ParentID
    LEFT JOIN core.Staff staff ON staff.StaffID = member.StaffID
    WHERE grant_.StudyMaterialID = m.StudyMaterialID
      AND (student.PersonID = u.PersonID OR parent.PersonID = u.PersonID OR staff.PersonID = u.PersonID))))
""";

    public async Task<IReadOnlyCollection<StudyMaterialResponse>> GetStudyMaterialsAsync(long? campusId, long? gradeLevelId, long? sectionId, long? subjectId, int take, long userId, bool isSuperAdmin, CancellationToken cancellationToken)
    {
        // HasDocument only tests FileContent for NULL, so the listing never reads the bytes.
        // GrantedGroupNames joins group names alphabetically with ", " through FOR XML PATH, and
        // STUFF strips the first separator. With two groups Art and Music it reads "Art, Music";
        // with no groups it is an empty string.
        var sql = UserStaffSql + $"""
SELECT TOP (@Take) m.StudyMaterialID AS MaterialId, m.Title, m.MaterialType, g.GradeName, ISNULL(sec.SectionName, N'All sections') AS SectionName,
       ISNULL(sub.SubjectName, N'General') AS SubjectName, m.FileName, m.ContentType, m.FileSizeBytes,
       CAST(CASE WHEN m.FileContent IS NULL THEN 0 ELSE 1 END AS bit) AS HasDocument, m.ExternalUrl, m.IsPublished,
       CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) AS StaffName,
       ISNULL(STUFF((SELECT N', ' + rg.GroupName FROM academic.StudyMaterialRecipientGroup grant_
            INNER JOIN communication.RecipientGroup rg ON rg.RecipientGroupID = grant_.RecipientGroupID
            WHERE grant_.StudyMaterialID = m.StudyMaterialID ORDER BY rg.GroupName FOR XML PATH(''), TYPE).value('.', 'nvarchar(max)'), 1, 2, N''), N'') AS GrantedGroupNames,
       CAST(CASE WHEN @IsSuperAdmin = 1 OR m.StaffID = @StaffId THEN 1 ELSE 0 END AS bit) AS CanManage
FROM academic.StudyMaterial m
INNER JOIN core.GradeLevel g ON g.GradeLevelID = m.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID = m.SectionID
LEFT JOIN academic.Subject sub ON sub.SubjectID = m.SubjectID
INNER JOIN core.Staff st ON st.StaffID = m.StaffID
INNER JOIN core.Person p ON p.PersonID = st.PersonID
WHERE (@CampusId IS NULL OR m.CampusID = @CampusId)
  AND (@GradeLevelId IS NULL OR m.GradeLevelID = @GradeLevelId)
  AND (@SectionId IS NULL OR m.SectionID IS NULL OR m.SectionID = @SectionId)
  AND (@SubjectId IS NULL OR m.SubjectID = @SubjectId)
  AND {StudyMaterialVisibleSql}
ORDER BY m.CreatedAt DESC, m.StudyMaterialID DESC;
""";
        // take is clamped before binding: 0 or a negative number returns one row, and 500 returns
        // 200.
        return await QueryAsync<StudyMaterialResponse>(sql, new
        {
            CampusId = campusId,
            GradeLevelId = gradeLevelId,
            SectionId = sectionId,
            SubjectId = subjectId,
            Take = Math.Clamp(take, 1, 200),
            UserId = userId,
            IsSuperAdmin = isSuperAdmin
        }, cancellationToken).ConfigureAwait(false);
    }

    public async Task<StudyMaterialDocumentResponse> GetStudyMaterialDocumentAsync(long materialId, long userId, bool canViewAll, CancellationToken cancellationToken)
    {
        var sql = $"""
SELECT m.FileName, m.ContentType, m.FileContent AS Content
FROM academic.StudyMaterial m
WHERE m.StudyMaterialID = @MaterialId AND m.FileContent IS NOT NULL
  AND {StudyMaterialVisibleSql};
""";
        return (await QuerySingleOrDefaultAsync<StudyMaterialDocumentResponse>(sql,
            new { MaterialId = materialId, UserId = userId, IsSuperAdmin = canViewAll }, cancellationToken).ConfigureAwait(false))!;
    }

    /// <summary>
    /// Stores the material under the caller's staff record together with its recipient groups. A
    /// caller without a staff record is refused.
    /// </summary>
    public async Task<AcademicEntityCreatedResponse> CreateStudyMaterialAsync(CreateStudyMaterialRequest request, long userId, CancellationToken cancellationToken)
    {
        // Every command below passes the transaction explicitly, because a connection with an open
        // transaction needs it on each command.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        try
        {
            // The staff lookup runs as a one-off batch. A NULL result throws before any write
            // happens, and the catch then rolls back the empty transaction.
            var staffId = await connection.ExecuteScalarAsync<long?>(new CommandDefinition(
                UserStaffSql + "SELECT @StaffId;",
                new { UserId = userId }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
                ?? throw new InvalidOperationException("Your account is not linked to a staff record, so it cannot publish study materials.");
            // A blank MaterialType becomes "Document", and a blank Description or ExternalUrl
            // becomes NULL. Title is trimmed with no null check. Without a File, all four file
            // columns stay NULL, which is what HasDocument tests. OUTPUT INSERTED returns the new
            // ID, which the group rows need.
            var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO academic.StudyMaterial (AcademicYearID, CampusID, GradeLevelID, SectionID, SubjectID, StaffID, Title, MaterialType, Description,
    ExternalUrl, FileName, ContentType, FileSizeBytes, FileContent, IsPublished)
OUTPUT INSERTED.StudyMaterialID
VALUES (@AcademicYearId, @CampusId, @GradeLevelId, @SectionId, @SubjectId, @StaffId, @Title, @MaterialType, @Description,
    @ExternalUrl, @FileName, @ContentType, @FileSizeBytes, @FileContent, @IsPublished);
""", new
            {
                request.AcademicYearId,
                request.CampusId,
                request.GradeLevelId,
                request.SectionId,
                request.SubjectId,
                StaffId = staffId,
                Title = request.Title.Trim(),
                MaterialType = string.IsNullOrWhiteSpace(request.MaterialType) ? "Document" : request.MaterialType.Trim(),
                Description = string.IsNullOrWhiteSpace(request.Description) ? null : request.Description.Trim(),
                ExternalUrl = string.IsNullOrWhiteSpace(request.ExternalUrl) ? null : request.ExternalUrl.Trim(),
                FileName = request.File?.FileName,
                ContentType = request.File?.ContentType,
                FileSizeBytes = request.File?.Content.LongLength,
                FileContent = request.File?.Content,
                request.IsPublished
            }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // A null list counts as empty, IDs of zero or less are dropped, and duplicates are
            // removed, so [3, 3, 0, 5] inserts groups 3 and 5.
            var groupIds = (request.RecipientGroupIds ?? []).Where(groupId => groupId > 0).Distinct().ToArray();
            if (groupIds.Length > 0)
            {
                // Dapper runs the INSERT once for each element of the sequence, all inside the
                // transaction.
                await connection.ExecuteAsync(new CommandDefinition(
                    "INSERT INTO academic.StudyMaterialRecipientGroup (StudyMaterialID, RecipientGroupID) VALUES (@StudyMaterialId, @RecipientGroupId);",
                    groupIds.Select(groupId => new { StudyMaterialId = id, RecipientGroupId = groupId }), transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            }
            // The commit comes after the group inserts, so a failing group insert also undoes the
            // material row.
            transaction.Commit();
            return new AcademicEntityCreatedResponse(id, "StudyMaterial");
        }
        catch
        {
            // The rollback covers a failure in any step, and the bare throw then rethrows the
            // original exception unchanged.
            transaction.Rollback();
            throw;
        }
    }

    /// <summary>
    /// Issues the document and returns it as printed. The number runs per type and year, e.g.
    /// SLC-2026-000004. A missing student or teacher raises 51160; a second leaving certificate
    /// for one student raises 51161.
    /// </summary>
    public async Task<SchoolDocumentResponse> IssueSchoolDocumentAsync(IssueSchoolDocumentRequest request, long userId, CancellationToken cancellationToken)
    {
        // XACT_ABORT ON makes any runtime error, the THROWs included, roll back the whole
        // transaction. UPDLOCK with HOLDLOCK keeps update and key-range locks on the rows it reads
        // until the commit, so a second issue reading the same range waits there. The sequence is
        // the count of same-type issues in the issue year plus one: after 41 letters that year,
        // the next gets 42, padded by RIGHT to 000042. Any type other than
        // SchoolLeavingCertificate gets the TEL prefix. StudentID is stored only for certificates
        // and StaffID only for letters. After the commit, COALESCE picks the student's person and
        // campus when a student is set, and the staff member's otherwise.
        const string sql = """
SET XACT_ABORT ON;
BEGIN TRANSACTION;
IF @DocumentType = N'SchoolLeavingCertificate' AND NOT EXISTS (SELECT 1 FROM core.Student WHERE StudentID = @StudentId)
    THROW 51160, 'The selected student was not found.', 1;
IF @DocumentType = N'TeacherExperienceLetter' AND NOT EXISTS (SELECT 1 FROM core.Staff WHERE StaffID = @StaffId)
    THROW 51160, 'The selected teacher was not found.', 1;
IF @DocumentType = N'SchoolLeavingCertificate' AND EXISTS (
    SELECT 1 FROM academic.CertificateIssue WITH (UPDLOCK, HOLDLOCK) WHERE DocumentType = @DocumentType AND StudentID = @StudentId)
    THROW 51161, 'A school leaving certificate has already been issued to this student.', 1;
DECLARE @Sequence int = (SELECT COUNT(*) + 1 FROM academic.CertificateIssue WITH (UPDLOCK, HOLDLOCK)
    WHERE DocumentType = @DocumentType AND YEAR(IssueDate) = YEAR(@IssueDate));
DECLARE @CertificateNumber nvarchar(40) = CONCAT(CASE WHEN @DocumentType = N'SchoolLeavingCertificate' THEN N'SLC' ELSE N'TEL' END,
    N'-', YEAR(@IssueDate), N'-', RIGHT(CONCAT(N'000000', @Sequence), 6));
DECLARE @IssueId bigint;
INSERT INTO academic.CertificateIssue (CertificateNumber, DocumentType, StudentID, StaffID, IssueDate, LeavingDate, ExperienceEndDate,
    Purpose, LeavingReason, Conduct, SignatoryName, SignatoryTitle, IssuedByUserID)
VALUES (@CertificateNumber, @DocumentType, CASE WHEN @DocumentType = N'SchoolLeavingCertificate' THEN @StudentId END,
    CASE WHEN @DocumentType = N'TeacherExperienceLetter' THEN @StaffId END, @IssueDate, @LeavingDate, @ExperienceEndDate,
    @Purpose, @LeavingReason, @Conduct, @SignatoryName, @SignatoryTitle, @UserId);
SET @IssueId = SCOPE_IDENTITY();
COMMIT TRANSACTION;
SELECT ci.CertificateIssueID AS IssueId, ci.CertificateNumber, ci.DocumentType, CONVERT(datetime2, ci.IssueDate) AS IssueDate,
       COALESCE(s.StudentCode, st.StaffCode) AS SubjectCode,
       CONCAT(p.FirstName, CASE WHEN p.LastName IS NULL THEN N'' ELSE N' ' + p.LastName END) AS SubjectName,
       c.CampusName, g.GradeName, sec.SectionName, d.DesignationName,
       CONVERT(datetime2, s.AdmissionDate) AS AdmissionDate, CONVERT(datetime2, ci.LeavingDate) AS LeavingDate,
       CONVERT(datetime2, st.JoinDate) AS JoinDate, CONVERT(datetime2, ci.ExperienceEndDate) AS ExperienceEndDate,
       ci.Purpose, ci.LeavingReason, ci.Conduct, p.Gender, ci.SignatoryName, ci.SignatoryTitle
FROM academic.CertificateIssue ci
LEFT JOIN core.Student s ON s.StudentID = ci.StudentID
LEFT JOIN core.Staff st ON st.StaffID = ci.StaffID
LEFT JOIN core.Person p ON p.PersonID = COALESCE(s.PersonID, st.PersonID)
LEFT JOIN core.Campus c ON c.CampusID = COALESCE(s.CurrentCampusID, st.CampusID)
LEFT JOIN core.GradeLevel g ON g.GradeLevelID = s.CurrentGradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID = s.CurrentSectionID
LEFT JOIN core.StaffDesignation d ON d.DesignationID = st.DesignationID
WHERE ci.CertificateIssueID = @IssueId;
""";
        // The final SELECT is the only result set, so QuerySingleAsync maps that row. A THROW in
        // the batch comes back as a database exception carrying 51160 or 51161.
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // DateOnly values are bound as midnight DateTime. A blank LeavingReason or Conduct becomes
        // NULL. Purpose and SignatoryTitle are trimmed but kept even when blank, and SignatoryName
        // is trimmed with no null check.
        return await connection.QuerySingleAsync<SchoolDocumentResponse>(new CommandDefinition(sql, new
        {
            request.DocumentType,
            request.StudentId,
            request.StaffId,
            IssueDate = request.IssueDate.ToDateTime(TimeOnly.MinValue),
            LeavingDate = request.LeavingDate?.ToDateTime(TimeOnly.MinValue),
            ExperienceEndDate = request.ExperienceEndDate?.ToDateTime(TimeOnly.MinValue),
            Purpose = request.Purpose?.Trim(),
            LeavingReason = string.IsNullOrWhiteSpace(request.LeavingReason) ? null : request.LeavingReason.Trim(),
            Conduct = string.IsNullOrWhiteSpace(request.Conduct) ? null : request.Conduct.Trim(),
            SignatoryName = request.SignatoryName.Trim(),
            SignatoryTitle = request.SignatoryTitle?.Trim(),
            UserId = userId
        }, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }
}
