/*
 * Immutable record for one goods-receipt row in purchase reports, pairing each related entity's id
 * with its display name beside quantity, cost and batch data.
 */
namespace BelbeTro.Inventory.Contracts;

/// <summary>
/// Unlike ReceivedOn, ExpiryDate is nullable, so a row can lack an expiry.
/// </summary>
public sealed record PurchaseReportReceiptRowResponse(
    long GoodsReceiptId,
    string ReceiptNumber,
    long PurchaseOrderId,
    string PurchaseOrderNumber,
    long SupplierId,
    string SupplierName,
    long CampusId,
    string CampusName,
    long WarehouseId,
    string WarehouseName,
    long ProductId,
    string Sku,
    string ProductName,
    DateTime ReceivedOn,
    decimal ReceivedQuantity,
    decimal UnitCost,
    string BatchNumber,
    DateTime? ExpiryDate,
    string Status,
    string ReceivedBy,
    string Notes);
