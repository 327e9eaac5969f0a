/*
 * Declares the application-layer contract for admin settings. It covers reading and upserting a
 * system setting addressed by key, scope and optional campus, listing master data either as option
 * lists or as full records, and creating, updating and deleting those records. Every member is
 * asynchronous and takes a cancellation token. Several list methods also take the caller's user id
 * and super-admin flag, so their results are worked out per caller. Update methods reuse the
 * matching create request types and return the same created-entity response.
 */
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Shared.Contracts;

namespace BelbeTro.AdminSettings.Application;

public interface IAdminSettingsService
{
    /// <summary>
    /// A setting is addressed by key and scope together; campusId is nullable, so a lookup can be
    /// made without naming a campus.
    /// </summary>
    Task<SystemSettingResponse> GetAsync(string settingKey, string scope, long? campusId, CancellationToken cancellationToken);
    /// <summary>
    /// Success is reported only as a bool with no response body, so the request itself must carry
    /// whatever identifies the setting to write.
    /// </summary>
    Task<bool> UpsertAsync(UpsertSystemSettingRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Campus options are computed per caller because userId and isSuperAdmin are passed through,
    /// unlike the grade, category and academic-year option lists, which take only a token.
    /// </summary>
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCampusOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetGradeOptionsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCategoryOptionsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetAcademicYearOptionsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Returns SectionOptionResponse rather than the MasterDataOptionResponse used by
    /// GetSectionOptionsAsync, so callers that need the cascading shape must use this method.
    /// </summary>
    Task<IReadOnlyCollection<SectionOptionResponse>> GetCascadingSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Full campus records also take the caller's id and super-admin flag, as do the section,
    /// warehouse and staff-member lists below.
    /// </summary>
    Task<IReadOnlyCollection<CampusResponse>> GetCampusesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<AcademicYearResponse>> GetAcademicYearsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<GradeLevelResponse>> GetGradeLevelsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<SectionResponse>> GetSectionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<SubjectResponse>> GetSubjectsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<SubjectDisciplineResponse>> GetSubjectDisciplinesAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSubjectDisciplineOptionsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<CategoryResponse>> GetCategoriesAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<SupplierResponse>> GetSuppliersAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<WarehouseResponse>> GetWarehousesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StaffDesignationResponse>> GetStaffDesignationsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<StaffMemberResponse>> GetStaffMembersAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Only campus creation receives the creating user's id; every other create method takes just
    /// its request and a token.
    /// </summary>
    Task<CreatedEntityResponse> CreateCampusAsync(CreateCampusRequest request, long createdByUserId, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateAcademicYearAsync(CreateAcademicYearRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateGradeLevelAsync(CreateGradeLevelRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateSectionAsync(CreateSectionRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateSubjectAsync(CreateSubjectRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateSubjectDisciplineAsync(CreateSubjectDisciplineRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateCategoryAsync(CreateCategoryRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateSupplierAsync(CreateSupplierRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateWarehouseAsync(CreateWarehouseRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateStaffDesignationAsync(CreateStaffDesignationRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateTransportationRouteAsync(CreateTransportationRouteRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> CreateStaffAsync(CreateStaffRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// Each update takes the target id separately and reuses the matching create request type, so
    /// changing a create request also changes what its update accepts.
    /// </summary>
    Task<CreatedEntityResponse> UpdateCampusAsync(long campusId, CreateCampusRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateAcademicYearAsync(long academicYearId, CreateAcademicYearRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateGradeLevelAsync(long gradeLevelId, CreateGradeLevelRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateSectionAsync(long sectionId, CreateSectionRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateSubjectAsync(long subjectId, CreateSubjectRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateSubjectDisciplineAsync(long disciplineId, CreateSubjectDisciplineRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateCategoryAsync(long categoryId, CreateCategoryRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateSupplierAsync(long supplierId, CreateSupplierRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateWarehouseAsync(long warehouseId, CreateWarehouseRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateStaffDesignationAsync(long designationId, CreateStaffDesignationRequest request, CancellationToken cancellationToken);
    Task<CreatedEntityResponse> UpdateStaffAsync(long staffId, CreateStaffRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// A single delete entry point serves all entity types: entityKey selects the kind as a string,
    /// and the bool result reports the outcome instead of a typed response.
    /// </summary>
    Task<bool> DeleteEntityAsync(string entityKey, long entityId, CancellationToken cancellationToken);
}
