/*
 * Immutable records that carry purchase order data: a create request, a submission result with
 * approval details, a receipt with optional batch and expiry, and a deletion result.
 */
namespace BelbeTro.Inventory.Contracts;

/// <summary>
/// Describes one product line only, with quantity and unit cost as decimals.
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

public sealed record SubmitPurchaseOrderResponse(
    long PurchaseOrderId,
    long ApprovalRequestId,
    string Status,
    string CurrentStageName);

public sealed record ReceivePurchaseOrderRequest(
    decimal Quantity,
    string? BatchNumber,
    DateOnly? ExpiryDate,
    string? Notes);

public sealed record DeletePurchaseOrderResponse(long PurchaseOrderId);
