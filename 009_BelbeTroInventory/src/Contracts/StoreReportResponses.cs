/*
 * Declares two immutable positional records for store-report rows, one per requisition line and
 * one per stock batch, each repeating campus, warehouse and product details so a row stands alone.
 */
namespace BelbeTro.Inventory.Contracts;

/// <summary>
/// Subtracting IssuedQuantity from RequestedQuantity gives the amount still unissued.
/// </summary>
public sealed record StoreReportRequisitionRowResponse(
    long StoreRequisitionId,
    string RequisitionNumber,
    long CampusId,
    string CampusName,
    long WarehouseId,
    string WarehouseName,
    long ProductId,
    string Sku,
    string ProductName,
    string UnitName,
    decimal ReorderLevel,
    decimal CostPrice,
    decimal RequestedQuantity,
    decimal IssuedQuantity,
    string Status,
    string RequestedBy,
    DateTime RequestedOn,
    string Purpose);

/// <summary>
/// A null ExpiryDate means the batch has no expiry date.
/// </summary>
public sealed record StoreReportBatchRowResponse(
    long StockBatchId,
    long CampusId,
    string CampusName,
    long WarehouseId,
    string WarehouseName,
    long ProductId,
    string Sku,
    string ProductName,
    string UnitName,
    decimal ReorderLevel,
    string BatchNumber,
    DateTime? ExpiryDate,
    decimal OpeningQty,
    decimal CurrentQty,
    decimal CostPrice);
