/*
 * Immutable request and response shapes for store requisitions: creating one from campus,
 * warehouse, product and quantity, listing summaries with names and quantities, and confirming a
 * deletion by id.
 */
namespace BelbeTro.Inventory.Contracts;

public sealed record StoreRequisitionSummaryResponse(
    long StoreRequisitionId,
    long CampusId,
    long WarehouseId,
    long ProductId,
    string RequisitionNumber,
    string CampusName,
    string WarehouseName,
    string ProductName,
    decimal RequestedQuantity,
    decimal IssuedQuantity,
    string Status,
    string RequestedBy,
    DateTime RequestedOn,
    string? Purpose);

/// <summary>
/// Carries ids only; the names shown in a summary are not part of this request.
/// </summary>
public sealed record CreateStoreRequisitionRequest(
    long CampusId,
    long WarehouseId,
    long ProductId,
    decimal Quantity,
    string? Purpose);

public sealed record DeleteStoreRequisitionResponse(long StoreRequisitionId);
