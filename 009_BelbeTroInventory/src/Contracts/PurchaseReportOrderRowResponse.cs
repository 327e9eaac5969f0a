/*
 * An immutable record holding one purchase report row: the order, supplier, campus, warehouse and
 * approval details, plus a single product line's quantity, cost and received quantity.
 */
namespace BelbeTro.Inventory.Contracts;

/// <summary>
/// The approval request id, submission and approval times, and notes are nullable and may be
/// absent.
/// </summary>
public sealed record PurchaseReportOrderRowResponse(
    long PurchaseOrderId,
    string PurchaseOrderNumber,
    long SupplierId,
    string SupplierName,
    long CampusId,
    string CampusName,
    long WarehouseId,
    string WarehouseName,
    string PurposeModule,
    DateTime OrderDate,
    string Status,
    decimal TotalAmount,
    long? ApprovalRequestId,
    string ApprovalStatus,
    string CurrentStageName,
    DateTime CreatedAt,
    DateTime? SubmittedAt,
    DateTime? ApprovedAt,
    string CreatedBy,
    long ProductId,
    string Sku,
    string ProductName,
    string UnitName,
    decimal Quantity,
    decimal UnitCost,
    decimal ReceivedQuantity,
    string? Notes);
