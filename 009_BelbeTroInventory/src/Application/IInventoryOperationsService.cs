/*
 * Declares the asynchronous operations behind the inventory modules. It covers lookup lists,
 * dashboards and stock positions, followed by the purchase order, shop sale and store requisition
 * workflows. Each result is a contract type from BelbeTro.Inventory.Contracts, brought in as a
 * single-type alias rather than through the whole namespace. Every method takes a
 * CancellationToken, and every method except GetSuppliersAsync and GetProductsAsync also takes a
 * userId.
 */
using InventoryOptionResponse = BelbeTro.Inventory.Contracts.InventoryOptionResponse;
using InventoryModuleDashboardResponse = BelbeTro.Inventory.Contracts.InventoryModuleDashboardResponse;
using InventoryStockPositionResponse = BelbeTro.Inventory.Contracts.InventoryStockPositionResponse;
using RegisterProductWithOpeningStockRequest = BelbeTro.Inventory.Contracts.RegisterProductWithOpeningStockRequest;
using RegisterProductWithOpeningStockResponse = BelbeTro.Inventory.Contracts.RegisterProductWithOpeningStockResponse;
using PurchaseOrderSummaryResponse = BelbeTro.Inventory.Contracts.PurchaseOrderSummaryResponse;
using CreateManagedPurchaseOrderRequest = BelbeTro.Inventory.Contracts.CreateManagedPurchaseOrderRequest;
using DeletePurchaseOrderResponse = BelbeTro.Inventory.Contracts.DeletePurchaseOrderResponse;
using SubmitPurchaseOrderResponse = BelbeTro.Inventory.Contracts.SubmitPurchaseOrderResponse;
using ReceivePurchaseOrderRequest = BelbeTro.Inventory.Contracts.ReceivePurchaseOrderRequest;
using PurchaseReportSnapshotResponse = BelbeTro.Inventory.Contracts.PurchaseReportSnapshotResponse;
using ShopSaleSummaryResponse = BelbeTro.Inventory.Contracts.ShopSaleSummaryResponse;
using CreateManagedShopSaleRequest = BelbeTro.Inventory.Contracts.CreateManagedShopSaleRequest;
using ShopReportSnapshotResponse = BelbeTro.Inventory.Contracts.ShopReportSnapshotResponse;
using StoreRequisitionSummaryResponse = BelbeTro.Inventory.Contracts.StoreRequisitionSummaryResponse;
using CreateStoreRequisitionRequest = BelbeTro.Inventory.Contracts.CreateStoreRequisitionRequest;
using DeleteStoreRequisitionResponse = BelbeTro.Inventory.Contracts.DeleteStoreRequisitionResponse;
using StoreReportSnapshotResponse = BelbeTro.Inventory.Contracts.StoreReportSnapshotResponse;

namespace BelbeTro.Inventory.Application;

/// <summary>
/// Members fall into four blank-line-separated groups: shared lookups and stock, purchase orders,
/// shop sales and store requisitions.
/// </summary>
public interface IInventoryOperationsService
{
    /// <summary>
    /// Suppliers and products are fetched without a userId, while warehouses take one, so only the
    /// warehouse lookup receives the user.
    /// </summary>
    Task<IReadOnlyCollection<InventoryOptionResponse>> GetSuppliersAsync(CancellationToken cancellationToken);
    Task<IReadOnlyCollection<InventoryOptionResponse>> GetWarehousesAsync(long userId, CancellationToken cancellationToken);
    Task<IReadOnlyCollection<InventoryOptionResponse>> GetProductsAsync(CancellationToken cancellationToken);
    /// <summary>
    /// The module arrives as a plain string rather than a typed value, so the accepted values are
    /// decided by the implementation.
    /// </summary>
    Task<InventoryModuleDashboardResponse> GetDashboardAsync(string module, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Stock positions, purchase orders, shop sales and requisitions are listed through methods
    /// that take an int take alongside the userId and return read-only collections of summary rows.
    /// </summary>
    Task<IReadOnlyCollection<InventoryStockPositionResponse>> GetStockPositionsAsync(long userId, int take, CancellationToken cancellationToken);
    /// <summary>
    /// Registering a product together with its opening stock is a single call with its own request
    /// and response pair.
    /// </summary>
    Task<RegisterProductWithOpeningStockResponse> RegisterProductWithOpeningStockAsync(RegisterProductWithOpeningStockRequest request, long userId, CancellationToken cancellationToken);

    Task<IReadOnlyCollection<PurchaseOrderSummaryResponse>> GetPurchaseOrdersAsync(long userId, int take, CancellationToken cancellationToken);
    /// <summary>
    /// Create and update share CreateManagedPurchaseOrderRequest; update differs only by the
    /// purchaseOrderId it targets, and both return a PurchaseOrderSummaryResponse.
    /// </summary>
    Task<PurchaseOrderSummaryResponse> CreatePurchaseOrderAsync(CreateManagedPurchaseOrderRequest request, long userId, CancellationToken cancellationToken);
    Task<PurchaseOrderSummaryResponse> UpdatePurchaseOrderAsync(long purchaseOrderId, CreateManagedPurchaseOrderRequest request, long userId, CancellationToken cancellationToken);
    Task<DeletePurchaseOrderResponse> DeletePurchaseOrderAsync(long purchaseOrderId, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Delete and submit each return their own response type, whereas receive returns a
    /// PurchaseOrderSummaryResponse. Receive is also the only purchase-order action besides create
    /// and update that carries a request body.
    /// </summary>
    Task<SubmitPurchaseOrderResponse> SubmitPurchaseOrderAsync(long purchaseOrderId, long userId, CancellationToken cancellationToken);
    Task<PurchaseOrderSummaryResponse> ReceivePurchaseOrderAsync(long purchaseOrderId, ReceivePurchaseOrderRequest request, long userId, CancellationToken cancellationToken);
    Task<PurchaseReportSnapshotResponse> GetPurchaseReportSnapshotAsync(long userId, CancellationToken cancellationToken);

    /// <summary>
    /// Shop sales expose only listing, creation and a report snapshot; this interface declares no
    /// update or delete for a sale.
    /// </summary>
    Task<IReadOnlyCollection<ShopSaleSummaryResponse>> GetShopSalesAsync(long userId, int take, CancellationToken cancellationToken);
    Task<ShopSaleSummaryResponse> CreateShopSaleAsync(CreateManagedShopSaleRequest request, long userId, CancellationToken cancellationToken);
    Task<ShopReportSnapshotResponse> GetShopReportSnapshotAsync(long userId, CancellationToken cancellationToken);

    /// <summary>
    /// Requisitions follow the purchase-order pattern. Create and update share one request type,
    /// delete has its own response type, and issuing returns the requisition summary.
    /// </summary>
    Task<IReadOnlyCollection<StoreRequisitionSummaryResponse>> GetStoreRequisitionsAsync(long userId, int take, CancellationToken cancellationToken);
    Task<StoreRequisitionSummaryResponse> CreateStoreRequisitionAsync(CreateStoreRequisitionRequest request, long userId, CancellationToken cancellationToken);
    Task<StoreRequisitionSummaryResponse> UpdateStoreRequisitionAsync(long requisitionId, CreateStoreRequisitionRequest request, long userId, CancellationToken cancellationToken);
    Task<DeleteStoreRequisitionResponse> DeleteStoreRequisitionAsync(long requisitionId, long userId, CancellationToken cancellationToken);
    Task<StoreRequisitionSummaryResponse> IssueStoreRequisitionAsync(long requisitionId, long userId, CancellationToken cancellationToken);
    /// <summary>
    /// Each of the three report snapshots takes only the userId and the token, with no take or
    /// filter argument.
    /// </summary>
    Task<StoreReportSnapshotResponse> GetStoreReportSnapshotAsync(long userId, CancellationToken cancellationToken);
}
