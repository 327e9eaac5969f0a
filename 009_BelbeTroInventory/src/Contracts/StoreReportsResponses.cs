/*
 * Response records for a store report snapshot, which bundles collections of requisition, batch
 * and movement rows; each movement row carries campus, warehouse and product ids together with
 * their display names.
 */
namespace BelbeTro.Inventory.Contracts;

public sealed record StoreReportSnapshotResponse(
    IReadOnlyCollection<StoreReportRequisitionRowResponse> Requisitions,
    IReadOnlyCollection<StoreReportBatchRowResponse> Batches,
    IReadOnlyCollection<StoreReportMovementRowResponse> Movements);

/// <summary>
/// ReferenceType, ReferenceId and Notes are nullable, so a movement row may carry no reference or
/// notes.
/// </summary>
public sealed record StoreReportMovementRowResponse(
    long MovementId,
    long CampusId,
    string CampusName,
    long WarehouseId,
    string WarehouseName,
    long ProductId,
    string Sku,
    string ProductName,
    string UnitName,
    DateTime MovementDate,
    string MovementType,
    decimal Quantity,
    decimal UnitCost,
    string? ReferenceType,
    long? ReferenceId,
    string? Notes,
    string CreatedBy);
