namespace BelbeTro.Inventory.Contracts;

/// <summary>
/// Everything the Purchase Reports module needs in one round trip.
/// </summary>
public sealed record PurchaseReportSnapshotResponse(
    IReadOnlyCollection<PurchaseReportOrderRowResponse> Orders,
    IReadOnlyCollection<PurchaseReportReceiptRowResponse> Receipts,
    IReadOnlyCollection<PurchaseReportSupplierRowResponse> Suppliers);
