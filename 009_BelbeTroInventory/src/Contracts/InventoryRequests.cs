/*
 * Immutable records that carry the data for creating products, stock batches and stock movements,
 * plus the reply to a create; they hold values only, with no checks, and their nullable members
 * may be left null.
 */
namespace BelbeTro.Inventory.Contracts;

/// <summary>
/// Pairs the Id of a created entity with a name for that entity.
/// </summary>
public sealed record InventoryEntityCreatedResponse(long Id, string EntityName);

public sealed record CreateProductRequest(
    string Sku,
    string Barcode,
    string ProductName,
    long? CategoryId,
    string UnitName,
    decimal ReorderLevel,
    decimal CostPrice,
    decimal SalePrice,
    bool IsActive);

public sealed record CreateStockBatchRequest(
    long ProductId,
    long WarehouseId,
    string BatchNumber,
    DateOnly? ExpiryDate,
    decimal OpeningQty,
    decimal CostPrice);

public sealed record CreateStockMovementRequest(
    long ProductId,
    long WarehouseId,
    DateTime MovementDate,
    string MovementType,
    decimal Quantity,
    decimal UnitCost,
    string? ReferenceType,
    long? ReferenceId,
    string? Notes,
    long? CreatedByStaffId);
