namespace BelbeTro.Inventory.Contracts;

/// <summary>
/// One row per order line, in the column order of the repository's purchase order query (Notes
/// before ReceivedQuantity).
/// </summary>
public sealed record PurchaseOrderSummaryResponse(
    long PurchaseOrderId,
    string PurchaseOrderNumber,
    string SupplierName,
    string CampusName,
    string WarehouseName,
    string PurposeModule,
    DateTime OrderDate,
    string Status,
    decimal TotalAmount,
    long? ApprovalRequestId,
    string ProductName,
    long SupplierId,
    long WarehouseId,
    long ProductId,
    decimal Quantity,
    decimal UnitCost,
    string? Notes,
    decimal ReceivedQuantity);
