/*
 * Defines the immutable request and response shapes the admin-settings operations exchange:
 * id-and-name options, full response records for each master-data entity, and Create records that
 * both creation and update take. Response and request for the same entity differ in fields and
 * types, so a response cannot be sent back as a request without mapping.
 */
namespace BelbeTro.AdminSettings.Contracts;

public sealed record MasterDataOptionResponse(long Id, string Name);

/// <summary>
/// Adds the campus and grade-level ids to id and name, so a list of sections can be narrowed by
/// campus and grade without a second lookup.
/// </summary>
public sealed record SectionOptionResponse(long Id, string Name, long CampusId, long GradeLevelId);

public sealed record CampusResponse(
    long CampusId,
    string CampusCode,
    string CampusName,
    string City,
    string Country,
    bool IsActive);

public sealed record CreateCampusRequest(
    string CampusCode,
    string CampusName,
    string? City,
    string? Country,
    bool IsActive);

/// <summary>
/// Dates here are DateTime while CreateAcademicYearRequest takes DateOnly; feeding a response back
/// needs DateOnly.FromDateTime, which drops the time part.
/// </summary>
public sealed record AcademicYearResponse(
    long AcademicYearId,
    string YearName,
    DateTime StartDate,
    DateTime EndDate,
    bool IsCurrent);

public sealed record CreateAcademicYearRequest(
    string YearName,
    DateOnly StartDate,
    DateOnly EndDate,
    bool IsCurrent);

public sealed record GradeLevelResponse(
    long GradeLevelId,
    string GradeName,
    int SortOrder,
    bool IsActive);

public sealed record CreateGradeLevelRequest(
    string GradeName,
    int SortOrder,
    bool IsActive);

/// <summary>
/// The discipline fields default to null, so a section can be built without a discipline and
/// positional callers may omit them.
/// </summary>
public sealed record SectionResponse(
    long SectionId,
    long CampusId,
    string CampusName,
    long GradeLevelId,
    string GradeName,
    string SectionName,
    int? Capacity,
    bool IsActive,
    long? DisciplineId = null,
    string? DisciplineName = null);

public sealed record CreateSectionRequest(
    long CampusId,
    long GradeLevelId,
    string SectionName,
    int? Capacity,
    bool IsActive,
    long? DisciplineId = null);

public sealed record SubjectResponse(
    long SubjectId,
    string SubjectCode,
    string SubjectName,
    decimal DefaultMaxMarks,
    bool IsPractical,
    bool IsActive);

public sealed record CreateSubjectRequest(
    string SubjectCode,
    string SubjectName,
    decimal DefaultMaxMarks,
    bool IsPractical,
    bool IsActive);

public sealed record SubjectDisciplineSubjectResponse(
    long SubjectId,
    string SubjectCode,
    string SubjectName,
    bool IsMandatory,
    int SortOrder);

/// <summary>
/// As a record it compares by value, but Subjects is compared by reference, so two instances whose
/// equal subject lists sit in different collection objects are not equal.
/// </summary>
public sealed record SubjectDisciplineResponse(
    long DisciplineId,
    string DisciplineCode,
    string DisciplineName,
    string? Description,
    bool IsActive,
    int SubjectCount,
    int SectionCount,
    IReadOnlyCollection<SubjectDisciplineSubjectResponse> Subjects);

public sealed record CreateSubjectDisciplineRequest(
    string DisciplineCode,
    string DisciplineName,
    string Description,
    bool IsActive,
    IReadOnlyCollection<long> SubjectIds);

public sealed record CategoryResponse(
    long CategoryId,
    string CategoryName,
    long? ParentCategoryId,
    bool IsActive);

public sealed record CreateCategoryRequest(
    string CategoryName,
    long? ParentCategoryId,
    bool IsActive);

public sealed record SupplierResponse(
    long SupplierId,
    string SupplierName,
    string ContactPerson,
    string Phone,
    string Email,
    bool IsActive);

/// <summary>
/// Address is accepted on create and update but has no field in SupplierResponse.
/// </summary>
public sealed record CreateSupplierRequest(
    string SupplierName,
    string? ContactPerson,
    string? Phone,
    string? Email,
    string? Address,
    bool IsActive);

public sealed record WarehouseResponse(
    long WarehouseId,
    long CampusId,
    string CampusName,
    string WarehouseName,
    string Location,
    bool IsActive);

public sealed record CreateWarehouseRequest(
    long CampusId,
    string WarehouseName,
    string? Location,
    bool IsActive);
