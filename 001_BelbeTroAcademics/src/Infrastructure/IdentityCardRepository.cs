/*
 * Stores identity card templates and reads the student data printed on the cards, using SQL Server
 * through Dapper helpers inherited from DapperRepository. The template methods keep one active
 * template marked as default. Save clears the other defaults when a template is made default, and
 * delete promotes another active template when it removes the default. Custom SQL error numbers
 * 51301 and 51302, and duplicate-key errors, are turned into InvalidOperationException with a
 * readable message. Template deletion is a soft delete that sets IsActive to 0, so every read
 * filters on IsActive=1.
 */
using Dapper;
using BelbeTro.Academics.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;
using Microsoft.Data.SqlClient;

namespace BelbeTro.Academics.Infrastructure;

/// <summary>
/// The primary constructor hands the connection factory to the DapperRepository base, whose
/// QueryAsync, QuerySingleOrDefaultAsync and ExecuteAsync helpers run every statement below.
/// </summary>
public sealed class IdentityCardRepository(IBelbeTroDbConnectionFactory factory) : DapperRepository(factory), IIdentityCardRepository
{
    /// <summary>
    /// The TemplateId alias and the CONVERT to datetime2(0) shape each row for
    /// IdentityCardTemplateResponse. SaveTemplateAsync repeats this column list inline, so a change
    /// here must be made there too.
    /// </summary>
    private const string TemplateSelect = """
SELECT TemplateID TemplateId, TemplateName, LayoutKey, AccentColor, CardTitle, FooterText, BackInstructions,
       CONVERT(datetime2(0), ValidUntil) ValidUntil, ShowPhoto, ShowBloodGroup, ShowBarcode, ShowParentName,
       ShowEmergencyPhone, ShowValidity, ShowBack, IsDefault, IsActive
FROM academic.IdentityCardTemplate
""";

    /// <summary>
    /// Returns active templates only, with the default first and the rest ordered by name.
    /// </summary>
    public async Task<IReadOnlyCollection<IdentityCardTemplateResponse>> GetTemplatesAsync(CancellationToken token)
    {
        return (await QueryAsync<IdentityCardTemplateResponse>($"""
{TemplateSelect}
WHERE IsActive=1
ORDER BY IsDefault DESC, TemplateName;
""", cancellationToken: token).ConfigureAwait(false)).ToArray();
    }

    /// <summary>
    /// A null or zero TemplateId inserts a new template, and any other value updates an existing
    /// active one. userId is written as the creator on insert and as the updater on both paths.
    /// </summary>
    public async Task<IdentityCardTemplateResponse> SaveTemplateAsync(SaveIdentityCardTemplateRequest request, long userId, CancellationToken token)
    {
        try
        {
            // When @IsDefault is 1, the batch first clears the flag on every other row. On insert
            // @Id is still null, so ISNULL(@Id,0) excludes only a row with ID 0. After the write,
            // if no active default remains, this template becomes default. For example, saving the
            // only active template with IsDefault=0 still leaves it marked as default.
            // SCOPE_IDENTITY() supplies the new ID, so the final SELECT returns the inserted row.
            return await QuerySingleOrDefaultAsync<IdentityCardTemplateResponse>("""
DECLARE @Id bigint=@TemplateId;
IF @IsDefault=1
    UPDATE academic.IdentityCardTemplate SET IsDefault=0 WHERE TemplateID<>ISNULL(@Id,0);
IF @Id IS NULL OR @Id=0
BEGIN
    INSERT INTO academic.IdentityCardTemplate
    (TemplateName,LayoutKey,AccentColor,CardTitle,FooterText,BackInstructions,ValidUntil,ShowPhoto,ShowBloodGroup,ShowBarcode,
     ShowParentName,ShowEmergencyPhone,ShowValidity,ShowBack,IsDefault,CreatedByUserID,UpdatedByUserID)
    VALUES
    (@TemplateName,@LayoutKey,@AccentColor,@CardTitle,@FooterText,@BackInstructions,@ValidUntil,@ShowPhoto,@ShowBloodGroup,@ShowBarcode,
     @ShowParentName,@ShowEmergencyPhone,@ShowValidity,@ShowBack,@IsDefault,@UserId,@UserId);
    SET @Id=SCOPE_IDENTITY();
END
ELSE
BEGIN
    IF NOT EXISTS (SELECT 1 FROM academic.IdentityCardTemplate WHERE TemplateID=@Id AND IsActive=1)
        THROW 51301, 'Identity card template was not found.', 1;
    UPDATE academic.IdentityCardTemplate
    SET TemplateName=@TemplateName, LayoutKey=@LayoutKey, AccentColor=@AccentColor, CardTitle=@CardTitle,
        FooterText=@FooterText, BackInstructions=@BackInstructions, ValidUntil=@ValidUntil, ShowPhoto=@ShowPhoto,
        ShowBloodGroup=@ShowBloodGroup, ShowBarcode=@ShowBarcode, ShowParentName=@ShowParentName,
        ShowEmergencyPhone=@ShowEmergencyPhone, ShowValidity=@ShowValidity, ShowBack=@ShowBack, IsDefault=@IsDefault,
        UpdatedAt=SYSUTCDATETIME(), UpdatedByUserID=@UserId
    WHERE TemplateID=@Id;
END
IF NOT EXISTS (SELECT 1 FROM academic.IdentityCardTemplate WHERE IsActive=1 AND IsDefault=1)
    UPDATE academic.IdentityCardTemplate SET IsDefault=1 WHERE TemplateID=@Id;
SELECT TemplateID TemplateId, TemplateName, LayoutKey, AccentColor, CardTitle, FooterText, BackInstructions,
       CONVERT(datetime2(0), ValidUntil) ValidUntil, ShowPhoto, ShowBloodGroup, ShowBarcode, ShowParentName,
       ShowEmergencyPhone, ShowValidity, ShowBack, IsDefault, IsActive
FROM academic.IdentityCardTemplate
WHERE TemplateID=@Id;
""", new
        {
            request.TemplateId,
            request.TemplateName,
            request.LayoutKey,
            request.AccentColor,
            request.CardTitle,
            request.FooterText,
            request.BackInstructions,
            request.ValidUntil,
            request.ShowPhoto,
            request.ShowBloodGroup,
            request.ShowBarcode,
            request.ShowParentName,
            request.ShowEmergencyPhone,
            request.ShowValidity,
            request.ShowBack,
            request.IsDefault,
            UserId = userId
        }, token).ConfigureAwait(false) ?? throw new InvalidOperationException("The identity card template could not be saved.");
        }
        catch (SqlException ex) when (ex.Number is 2601 or 2627)
        {
            // Error numbers 2601 and 2627 are SQL Server unique index and unique constraint
            // violations, reported here as a duplicate template name.
            throw new InvalidOperationException("A template with this name already exists.");
        }
        catch (SqlException ex) when (ex.Number is 51301 or 51302)
        {
            // The first SqlError carries the text passed to THROW, such as the not-found message,
            // and that text becomes the exception message.
            throw new InvalidOperationException(ex.Errors.Count > 0 ? ex.Errors[0].Message : ex.Message);
        }
    }

    /// <summary>
    /// Soft-deletes a template by clearing both IsActive and IsDefault on its row.
    /// </summary>
    public async Task DeleteTemplateAsync(long templateId, CancellationToken token)
    {
        try
        {
            // The count check runs before the update, so deleting the last active template is
            // refused with 51302. For example, with active templates A (default), B and C,
            // deleting A leaves no default, so B, first by TemplateName, is promoted.
            await ExecuteAsync("""
IF NOT EXISTS (SELECT 1 FROM academic.IdentityCardTemplate WHERE TemplateID=@TemplateId AND IsActive=1)
    THROW 51301, 'Identity card template was not found.', 1;
IF (SELECT COUNT(1) FROM academic.IdentityCardTemplate WHERE IsActive=1) <= 1
    THROW 51302, 'Keep at least one identity card template.', 1;
UPDATE academic.IdentityCardTemplate SET IsActive=0, IsDefault=0, UpdatedAt=SYSUTCDATETIME() WHERE TemplateID=@TemplateId;
IF NOT EXISTS (SELECT 1 FROM academic.IdentityCardTemplate WHERE IsActive=1 AND IsDefault=1)
    UPDATE academic.IdentityCardTemplate
    SET IsDefault=1
    WHERE TemplateID=(SELECT TOP (1) TemplateID FROM academic.IdentityCardTemplate WHERE IsActive=1 ORDER BY TemplateName);
""", new { TemplateId = templateId }, token).ConfigureAwait(false);
        }
        catch (SqlException ex) when (ex.Number is 51301 or 51302)
        {
            throw new InvalidOperationException(ex.Errors.Count > 0 ? ex.Errors[0].Message : ex.Message);
        }
    }

    public async Task<IReadOnlyCollection<IdentityCardStudentResponse>> GetPrintableStudentsAsync(long? campusId, long? gradeLevelId, long? sectionId, string? search, int take, CancellationToken token)
    {
        // CROSS APPLY takes the active enrollment with the highest EnrollmentID and drops students
        // who have none. The section join is LEFT, so students without a section still appear. The
        // guardian is chosen Father first, then Mother, then others, then by GuardianPriority, and
        // supplies the primary phone or, if that is blank, the secondary phone. A blank
        // BarcodeValue falls back to StudentCode. The photo is the newest document of type Photo.
        // Search matches a substring of the code, the first name, the last name or the trimmed
        // full name, so "Ana Lo" can match FirstName "Ana" and LastName "Lopez".
        return (await QueryAsync<IdentityCardStudentResponse>("""
SELECT TOP (@Take)
    s.StudentID StudentId,
    s.StudentCode,
    LTRIM(RTRIM(CONCAT(p.FirstName, N' ', ISNULL(p.LastName, N'')))) StudentName,
    e.RollNumber,
    c.CampusName,
    g.GradeName,
    sec.SectionName,
    CONVERT(datetime2(0), p.DateOfBirth) DateOfBirth,
    p.BloodGroup,
    p.Gender,
    guardian.ParentName,
    guardian.EmergencyPhone,
    ISNULL(NULLIF(LTRIM(RTRIM(s.BarcodeValue)), N''), s.StudentCode) BarcodeValue,
    photo.ContentType PhotoContentType,
    photo.FileContent PhotoContent
FROM core.Student s
JOIN core.Person p ON p.PersonID=s.PersonID
CROSS APPLY (
    SELECT TOP (1) e.RollNumber, e.CampusID, e.GradeLevelID, e.SectionID
    FROM core.StudentEnrollment e
    WHERE e.StudentID=s.StudentID AND e.Status=N'Active'
    ORDER BY e.EnrollmentID DESC
) e
JOIN core.Campus c ON c.CampusID=e.CampusID
JOIN core.GradeLevel g ON g.GradeLevelID=e.GradeLevelID
LEFT JOIN core.Section sec ON sec.SectionID=e.SectionID
OUTER APPLY (
    SELECT TOP (1)
           LTRIM(RTRIM(CONCAT(pp.FirstName, N' ', ISNULL(pp.LastName, N'')))) ParentName,
           COALESCE(NULLIF(LTRIM(RTRIM(pp.PrimaryPhone)), N''), NULLIF(LTRIM(RTRIM(pp.SecondaryPhone)), N'')) EmergencyPhone
    FROM core.ParentStudent ps
    JOIN core.Parent pr ON pr.ParentID=ps.ParentID
    JOIN core.Person pp ON pp.PersonID=pr.PersonID
    WHERE ps.StudentID=s.StudentID AND ps.IsActive=1
    ORDER BY CASE ps.RelationshipType WHEN N'Father' THEN 1 WHEN N'Mother' THEN 2 ELSE 3 END, ps.GuardianPriority, ps.ParentStudentID
) guardian
OUTER APPLY (
    SELECT TOP (1) sd.ContentType, sd.FileContent
    FROM core.StudentDocument sd
    WHERE sd.StudentID=s.StudentID AND sd.DocumentType=N'Photo'
    ORDER BY sd.StudentDocumentID DESC
) photo
WHERE ISNULL(s.IsDeactivated,0)=0
  AND (@CampusId IS NULL OR e.CampusID=@CampusId)
  AND (@GradeLevelId IS NULL OR e.GradeLevelID=@GradeLevelId)
  AND (@SectionId IS NULL OR e.SectionID=@SectionId)
  AND (
        @Search IS NULL
        OR s.StudentCode LIKE N'%' + @Search + N'%'
        OR p.FirstName LIKE N'%' + @Search + N'%'
        OR p.LastName LIKE N'%' + @Search + N'%'
        OR LTRIM(RTRIM(CONCAT(p.FirstName, N' ', ISNULL(p.LastName, N'')))) LIKE N'%' + @Search + N'%'
      )
ORDER BY c.CampusName, g.GradeName, sec.SectionName, e.RollNumber, s.StudentCode;
""", new { CampusId = campusId, GradeLevelId = gradeLevelId, SectionId = sectionId, Search = search, Take = take }, token).ConfigureAwait(false)).ToArray();
    }
}
