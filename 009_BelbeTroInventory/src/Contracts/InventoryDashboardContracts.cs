/*
 * Immutable response records for an inventory dashboard: one with module-wide summary counts and
 * amounts, and one stock-position row per product and warehouse.
 */
namespace BelbeTro.Inventory.Contracts;

public sealed record InventoryModuleDashboardResponse(
    int Products,
    int LowStockItems,
    int OpenTransactions,
    decimal MonthAmount,
    int AttentionItems);

/// <summary>
/// EarliestExpiryDate is nullable, so a position row can carry no expiry date.
/// </summary>
public sealed record InventoryStockPositionResponse(
    long ProductId,
    string Sku,
    string ProductName,
    string UnitName,
    long CampusId,
    string CampusName,
    long WarehouseId,
    string WarehouseName,
    decimal StockOnHand,
    decimal ReorderLevel,
    decimal CostPrice,
    decimal SalePrice,
    int BatchCount,
    DateTime? EarliestExpiryDate);
