namespace BelbeTro.Web.Client;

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
    decimal ReceivedQuantity,
    string Notes);

/// <summary>
/// OrderDate is a DateOnly here but a DateTime in the summary. Notes may be null here, while the
/// summary declares it non-nullable.
/// </summary>
public sealed record CreateManagedPurchaseOrderRequest(
    long SupplierId,
    long CampusId,
    long WarehouseId,
    string PurposeModule,
    DateOnly OrderDate,
    long ProductId,
    decimal Quantity,
    decimal UnitCost,
    string? Notes);

public sealed record DeletePurchaseOrderResponse(long PurchaseOrderId);

/// <summary>
/// ApprovalRequestId is non-nullable here, unlike in the summary.
/// </summary>
public sealed record SubmitPurchaseOrderResponse(
    long PurchaseOrderId,
    long ApprovalRequestId,
    string Status,
    string CurrentStageName);
