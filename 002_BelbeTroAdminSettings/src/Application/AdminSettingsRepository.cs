/*
 * Reads and writes system settings and school master data through Dapper. Campus-bound lists
 * splice the CampusAccessFilter predicate into their WHERE through Access and bind @UserId and
 * @IsSuperAdmin as parameters. Single-statement creates go through InsertAsync, which returns the
 * id the SQL outputs. Plain updates go through UpdateAsync, which turns zero affected rows into an
 * exception. Staff and subject disciplines span two tables, so they use transactional save methods
 * shared by create and update, where a null id means insert. Deletes are chosen by entity key in
 * DeleteEntityAsync.
 */
using System.Data;
using Dapper;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.AdminSettings.Application;

/// <summary>
/// Settings live in admin.SystemSetting; master data in core.*, academic.* and inventory.*. Lists
/// that take userId and isSuperAdmin are narrowed to the caller's active rows in
/// security.UserCampusAccess unless the caller is a super admin.
/// </summary>
public sealed class AdminSettingsRepository(IBelbeTroDbConnectionFactory connectionFactory) : DapperRepository(connectionFactory), IAdminSettingsRepository
{
    private const string CampusAccessFilter = """
(@IsSuperAdmin = 1 OR EXISTS (
    SELECT 1 FROM security.UserCampusAccess access
    WHERE access.UserID = @UserId AND access.CampusID = {0} AND access.IsActive = 1))
""";

    /// <summary>
    /// The column name is spliced into the SQL text, so callers pass a literal column such as
    /// c.CampusID. The user id and super-admin flag still travel as parameters.
    /// </summary>
    private static string Access(string campusColumn) => string.Format(CampusAccessFilter, campusColumn);

    /// <summary>
    /// A null campusId matches only the global row, with CampusID NULL. A campus id matches only
    /// that campus's row, with no fallback to the global one. If several rows match, ORDER BY
    /// SettingID DESC with TOP (1) returns the most recently inserted.
    /// </summary>
    public async Task<SystemSettingResponse> GetAsync(string settingKey, string scope, long? campusId, CancellationToken cancellationToken)
    {
        // A missing setting comes back as null; the endpoints answer 404 for it.
        return (await QuerySingleOrDefaultAsync<SystemSettingResponse>("""
SELECT TOP (1) SettingKey, SettingValue, ValueType, Scope, IsEncrypted
FROM admin.SystemSetting
WHERE SettingKey = @SettingKey
  AND Scope = @Scope
  AND ((@CampusId IS NULL AND CampusID IS NULL) OR CampusID = @CampusId)
ORDER BY SettingID DESC;
""", new { SettingKey = settingKey, Scope = scope, CampusId = campusId }, cancellationToken).ConfigureAwait(false))!;
    }

    /// <summary>
    /// Keyed on setting key, scope and campus, with the same null-campus rule as GetAsync. A global
    /// setting and a campus setting with the same key therefore stay separate rows.
    /// </summary>
    public async Task<bool> UpsertAsync(UpsertSystemSettingRequest request, CancellationToken cancellationToken)
    {
        var affected = await ExecuteAsync("""
MERGE admin.SystemSetting AS target
USING (SELECT @SettingKey AS SettingKey, @Scope AS Scope, @CampusId AS CampusID) AS source
ON target.SettingKey = source.SettingKey AND target.Scope = source.Scope
   AND ((source.CampusID IS NULL AND target.CampusID IS NULL) OR target.CampusID = source.CampusID)
WHEN MATCHED THEN
    UPDATE SET SettingValue = @SettingValue, ValueType = @ValueType, IsEncrypted = @IsEncrypted
WHEN NOT MATCHED THEN
    INSERT (SettingKey, SettingValue, ValueType, Scope, CampusID, IsEncrypted)
    VALUES (@SettingKey, @SettingValue, @ValueType, @Scope, @CampusId, @IsEncrypted);
""", new { request.SettingKey, request.SettingValue, request.ValueType, request.Scope, request.CampusId, request.IsEncrypted }, cancellationToken).ConfigureAwait(false);
        // True for both an insert and an update. False only when the MERGE touched no row.
        return affected > 0;
    }

    /// <summary>
    /// Only active campuses, further narrowed to those the caller may access.
    /// </summary>
    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCampusOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => (await QueryAsync<MasterDataOptionResponse>($"""
SELECT c.CampusID AS Id, c.CampusName AS Name
FROM core.Campus c
WHERE c.IsActive = 1 AND {Access("c.CampusID")}
ORDER BY c.CampusName;
""", new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Grades, categories and years are not tied to a campus, so these option lists take no user
    /// and apply no access filter.
    /// </summary>
    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetGradeOptionsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<MasterDataOptionResponse>("""
SELECT GradeLevelID AS Id, GradeName AS Name FROM core.GradeLevel WHERE IsActive = 1 ORDER BY SortOrder, GradeName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCategoryOptionsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<MasterDataOptionResponse>("""
SELECT CategoryID AS Id, CategoryName AS Name FROM inventory.Category WHERE IsActive = 1 ORDER BY CategoryName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// All years, including past ones, with the current year first and the rest newest first.
    /// </summary>
    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetAcademicYearOptionsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<MasterDataOptionResponse>("""
SELECT AcademicYearID AS Id, YearName AS Name FROM core.AcademicYear ORDER BY IsCurrent DESC, StartDate DESC;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Reuses the cascading query and drops its campus and grade ids, so both lists share one
    /// access filter and one order.
    /// </summary>
    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => (await GetCascadingSectionOptionsAsync(userId, isSuperAdmin, cancellationToken).ConfigureAwait(false))
            .Select(static section => new MasterDataOptionResponse(section.Id, section.Name))
            .ToArray();

    /// <summary>
    /// Names read as 'Campus - Grade - Section' and are ordered by campus name, grade SortOrder and
    /// section name. The returned CampusId and GradeLevelId let a client narrow sections after
    /// picking a campus and grade.
    /// </summary>
    public async Task<IReadOnlyCollection<SectionOptionResponse>> GetCascadingSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => (await QueryAsync<SectionOptionResponse>($"""
SELECT sec.SectionID AS Id, CONCAT(c.CampusName, N' - ', g.GradeName, N' - ', sec.SectionName) AS Name, sec.CampusID AS CampusId, sec.GradeLevelID AS GradeLevelId
FROM core.Section sec
INNER JOIN core.Campus c ON c.CampusID = sec.CampusID
INNER JOIN core.GradeLevel g ON g.GradeLevelID = sec.GradeLevelID
WHERE sec.IsActive = 1 AND {Access("sec.CampusID")}
ORDER BY c.CampusName, g.SortOrder, sec.SectionName;
""", new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Inactive campuses are included here, unlike the options list. A missing City or Country
    /// comes back as an empty string instead of null.
    /// </summary>
    public async Task<IReadOnlyCollection<CampusResponse>> GetCampusesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => (await QueryAsync<CampusResponse>($"""
SELECT c.CampusID AS CampusId, c.CampusCode, c.CampusName, ISNULL(c.City, N'') AS City, ISNULL(c.Country, N'') AS Country, c.IsActive
FROM core.Campus c
WHERE {Access("c.CampusID")}
ORDER BY c.CampusName;
""", new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// StartDate and EndDate are converted to datetime2, so the date columns reach Dapper as
    /// date-time values.
    /// </summary>
    public async Task<IReadOnlyCollection<AcademicYearResponse>> GetAcademicYearsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<AcademicYearResponse>("""
SELECT AcademicYearID AS AcademicYearId, YearName, CONVERT(datetime2, StartDate) AS StartDate, CONVERT(datetime2, EndDate) AS EndDate, IsCurrent
FROM core.AcademicYear
ORDER BY StartDate DESC;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    public async Task<IReadOnlyCollection<GradeLevelResponse>> GetGradeLevelsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<GradeLevelResponse>("""
SELECT GradeLevelID AS GradeLevelId, GradeName, SortOrder, IsActive FROM core.GradeLevel ORDER BY SortOrder, GradeName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// The LEFT JOIN keeps sections with no discipline; their DisciplineId and DisciplineName come
    /// back null. Inactive sections are included.
    /// </summary>
    public async Task<IReadOnlyCollection<SectionResponse>> GetSectionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => (await QueryAsync<SectionResponse>($"""
SELECT sec.SectionID AS SectionId, sec.CampusID AS CampusId, c.CampusName, sec.GradeLevelID AS GradeLevelId, g.GradeName, sec.SectionName,
       sec.Capacity, sec.IsActive, sec.DisciplineID AS DisciplineId, d.DisciplineName
FROM core.Section sec
INNER JOIN core.Campus c ON c.CampusID = sec.CampusID
INNER JOIN core.GradeLevel g ON g.GradeLevelID = sec.GradeLevelID
LEFT JOIN academic.SubjectDiscipline d ON d.DisciplineID = sec.DisciplineID
WHERE {Access("sec.CampusID")}
ORDER BY c.CampusName, g.SortOrder, sec.SectionName;
""", new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false)).ToArray();

    public async Task<IReadOnlyCollection<SubjectResponse>> GetSubjectsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<SubjectResponse>("""
SELECT SubjectID AS SubjectId, SubjectCode, SubjectName, DefaultMaxMarks, IsPractical, IsActive FROM academic.Subject ORDER BY SubjectName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Two queries on one connection, stitched together in memory. The first returns the
    /// disciplines, each with the number of sections using it. The second returns every
    /// discipline-subject link.
    /// </summary>
    public async Task<IReadOnlyCollection<SubjectDisciplineResponse>> GetSubjectDisciplinesAsync(CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var disciplines = await connection.QueryAsync<DisciplineRow>(new CommandDefinition("""
SELECT d.DisciplineID AS DisciplineId, d.DisciplineCode, d.DisciplineName, d.Description, d.IsActive,
       (SELECT COUNT(1) FROM core.Section sec WHERE sec.DisciplineID = d.DisciplineID) AS SectionCount
FROM academic.SubjectDiscipline d
ORDER BY d.DisciplineName;
""", cancellationToken: cancellationToken)).ConfigureAwait(false);
        // ToLookup groups the links by discipline. Looking up a discipline with no links yields an
        // empty sequence rather than throwing.
        var subjects = (await connection.QueryAsync<DisciplineSubjectRow>(new CommandDefinition("""
SELECT ds.DisciplineID AS DisciplineId, s.SubjectID AS SubjectId, s.SubjectCode, s.SubjectName, ds.IsMandatory, ds.SortOrder
FROM academic.SubjectDisciplineSubject ds
INNER JOIN academic.Subject s ON s.SubjectID = ds.SubjectID
ORDER BY ds.SortOrder, s.SubjectName;
""", cancellationToken: cancellationToken)).ConfigureAwait(false)).ToLookup(static row => row.DisciplineId);

        return disciplines.Select(row =>
        {
            // Subjects keep the SortOrder-then-name order of the query, since a lookup keeps the
            // order in which rows arrived.
            var rows = subjects[row.DisciplineId].Select(static s => new SubjectDisciplineSubjectResponse(s.SubjectId, s.SubjectCode, s.SubjectName, s.IsMandatory, s.SortOrder)).ToArray();
            // The subject count is the length of the mapped array, so a discipline without links
            // reports 0 and an empty list.
            return new SubjectDisciplineResponse(row.DisciplineId, row.DisciplineCode, row.DisciplineName, row.Description, row.IsActive, rows.Length, row.SectionCount, rows);
        }).ToArray();
    }

    public async Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSubjectDisciplineOptionsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<MasterDataOptionResponse>("""
SELECT DisciplineID AS Id, DisciplineName AS Name FROM academic.SubjectDiscipline WHERE IsActive = 1 ORDER BY DisciplineName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    public async Task<IReadOnlyCollection<CategoryResponse>> GetCategoriesAsync(CancellationToken cancellationToken)
        => (await QueryAsync<CategoryResponse>("""
SELECT CategoryID AS CategoryId, CategoryName, ParentCategoryID AS ParentCategoryId, IsActive FROM inventory.Category ORDER BY CategoryName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Null contact person, phone and email come back as empty strings.
    /// </summary>
    public async Task<IReadOnlyCollection<SupplierResponse>> GetSuppliersAsync(CancellationToken cancellationToken)
        => (await QueryAsync<SupplierResponse>("""
SELECT SupplierID AS SupplierId, SupplierName, ISNULL(ContactPerson, N'') AS ContactPerson, ISNULL(Phone, N'') AS Phone, ISNULL(Email, N'') AS Email, IsActive
FROM inventory.Supplier
ORDER BY SupplierName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// Warehouses are filtered by the access rule of the campus they belong to.
    /// </summary>
    public async Task<IReadOnlyCollection<WarehouseResponse>> GetWarehousesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => (await QueryAsync<WarehouseResponse>($"""
SELECT w.WarehouseID AS WarehouseId, w.CampusID AS CampusId, c.CampusName, w.WarehouseName, ISNULL(w.Location, N'') AS Location, w.IsActive
FROM inventory.Warehouse w
INNER JOIN core.Campus c ON c.CampusID = w.CampusID
WHERE {Access("w.CampusID")}
ORDER BY c.CampusName, w.WarehouseName;
""", new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false)).ToArray();

    public async Task<IReadOnlyCollection<StaffDesignationResponse>> GetStaffDesignationsAsync(CancellationToken cancellationToken)
        => (await QueryAsync<StaffDesignationResponse>("""
SELECT DesignationID AS DesignationId, DesignationName, ISNULL(StaffCategory, N'') AS StaffCategory, IsTeachingStaff FROM core.StaffDesignation ORDER BY DesignationName;
""", cancellationToken: cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// StaffName adds a space and the last name only when LastName is non-empty, so a blank last
    /// name leaves no trailing space. A null BaseSalary reads as 0, and a staff member with no
    /// designation reads IsTeachingStaff as 0.
    /// </summary>
    public async Task<IReadOnlyCollection<StaffMemberResponse>> GetStaffMembersAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => (await QueryAsync<StaffMemberResponse>($"""
SELECT st.StaffID AS StaffId, st.PersonID AS PersonId, st.StaffCode, p.FirstName, p.LastName,
       CONCAT(p.FirstName, CASE WHEN ISNULL(p.LastName, N'') = N'' THEN N'' ELSE N' ' + p.LastName END) AS StaffName,
       p.Email, p.PrimaryPhone, st.CampusID AS CampusId, c.CampusName, st.DesignationID AS DesignationId, d.DesignationName,
       ISNULL(d.IsTeachingStaff, 0) AS IsTeachingStaff, CONVERT(datetime2, st.JoinDate) AS JoinDate, st.EmploymentStatus, st.SalaryMode,
       ISNULL(st.BaseSalary, 0) AS BaseSalary, st.BiometricEmployeeCode, st.IsActive, st.PrimarySubjectID AS PrimarySubjectId,
       sub.SubjectName AS PrimarySubjectName, st.AvailabilityTime
FROM core.Staff st
INNER JOIN core.Person p ON p.PersonID = st.PersonID
INNER JOIN core.Campus c ON c.CampusID = st.CampusID
LEFT JOIN core.StaffDesignation d ON d.DesignationID = st.DesignationID
LEFT JOIN academic.Subject sub ON sub.SubjectID = st.PrimarySubjectID
WHERE {Access("st.CampusID")}
ORDER BY c.CampusName, p.FirstName, p.LastName;
""", new { UserId = userId, IsSuperAdmin = isSuperAdmin }, cancellationToken).ConfigureAwait(false)).ToArray();

    /// <summary>
    /// The insert and the access grant run as one batch. The table variable captures the new id so
    /// it can feed both the access row and the final SELECT that InsertAsync returns. A
    /// createdByUserId of zero or below skips the grant.
    /// </summary>
    public async Task<CreatedEntityResponse> CreateCampusAsync(CreateCampusRequest request, long createdByUserId, CancellationToken cancellationToken)
    {
        // The creating user is given access to the new campus, so it shows in their campus-scoped lists.
        var id = await InsertAsync("""
DECLARE @Created TABLE (CampusID BIGINT);
INSERT INTO core.Campus (CampusCode, CampusName, City, Country, IsActive)
OUTPUT INSERTED.CampusID INTO @Created
VALUES (@CampusCode, @CampusName, @City, @Country, @IsActive);
IF @CreatedByUserId > 0
    INSERT INTO security.UserCampusAccess (UserID, CampusID, IsActive) SELECT @CreatedByUserId, CampusID, 1 FROM @Created;
SELECT CampusID FROM @Created;
""", new { request.CampusCode, request.CampusName, request.City, request.Country, request.IsActive, CreatedByUserId = createdByUserId }, cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.CampusName);
    }

    /// <summary>
    /// The reset runs before the insert, so the new row is not caught by its WHERE and ends up as
    /// the only current year.
    /// </summary>
    public async Task<CreatedEntityResponse> CreateAcademicYearAsync(CreateAcademicYearRequest request, CancellationToken cancellationToken)
    {
        // Only one year is current at a time.
        var id = await InsertAsync("""
IF @IsCurrent = 1 UPDATE core.AcademicYear SET IsCurrent = 0 WHERE IsCurrent = 1;
INSERT INTO core.AcademicYear (YearName, StartDate, EndDate, IsCurrent)
OUTPUT INSERTED.AcademicYearID
VALUES (@YearName, @StartDate, @EndDate, @IsCurrent);
""", YearParameters(0, request), cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.YearName);
    }

    public async Task<CreatedEntityResponse> CreateGradeLevelAsync(CreateGradeLevelRequest request, CancellationToken cancellationToken)
    {
        // The request object itself is the parameter set; Dapper binds its properties whose names
        // match the @ placeholders.
        var id = await InsertAsync("""
INSERT INTO core.GradeLevel (GradeName, SortOrder, IsActive) OUTPUT INSERTED.GradeLevelID VALUES (@GradeName, @SortOrder, @IsActive);
""", request, cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.GradeName);
    }

    public async Task<CreatedEntityResponse> CreateSectionAsync(CreateSectionRequest request, CancellationToken cancellationToken)
    {
        var id = await InsertAsync("""
INSERT INTO core.Section (CampusID, GradeLevelID, SectionName, Capacity, IsActive, DisciplineID)
OUTPUT INSERTED.SectionID
VALUES (@CampusId, @GradeLevelId, @SectionName, @Capacity, @IsActive, @DisciplineId);
""", request, cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.SectionName);
    }

    public async Task<CreatedEntityResponse> CreateSubjectAsync(CreateSubjectRequest request, CancellationToken cancellationToken)
    {
        var id = await InsertAsync("""
INSERT INTO academic.Subject (SubjectCode, SubjectName, DefaultMaxMarks, IsPractical, IsActive)
OUTPUT INSERTED.SubjectID
VALUES (@SubjectCode, @SubjectName, @DefaultMaxMarks, @IsPractical, @IsActive);
""", request, cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.SubjectName);
    }

    /// <summary>
    /// Passing a null id makes the shared save insert instead of update.
    /// </summary>
    public Task<CreatedEntityResponse> CreateSubjectDisciplineAsync(CreateSubjectDisciplineRequest request, CancellationToken cancellationToken)
        => SaveSubjectDisciplineAsync(null, request, cancellationToken);

    public async Task<CreatedEntityResponse> CreateCategoryAsync(CreateCategoryRequest request, CancellationToken cancellationToken)
    {
        var id = await InsertAsync("""
INSERT INTO inventory.Category (CategoryName, ParentCategoryID, IsActive) OUTPUT INSERTED.CategoryID VALUES (@CategoryName, @ParentCategoryId, @IsActive);
""", request, cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.CategoryName);
    }

    public async Task<CreatedEntityResponse> CreateSupplierAsync(CreateSupplierRequest request, CancellationToken cancellationToken)
    {
        var id = await InsertAsync("""
INSERT INTO inventory.Supplier (SupplierName, ContactPerson, Phone, Email, Address, IsActive)
OUTPUT INSERTED.SupplierID
VALUES (@SupplierName, @ContactPerson, @Phone, @Email, @Address, @IsActive);
""", request, cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.SupplierName);
    }

    public async Task<CreatedEntityResponse> CreateWarehouseAsync(CreateWarehouseRequest request, CancellationToken cancellationToken)
    {
        var id = await InsertAsync("""
INSERT INTO inventory.Warehouse (CampusID, WarehouseName, Location, IsActive) OUTPUT INSERTED.WarehouseID VALUES (@CampusId, @WarehouseName, @Location, @IsActive);
""", request, cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.WarehouseName);
    }

    public async Task<CreatedEntityResponse> CreateStaffDesignationAsync(CreateStaffDesignationRequest request, CancellationToken cancellationToken)
    {
        // The duplicate check runs before the insert on its own connection. It compares the
        // trimmed name, which is also what DesignationParameters stores.
        await EnsureDesignationNameFreeAsync(0, request, cancellationToken).ConfigureAwait(false);
        var id = await InsertAsync("""
INSERT INTO core.StaffDesignation (DesignationName, StaffCategory, IsTeachingStaff)
OUTPUT INSERTED.DesignationID
VALUES (@DesignationName, @StaffCategory, @IsTeachingStaff);
""", DesignationParameters(0, request), cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.DesignationName);
    }

    public async Task<CreatedEntityResponse> CreateTransportationRouteAsync(CreateTransportationRouteRequest request, CancellationToken cancellationToken)
    {
        var id = await InsertAsync("""
INSERT INTO core.TransportationRoute (CampusID, RouteName, RouteFee, IsActive) OUTPUT INSERTED.TransportationRouteID VALUES (@CampusId, @RouteName, @RouteFee, @IsActive);
""", request, cancellationToken).ConfigureAwait(false);
        return new CreatedEntityResponse(id, request.RouteName);
    }

    /// <summary>
    /// Passing a null id makes SaveStaffAsync insert a new person and staff row.
    /// </summary>
    public Task<CreatedEntityResponse> CreateStaffAsync(CreateStaffRequest request, CancellationToken cancellationToken)
        => SaveStaffAsync(null, request, cancellationToken);

    /// <summary>
    /// UpdateAsync throws when no campus has this id. The request's CampusName becomes the returned
    /// name.
    /// </summary>
    public Task<CreatedEntityResponse> UpdateCampusAsync(long campusId, CreateCampusRequest request, CancellationToken cancellationToken)
        => UpdateAsync("Campus", campusId, request.CampusName, """
UPDATE core.Campus SET CampusCode = @CampusCode, CampusName = @CampusName, City = @City, Country = @Country, IsActive = @IsActive WHERE CampusID = @Id;
""", new { Id = campusId, request.CampusCode, request.CampusName, request.City, request.Country, request.IsActive }, cancellationToken);

    /// <summary>
    /// Other current years are cleared first, excluding this one, so saving the current year again
    /// keeps it current.
    /// </summary>
    public Task<CreatedEntityResponse> UpdateAcademicYearAsync(long academicYearId, CreateAcademicYearRequest request, CancellationToken cancellationToken)
        => UpdateAsync("Academic year", academicYearId, request.YearName, """
IF @IsCurrent = 1 UPDATE core.AcademicYear SET IsCurrent = 0 WHERE IsCurrent = 1 AND AcademicYearID <> @Id;
UPDATE core.AcademicYear SET YearName = @YearName, StartDate = @StartDate, EndDate = @EndDate, IsCurrent = @IsCurrent WHERE AcademicYearID = @Id;
""", YearParameters(academicYearId, request), cancellationToken);

    public Task<CreatedEntityResponse> UpdateGradeLevelAsync(long gradeLevelId, CreateGradeLevelRequest request, CancellationToken cancellationToken)
        => UpdateAsync("Grade level", gradeLevelId, request.GradeName, """
UPDATE core.GradeLevel SET GradeName = @GradeName, SortOrder = @SortOrder, IsActive = @IsActive WHERE GradeLevelID = @Id;
""", new { Id = gradeLevelId, request.GradeName, request.SortOrder, request.IsActive }, cancellationToken);

    public Task<CreatedEntityResponse> UpdateSectionAsync(long sectionId, CreateSectionRequest request, CancellationToken cancellationToken)
        => UpdateAsync("Section", sectionId, request.SectionName, """
UPDATE core.Section
SET CampusID = @CampusId, GradeLevelID = @GradeLevelId, SectionName = @SectionName, Capacity = @Capacity, IsActive = @IsActive, DisciplineID = @DisciplineId
WHERE SectionID = @Id;
""", new { Id = sectionId, request.CampusId, request.GradeLevelId, request.SectionName, request.Capacity, request.IsActive, request.DisciplineId }, cancellationToken);

    public Task<CreatedEntityResponse> UpdateSubjectAsync(long subjectId, CreateSubjectRequest request, CancellationToken cancellationToken)
        => UpdateAsync("Subject", subjectId, request.SubjectName, """
UPDATE academic.Subject
SET SubjectCode = @SubjectCode, SubjectName = @SubjectName, DefaultMaxMarks = @DefaultMaxMarks, IsPractical = @IsPractical, IsActive = @IsActive
WHERE SubjectID = @Id;
""", new { Id = subjectId, request.SubjectCode, request.SubjectName, request.DefaultMaxMarks, request.IsPractical, request.IsActive }, cancellationToken);

    public Task<CreatedEntityResponse> UpdateSubjectDisciplineAsync(long disciplineId, CreateSubjectDisciplineRequest request, CancellationToken cancellationToken)
        => SaveSubjectDisciplineAsync(disciplineId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateCategoryAsync(long categoryId, CreateCategoryRequest request, CancellationToken cancellationToken)
        => UpdateAsync("Category", categoryId, request.CategoryName, """
UPDATE inventory.Category SET CategoryName = @CategoryName, ParentCategoryID = @ParentCategoryId, IsActive = @IsActive WHERE CategoryID = @Id;
""", new { Id = categoryId, request.CategoryName, request.ParentCategoryId, request.IsActive }, cancellationToken);

    public Task<CreatedEntityResponse> UpdateSupplierAsync(long supplierId, CreateSupplierRequest request, CancellationToken cancellationToken)
        => UpdateAsync("Supplier", supplierId, request.SupplierName, """
UPDATE inventory.Supplier
SET SupplierName = @SupplierName, ContactPerson = @ContactPerson, Phone = @Phone, Email = @Email, Address = @Address, IsActive = @IsActive
WHERE SupplierID = @Id;
""", new { Id = supplierId, request.SupplierName, request.ContactPerson, request.Phone, request.Email, request.Address, request.IsActive }, cancellationToken);

    public Task<CreatedEntityResponse> UpdateWarehouseAsync(long warehouseId, CreateWarehouseRequest request, CancellationToken cancellationToken)
        => UpdateAsync("Warehouse", warehouseId, request.WarehouseName, """
UPDATE inventory.Warehouse SET CampusID = @CampusId, WarehouseName = @WarehouseName, Location = @Location, IsActive = @IsActive WHERE WarehouseID = @Id;
""", new { Id = warehouseId, request.CampusId, request.WarehouseName, request.Location, request.IsActive }, cancellationToken);

    public async Task<CreatedEntityResponse> UpdateStaffDesignationAsync(long designationId, CreateStaffDesignationRequest request, CancellationToken cancellationToken)
    {
        // The check excludes this designation's own id, so saving it with an unchanged name
        // passes.
        await EnsureDesignationNameFreeAsync(designationId, request, cancellationToken).ConfigureAwait(false);
        return await UpdateAsync("Staff designation", designationId, request.DesignationName, """
UPDATE core.StaffDesignation SET DesignationName = @DesignationName, StaffCategory = @StaffCategory, IsTeachingStaff = @IsTeachingStaff WHERE DesignationID = @Id;
""", DesignationParameters(designationId, request), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A non-null id makes SaveStaffAsync update the existing person and staff rows.
    /// </summary>
    public Task<CreatedEntityResponse> UpdateStaffAsync(long staffId, CreateStaffRequest request, CancellationToken cancellationToken)
        => SaveStaffAsync(staffId, request, cancellationToken);

    /// <summary>
    /// Returns false without a query for a non-positive id, and false when no row matched. An
    /// unknown or empty key throws instead of returning false.
    /// </summary>
    public async Task<bool> DeleteEntityAsync(string entityKey, long entityId, CancellationToken cancellationToken)
    {
        if (entityId <= 0)
            return false;
        // Both the route segment (plural) and the Excel key (singular) name an entity.
        var sql = (entityKey ?? string.Empty).Trim().ToLowerInvariant() switch
        {
            "campus" or "campuses" => "DELETE FROM core.Campus WHERE CampusID = @Id;",
            "academic-year" or "academic-years" => "DELETE FROM core.AcademicYear WHERE AcademicYearID = @Id;",
            "grade-level" or "grade-levels" => "DELETE FROM core.GradeLevel WHERE GradeLevelID = @Id;",
            "section" or "sections" => "DELETE FROM core.Section WHERE SectionID = @Id;",
            "subject" or "subjects" => "DELETE FROM academic.Subject WHERE SubjectID = @Id;",
            "subject-discipline" or "subject-disciplines" => "DELETE FROM academic.SubjectDisciplineSubject WHERE DisciplineID = @Id;DELETE FROM academic.SubjectDiscipline WHERE DisciplineID = @Id;",
            "category" or "categories" => "DELETE FROM inventory.Category WHERE CategoryID = @Id;",
            "supplier" or "suppliers" => "DELETE FROM inventory.Supplier WHERE SupplierID = @Id;",
            "warehouse" or "warehouses" => "DELETE FROM inventory.Warehouse WHERE WarehouseID = @Id;",
            "staff-designation" or "staff-designations" => "DELETE FROM core.StaffDesignation WHERE DesignationID = @Id;",
            "staff" => "DELETE FROM core.Staff WHERE StaffID = @Id;",
            "transport-route" or "transport-routes" => "DELETE FROM core.TransportationRoute WHERE TransportationRouteID = @Id;",
            _ => throw new InvalidOperationException($"Unsupported master-data entity '{entityKey}'."),
        };
        // The discipline case runs two deletes in one command, removing the subject links before
        // the discipline row. Staff accepts only the key 'staff'.
        return await ExecuteAsync(sql, new { Id = entityId }, cancellationToken).ConfigureAwait(false) > 0;
    }

    /// <summary>
    /// A designation name already used by another row is an InvalidOperationException, which the
    /// endpoints answer with 409.
    /// </summary>
    private async Task EnsureDesignationNameFreeAsync(long id, CreateStaffDesignationRequest request, CancellationToken cancellationToken)
    {
        // COUNT always yields exactly one row, so this never falls to the default value.
        var duplicates = await QuerySingleOrDefaultAsync<int>("""
SELECT COUNT(1) FROM core.StaffDesignation WHERE DesignationName = @DesignationName AND DesignationID <> @Id;
""", DesignationParameters(id, request), cancellationToken).ConfigureAwait(false);
        if (duplicates > 0)
            throw new InvalidOperationException($"Staff designation '{request.DesignationName.Trim()}' already exists.");
    }

    /// <summary>
    /// DateOnly values become midnight DateTime values. The insert SQL does not reference Id, so 0
    /// is passed when creating.
    /// </summary>
    private static object YearParameters(long id, CreateAcademicYearRequest request)
        => new { Id = id, request.YearName, StartDate = request.StartDate.ToDateTime(TimeOnly.MinValue), EndDate = request.EndDate.ToDateTime(TimeOnly.MinValue), request.IsCurrent };

    /// <summary>
    /// DesignationName is trimmed here, so the duplicate check and the stored value use the same
    /// text. A null name makes Trim throw before any SQL runs.
    /// </summary>
    private static object DesignationParameters(long id, CreateStaffDesignationRequest request)
        => new { Id = id, DesignationName = request.DesignationName.Trim(), request.StaffCategory, request.IsTeachingStaff };

    /// <summary>
    /// Opens its own connection per call and returns the first column of the first row. Each
    /// caller's SQL makes that value the new id through OUTPUT or a final SELECT.
    /// </summary>
    private async Task<long> InsertAsync(string sql, object param, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        return await connection.ExecuteScalarAsync<long>(new CommandDefinition(sql, param, cancellationToken: cancellationToken)).ConfigureAwait(false);
    }

    /// <summary>
    /// An update that touches no row is reported as not found, which the endpoints answer with 400.
    /// </summary>
    private async Task<CreatedEntityResponse> UpdateAsync(string entityName, long id, string name, string sql, object param, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        var affected = await connection.ExecuteAsync(new CommandDefinition(sql, param, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Zero affected rows becomes an InvalidOperationException naming the entity, for example
        // 'Grade level 9 was not found.'
        return affected > 0
            ? new CreatedEntityResponse(id, name)
            : throw new InvalidOperationException($"{entityName} {id} was not found.");
    }

    /// <summary>
    /// Create and update share this path: the discipline row is written first, then its subject
    /// links are replaced, all in one transaction.
    /// </summary>
    private async Task<CreatedEntityResponse> SaveSubjectDisciplineAsync(long? disciplineId, CreateSubjectDisciplineRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // There is no explicit rollback. When an exception escapes, the transaction is disposed
        // uncommitted, and ADO.NET rolls it back on dispose.
        using var transaction = connection.BeginTransaction();
        var parameters = new { Id = disciplineId ?? 0, request.DisciplineCode, request.DisciplineName, request.Description, request.IsActive };
        // An update that matches no row throws before the link rows are touched, and the
        // transaction is then rolled back on dispose.
        var id = disciplineId is null
            ? await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO academic.SubjectDiscipline (DisciplineCode, DisciplineName, Description, IsActive)
OUTPUT INSERTED.DisciplineID
VALUES (@DisciplineCode, @DisciplineName, @Description, @IsActive);
""", parameters, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false)
            : await connection.ExecuteAsync(new CommandDefinition("""
UPDATE academic.SubjectDiscipline SET DisciplineCode = @DisciplineCode, DisciplineName = @DisciplineName, Description = @Description, IsActive = @IsActive
WHERE DisciplineID = @Id;
""", parameters, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false) > 0
                ? disciplineId.Value
                : throw new InvalidOperationException($"Subject discipline {disciplineId} was not found.");

        // The subject list is replaced whole; its order becomes SortOrder.
        await connection.ExecuteAsync(new CommandDefinition(
            "DELETE FROM academic.SubjectDisciplineSubject WHERE DisciplineID = @Id;", new { Id = id }, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        // Given an array, Dapper runs the INSERT once per element, so an empty or null list leaves
        // the discipline with no subjects. Duplicates are dropped first and SortOrder counts from
        // 1, so [7, 3, 7] stores 7 as 1 and 3 as 2. Every link is stored as mandatory.
        await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO academic.SubjectDisciplineSubject (DisciplineID, SubjectID, IsMandatory, SortOrder) VALUES (@DisciplineId, @SubjectId, 1, @SortOrder);
""", (request.SubjectIds ?? []).Distinct().Select((subjectId, index) => new { DisciplineId = id, SubjectId = subjectId, SortOrder = index + 1 }).ToArray(),
            transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        transaction.Commit();
        return new CreatedEntityResponse(id, request.DisciplineName);
    }

    /// <summary>
    /// Staff data spans core.Person and core.Staff, so both rows are written in one transaction. An
    /// exception leaves it uncommitted, and disposing it rolls it back.
    /// </summary>
    private async Task<CreatedEntityResponse> SaveStaffAsync(long? staffId, CreateStaffRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();
        // One parameter object serves both paths. JoinDate becomes a midnight DateTime and stays
        // null when no date is given.
        var parameters = new
        {
            Id = staffId ?? 0,
            request.StaffCode,
            request.CampusId,
            request.DesignationId,
            request.FirstName,
            request.LastName,
            request.Email,
            request.PrimaryPhone,
            JoinDate = request.JoinDate?.ToDateTime(TimeOnly.MinValue),
            request.EmploymentStatus,
            request.SalaryMode,
            request.BaseSalary,
            request.BiometricEmployeeCode,
            request.IsActive,
            request.PrimarySubjectId,
            request.AvailabilityTime
        };
        long id;
        if (staffId is null)
        {
            // The person row is inserted first, because the staff row needs its PersonID.
            var personId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO core.Person (FirstName, LastName, Email, PrimaryPhone) OUTPUT INSERTED.PersonID VALUES (@FirstName, @LastName, @Email, @PrimaryPhone);
""", parameters, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // DynamicParameters takes the anonymous object's members, so PersonId can be added
            // beside them for the staff insert.
            var staffParameters = new DynamicParameters(parameters);
            staffParameters.Add("PersonId", personId);
            id = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO core.Staff (PersonID, StaffCode, CampusID, DesignationID, JoinDate, EmploymentStatus, SalaryMode, BaseSalary, BiometricEmployeeCode, IsActive, PrimarySubjectID, AvailabilityTime)
OUTPUT INSERTED.StaffID
VALUES (@PersonId, @StaffCode, @CampusId, @DesignationId, @JoinDate, @EmploymentStatus, @SalaryMode, @BaseSalary, @BiometricEmployeeCode, @IsActive, @PrimarySubjectId, @AvailabilityTime);
""", staffParameters, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
        }
        else
        {
            // The person update finds its row through the staff join, so both statements key on
            // StaffID alone. The affected count covers the batch, so it is 0 only when neither
            // statement matched a row.
            var affected = await connection.ExecuteAsync(new CommandDefinition("""
UPDATE p SET FirstName = @FirstName, LastName = @LastName, Email = @Email, PrimaryPhone = @PrimaryPhone
FROM core.Person p INNER JOIN core.Staff st ON st.PersonID = p.PersonID
WHERE st.StaffID = @Id;
UPDATE core.Staff
SET StaffCode = @StaffCode, CampusID = @CampusId, DesignationID = @DesignationId, JoinDate = @JoinDate, EmploymentStatus = @EmploymentStatus,
    SalaryMode = @SalaryMode, BaseSalary = @BaseSalary, BiometricEmployeeCode = @BiometricEmployeeCode, IsActive = @IsActive,
    PrimarySubjectID = @PrimarySubjectId, AvailabilityTime = @AvailabilityTime
WHERE StaffID = @Id;
""", parameters, transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);
            // An unknown id throws ArgumentException here, where UpdateAsync throws
            // InvalidOperationException. The uncommitted transaction is then disposed.
            id = affected > 0 ? staffId.Value : throw new ArgumentException($"Staff {staffId} was not found.", nameof(staffId));
        }

        transaction.Commit();
        // The returned name joins the non-blank name parts with a space, so a missing last name
        // gives just the first name.
        return new CreatedEntityResponse(id, string.Join(' ', new[] { request.FirstName, request.LastName }.Where(static part => !string.IsNullOrWhiteSpace(part))));
    }

    /// <summary>
    /// Row shapes for the two discipline queries. Dapper fills them through their constructors, so
    /// the parameters must match the selected columns.
    /// </summary>
    private sealed record DisciplineRow(long DisciplineId, string DisciplineCode, string DisciplineName, string? Description, bool IsActive, int SectionCount);
    private sealed record DisciplineSubjectRow(long DisciplineId, long SubjectId, string SubjectCode, string SubjectName, bool IsMandatory, int SortOrder);
}
