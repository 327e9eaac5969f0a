/*
 * Read and write operations for inventory lookups, purchase orders, shop sales and store
 * requisitions. The lists of suppliers and products take no userId, while the lists of warehouses,
 * stock, orders, sales and requisitions, and the dashboards and snapshots, take one. Purchase
 * orders have create, update, delete, submit and receive operations. Requisitions have create,
 * update, delete and issue, and shop sales are only listed and created.
 */
using BelbeTro.Inventory.Contracts;

namespace BelbeTro.Inventory.Application;

/// <summary>
/// Persistence port for the purchase, shop and store modules. Its members match
/// IInventoryOperationsService one for one; InventoryOperationsService validates each write before
/// it reaches this port.
/// </summary>
public interface IInventoryOperationsRepository
{
    Task<IReadOnlyCollection<InventoryOptionResponse>> GetSuppliersAsync(CancellationToken cancellationToken);
    /// <summary>
    /// Unlike suppliers and products, warehouses are fetched for a given userId.
    /// </summary>
    Task<IReadOnlyCollection<InventoryOptionResponse>> GetWarehousesAsync(long userId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<InventoryOptionResponse>> GetProductsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// The module string picks which module's dashboard is returned.
    /// </summary>
    Task<InventoryModuleDashboardResponse> GetDashboardAsync(string module, long userId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<InventoryStockPositionResponse>> GetStockPositionsAsync(long userId, int take, CancellationToken cancellationToken);
    /// <summary>
    /// Creates a product and records its opening stock in a single call, returning one response for
    /// both.
    /// </summary>
    Task<RegisterProductWithOpeningStockResponse> RegisterProductWithOpeningStockAsync(RegisterProductWithOpeningStockRequest request, long userId, CancellationToken cancellationToken);

    /// <summary>
    /// Each PurchaseOrderSummaryResponse is one order line, so an order with three lines gives
    /// three entries that share a PurchaseOrderId.
    /// </summary>
    Task<IReadOnlyCollection<PurchaseOrderSummaryResponse>> GetPurchaseOrdersAsync(long userId, int take, CancellationToken cancellationToken);
    /// <summary>
    /// Create and update take the same CreateManagedPurchaseOrderRequest. Update adds the
    /// purchaseOrderId, and both return a single line row.
    /// </summary>
    Task<PurchaseOrderSummaryResponse> CreatePurchaseOrderAsync(CreateManagedPurchaseOrderRequest request, long userId, CancellationToken cancellationToken);
    Task<PurchaseOrderSummaryResponse> UpdatePurchaseOrderAsync(long purchaseOrderId, CreateManagedPurchaseOrderRequest request, long userId, CancellationToken cancellationToken);
    Task<DeletePurchaseOrderResponse> DeletePurchaseOrderAsync(long purchaseOrderId, long userId, CancellationToken cancellationToken);
    Task<SubmitPurchaseOrderResponse> SubmitPurchaseOrderAsync(long purchaseOrderId, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Receiving takes its own ReceivePurchaseOrderRequest rather than the create request.
    /// </summary>
    Task<PurchaseOrderSummaryResponse> ReceivePurchaseOrderAsync(long purchaseOrderId, ReceivePurchaseOrderRequest request, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Report snapshots take only the userId, with no row limit.
    /// </summary>
    Task<PurchaseReportSnapshotResponse> GetPurchaseReportSnapshotAsync(long userId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<ShopSaleSummaryResponse>> GetShopSalesAsync(long userId, int take, CancellationToken cancellationToken);
    /// <summary>
    /// Shop sales can only be listed and created. No update or delete is provided for them.
    /// </summary>
    Task<ShopSaleSummaryResponse> CreateShopSaleAsync(CreateManagedShopSaleRequest request, long userId, CancellationToken cancellationToken);
    Task<ShopReportSnapshotResponse> GetShopReportSnapshotAsync(long userId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<StoreRequisitionSummaryResponse>> GetStoreRequisitionsAsync(long userId, int take, CancellationToken cancellationToken);
    /// <summary>
    /// Create and update share CreateStoreRequisitionRequest, in the same pattern as purchase
    /// orders.
    /// </summary>
    Task<StoreRequisitionSummaryResponse> CreateStoreRequisitionAsync(CreateStoreRequisitionRequest request, long userId, CancellationToken cancellationToken);
    Task<StoreRequisitionSummaryResponse> UpdateStoreRequisitionAsync(long requisitionId, CreateStoreRequisitionRequest request, long userId, CancellationToken cancellationToken);
    Task<DeleteStoreRequisitionResponse> DeleteStoreRequisitionAsync(long requisitionId, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Issuing takes no request body, only the requisition id and the userId.
    /// </summary>
    Task<StoreRequisitionSummaryResponse> IssueStoreRequisitionAsync(long requisitionId, long userId, CancellationToken cancellationToken);
    Task<StoreReportSnapshotResponse> GetStoreReportSnapshotAsync(long userId, CancellationToken cancellationToken);
}
