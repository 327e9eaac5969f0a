/*
 * Serves the admin-settings operations: reading and upserting one system setting by key, scope and
 * optional campus, listing master-data options and full records, and creating, updating and
 * deleting master-data entities such as campuses, academic years, grades, sections, subjects,
 * disciplines, categories, suppliers, warehouses, staff designations, transportation routes and
 * staff. Control passes from the caller into one method here and straight on to the same-named
 * method of the injected repository. The primary-constructor repository is the only state,
 * captured for the instance's lifetime and shared by every method. No call depends on another
 * having run first.
 */
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Shared.Contracts;

namespace BelbeTro.AdminSettings.Application;

/// <summary>
/// Hands every call to the repository unchanged, returning its task directly; the endpoints hold the
/// inline request checks.
/// </summary>
public sealed class AdminSettingsService(IAdminSettingsRepository repository) : IAdminSettingsService
{
    /// <summary>
    /// The nullable campusId goes through as given, so a null reaches the repository unchanged;
    /// which setting comes back, and what happens when the key is absent, is decided there. The
    /// repository's task is returned without awaiting, so an exception the repository throws before
    /// producing a task reaches the caller at the call itself, not inside a faulted task; this
    /// holds for every method here.
    /// </summary>
    public Task<SystemSettingResponse> GetAsync(string settingKey, string scope, long? campusId, CancellationToken cancellationToken)
        => repository.GetAsync(settingKey, scope, campusId, cancellationToken);

    /// <summary>
    /// The whole request object is forwarded and the bool result is passed back untouched, with no
    /// check on the request in this method.
    /// </summary>
    public Task<bool> UpsertAsync(UpsertSystemSettingRequest request, CancellationToken cancellationToken)
        => repository.UpsertAsync(request, cancellationToken);

    /// <summary>
    /// userId and isSuperAdmin are forwarded as they are and nothing here filters the result, so
    /// any narrowing of campuses to the caller's access has to come from the repository; the same
    /// holds for the section, campus, warehouse and staff-member methods that take these two
    /// arguments.
    /// </summary>
    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCampusOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => repository.GetCampusOptionsAsync(userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Grade, category, academic-year and discipline options take no user arguments, so nothing
    /// about the caller reaches the repository for these lists.
    /// </summary>
    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetGradeOptionsAsync(CancellationToken cancellationToken)
        => repository.GetGradeOptionsAsync(cancellationToken);

    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetCategoryOptionsAsync(CancellationToken cancellationToken)
        => repository.GetCategoryOptionsAsync(cancellationToken);

    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetAcademicYearOptionsAsync(CancellationToken cancellationToken)
        => repository.GetAcademicYearOptionsAsync(cancellationToken);

    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => repository.GetSectionOptionsAsync(userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Unlike GetSectionOptionsAsync, which yields only id and name, this returns
    /// SectionOptionResponse items that also carry each section's campus and grade-level ids.
    /// </summary>
    public Task<IReadOnlyCollection<SectionOptionResponse>> GetCascadingSectionOptionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => repository.GetCascadingSectionOptionsAsync(userId, isSuperAdmin, cancellationToken);

    public Task<IReadOnlyCollection<CampusResponse>> GetCampusesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => repository.GetCampusesAsync(userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Full records for academic years and grade levels, like their option lists, are fetched
    /// without any user arguments.
    /// </summary>
    public Task<IReadOnlyCollection<AcademicYearResponse>> GetAcademicYearsAsync(CancellationToken cancellationToken)
        => repository.GetAcademicYearsAsync(cancellationToken);

    public Task<IReadOnlyCollection<GradeLevelResponse>> GetGradeLevelsAsync(CancellationToken cancellationToken)
        => repository.GetGradeLevelsAsync(cancellationToken);

    public Task<IReadOnlyCollection<SectionResponse>> GetSectionsAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => repository.GetSectionsAsync(userId, isSuperAdmin, cancellationToken);

    public Task<IReadOnlyCollection<SubjectResponse>> GetSubjectsAsync(CancellationToken cancellationToken)
        => repository.GetSubjectsAsync(cancellationToken);

    public Task<IReadOnlyCollection<SubjectDisciplineResponse>> GetSubjectDisciplinesAsync(CancellationToken cancellationToken)
        => repository.GetSubjectDisciplinesAsync(cancellationToken);

    public Task<IReadOnlyCollection<MasterDataOptionResponse>> GetSubjectDisciplineOptionsAsync(CancellationToken cancellationToken)
        => repository.GetSubjectDisciplineOptionsAsync(cancellationToken);

    public Task<IReadOnlyCollection<CategoryResponse>> GetCategoriesAsync(CancellationToken cancellationToken)
        => repository.GetCategoriesAsync(cancellationToken);

    public Task<IReadOnlyCollection<SupplierResponse>> GetSuppliersAsync(CancellationToken cancellationToken)
        => repository.GetSuppliersAsync(cancellationToken);

    /// <summary>
    /// Warehouses take userId and isSuperAdmin, while suppliers and categories do not.
    /// </summary>
    public Task<IReadOnlyCollection<WarehouseResponse>> GetWarehousesAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => repository.GetWarehousesAsync(userId, isSuperAdmin, cancellationToken);

    public Task<IReadOnlyCollection<StaffDesignationResponse>> GetStaffDesignationsAsync(CancellationToken cancellationToken)
        => repository.GetStaffDesignationsAsync(cancellationToken);

    /// <summary>
    /// Staff members are scoped by the same two arguments, while staff designations are not.
    /// </summary>
    public Task<IReadOnlyCollection<StaffMemberResponse>> GetStaffMembersAsync(long userId, bool isSuperAdmin, CancellationToken cancellationToken)
        => repository.GetStaffMembersAsync(userId, isSuperAdmin, cancellationToken);

    /// <summary>
    /// Campus creation is the only create that forwards the acting user's id; the other create
    /// methods pass just the request and token.
    /// </summary>
    public Task<CreatedEntityResponse> CreateCampusAsync(CreateCampusRequest request, long createdByUserId, CancellationToken cancellationToken)
        => repository.CreateCampusAsync(request, createdByUserId, cancellationToken);

    public Task<CreatedEntityResponse> CreateAcademicYearAsync(CreateAcademicYearRequest request, CancellationToken cancellationToken)
        => repository.CreateAcademicYearAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateGradeLevelAsync(CreateGradeLevelRequest request, CancellationToken cancellationToken)
        => repository.CreateGradeLevelAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateSectionAsync(CreateSectionRequest request, CancellationToken cancellationToken)
        => repository.CreateSectionAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateSubjectAsync(CreateSubjectRequest request, CancellationToken cancellationToken)
        => repository.CreateSubjectAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateSubjectDisciplineAsync(CreateSubjectDisciplineRequest request, CancellationToken cancellationToken)
        => repository.CreateSubjectDisciplineAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateCategoryAsync(CreateCategoryRequest request, CancellationToken cancellationToken)
        => repository.CreateCategoryAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateSupplierAsync(CreateSupplierRequest request, CancellationToken cancellationToken)
        => repository.CreateSupplierAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateWarehouseAsync(CreateWarehouseRequest request, CancellationToken cancellationToken)
        => repository.CreateWarehouseAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateStaffDesignationAsync(CreateStaffDesignationRequest request, CancellationToken cancellationToken)
        => repository.CreateStaffDesignationAsync(request, cancellationToken);

    /// <summary>
    /// Transportation routes can be created here but have no update method in this service.
    /// </summary>
    public Task<CreatedEntityResponse> CreateTransportationRouteAsync(CreateTransportationRouteRequest request, CancellationToken cancellationToken)
        => repository.CreateTransportationRouteAsync(request, cancellationToken);

    public Task<CreatedEntityResponse> CreateStaffAsync(CreateStaffRequest request, CancellationToken cancellationToken)
        => repository.CreateStaffAsync(request, cancellationToken);

    /// <summary>
    /// Updates reuse the matching Create request record as the new values and pass the target id
    /// separately, and like the creates they return CreatedEntityResponse; no update takes the
    /// acting user's id, and the id is not checked against the request before the repository sees
    /// it.
    /// </summary>
    public Task<CreatedEntityResponse> UpdateCampusAsync(long campusId, CreateCampusRequest request, CancellationToken cancellationToken)
        => repository.UpdateCampusAsync(campusId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateAcademicYearAsync(long academicYearId, CreateAcademicYearRequest request, CancellationToken cancellationToken)
        => repository.UpdateAcademicYearAsync(academicYearId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateGradeLevelAsync(long gradeLevelId, CreateGradeLevelRequest request, CancellationToken cancellationToken)
        => repository.UpdateGradeLevelAsync(gradeLevelId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateSectionAsync(long sectionId, CreateSectionRequest request, CancellationToken cancellationToken)
        => repository.UpdateSectionAsync(sectionId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateSubjectAsync(long subjectId, CreateSubjectRequest request, CancellationToken cancellationToken)
        => repository.UpdateSubjectAsync(subjectId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateSubjectDisciplineAsync(long disciplineId, CreateSubjectDisciplineRequest request, CancellationToken cancellationToken)
        => repository.UpdateSubjectDisciplineAsync(disciplineId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateCategoryAsync(long categoryId, CreateCategoryRequest request, CancellationToken cancellationToken)
        => repository.UpdateCategoryAsync(categoryId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateSupplierAsync(long supplierId, CreateSupplierRequest request, CancellationToken cancellationToken)
        => repository.UpdateSupplierAsync(supplierId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateWarehouseAsync(long warehouseId, CreateWarehouseRequest request, CancellationToken cancellationToken)
        => repository.UpdateWarehouseAsync(warehouseId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateStaffDesignationAsync(long designationId, CreateStaffDesignationRequest request, CancellationToken cancellationToken)
        => repository.UpdateStaffDesignationAsync(designationId, request, cancellationToken);

    public Task<CreatedEntityResponse> UpdateStaffAsync(long staffId, CreateStaffRequest request, CancellationToken cancellationToken)
        => repository.UpdateStaffAsync(staffId, request, cancellationToken);

    /// <summary>
    /// One delete method serves every entity type: the entityKey string selects which kind of
    /// record entityId refers to, and the service passes both without checking the key against any
    /// list, leaving unknown keys and missing ids to the repository and its bool result.
    /// </summary>
    public Task<bool> DeleteEntityAsync(string entityKey, long entityId, CancellationToken cancellationToken)
        => repository.DeleteEntityAsync(entityKey, entityId, cancellationToken);
}
