/*
 * Declares the asynchronous data-access contract the admin settings layer uses for scoped system
 * settings and school master data: one setting can be read or upserted, each kind of entity can be
 * listed in full or as options, and entities can be created, updated and deleted. Every member
 * takes a CancellationToken. Lookups for campuses, sections, warehouses and staff also receive the
 * caller's user id and a super-admin flag, so their results can depend on who asks. The other
 * lists take no caller at all. Create and update share a request type and the
 * CreatedEntityResponse result for each entity.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Shared.Contracts;

namespace BelbeTro.AdminSettings.Application;

public interface IAdminSettingsRepository
{
    /// <summary>
    /// A setting is addressed by three parts: key, scope and an optional campus id. A null campusId
    /// is part of the lookup, not a missing argument.
    /// </summary>
    Task<SystemSettingResponse> GetAsync(string settingKey, string scope, long? campusId, CancellationToken cancellationToken);
    /// <summary>
    /// Only a bool comes back, so a caller that needs the stored value must call GetAsync
    /// afterwards.
    /// </summary>
    Task<bool> UpsertAsync(UpsertSystemSettingRequest request, CancellationToken cancellationToken);
    /// <summary>
    /// The caller's id and super-admin flag travel with the request. An implementation can narrow
    /// the campus list per user, unlike the grade, category and academic-year lists, which take no
    /// caller.
    /// </summary>
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCampusOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetGradeOptionsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCategoryOptionsAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetAcademicYearOptionsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Takes the same caller arguments as GetCampusOptionsAsync.
    /// </summary>
    Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// Returns SectionOptionResponse rather than the generic MasterDataOptionResponse that
    /// GetSectionOptionsAsync uses, so it can carry fields beyond a plain option.
    /// </summary>
    Task<IReadOnlyCollection<SectionOptionResponse>> GetCascadingSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken);
    /// <summary>
    /// The full-record lists mirror the option lists. Those with caller arguments here are
    /// campuses, sections, warehouses and staff.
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
    /// Campus creation is the only create that receives the acting user's id. Every other create
    /// takes the request alone.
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
    /// Each update takes the target id separately and reuses the matching Create request type.
    /// Changing a Create request's shape therefore changes the update payload too.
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
    /// A single delete covers every entity kind, chosen by the entityKey string. The accepted keys
    /// are not declared in this contract.
    /// </summary>
    Task<bool> DeleteEntityAsync(string entityKey, long entityId, CancellationToken cancellationToken);
}
