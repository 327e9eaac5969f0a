namespace BelbeTro.Web.Client;

/// <summary>
/// ParentCategoryId is nullable, so a category may have no parent.
/// </summary>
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
/// Carries Address, which SupplierResponse has no field for.
/// </summary>
public sealed record CreateSupplierRequest(
    string SupplierName,
    string ContactPerson,
    string Phone,
    string Email,
    string Address,
    bool IsActive);

public sealed record WarehouseResponse(
    long WarehouseId,
    long CampusId,
    string CampusName,
    string WarehouseName,
    string Location,
    bool IsActive);
