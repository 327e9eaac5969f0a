/*
 * Gives inventory screens one typed entry point for module dashboards, option lists, stock
 * positions, product registration, purchase orders, shop sales and store requisitions, all
 * resolved through a single BelbeTroApiClient kept from construction. Each Get method returns a
 * nullable result, and each other method returns a pair of a response and error text. The class
 * holds no other state, so its methods need no particular call order.
 */
namespace BelbeTro.Web.Client.Api;

/// <summary>
/// Forwards every call to the shared BelbeTroApiClient without changing arguments or results, so
/// null and error behaviour is whatever that client returns.
/// </summary>
public sealed class InventoryApiClient
{
    /// <summary>
    /// The only field: set once in the constructor and read by every method, so all calls share one
    /// underlying client instance.
    /// </summary>
    private readonly BelbeTroApiClient api;

    public InventoryApiClient(BelbeTroApiClient api)
    {
        this.api = api;
    }

    /// <summary>
    /// The module string goes through as given, so checking its value is left to the shared client;
    /// the operation-options and stock-position calls take the same kind of argument.
    /// </summary>
    public Task<InventoryModuleDashboardResponse?> GetDashboardAsync(string module)
        => this.api.GetInventoryOperationsDashboardAsync(module);

    public Task<PurchaseOperationOptionsResponse?> GetPurchaseOptionsAsync()
        => this.api.GetPurchaseOperationOptionsAsync();

    public Task<InventoryOperationOptionsResponse?> GetOperationOptionsAsync(string module)
        => this.api.GetInventoryOperationOptionsAsync(module);

    /// <summary>
    /// Omitting take sends 1000, ten times the default of 100 used by the order, sale and
    /// requisition lists below.
    /// </summary>
    public Task<IReadOnlyCollection<InventoryStockPositionResponse>?> GetStockPositionsAsync(string module, int take = 1000)
        => this.api.GetInventoryStockPositionsAsync(module, take);

    /// <summary>
    /// Registration returns the same response-plus-error pair shape as the order and requisition
    /// writes, rather than a bare nullable result.
    /// </summary>
    public Task<(RegisterProductWithOpeningStockResponse? Response, string? Error)> RegisterMasterDataProductAsync(RegisterProductWithOpeningStockRequest request)
        => this.api.RegisterMasterDataProductAsync(request);

    public Task<IReadOnlyCollection<PurchaseOrderSummaryResponse>?> GetPurchaseOrdersAsync(int take = 100)
        => this.api.GetManagedPurchaseOrdersAsync(take);

    public Task<PurchaseReportSnapshotResponse?> GetPurchaseReportSnapshotAsync()
        => this.api.GetPurchaseReportSnapshotAsync();

    public Task<(PurchaseOrderSummaryResponse? Order, string? Error)> CreatePurchaseOrderAsync(CreateManagedPurchaseOrderRequest request)
        => this.api.CreateManagedPurchaseOrderAsync(request);

    /// <summary>
    /// Update reuses the create request type; the order id travels as a separate argument, not
    /// inside the request.
    /// </summary>
    public Task<(PurchaseOrderSummaryResponse? Order, string? Error)> UpdatePurchaseOrderAsync(long purchaseOrderId, CreateManagedPurchaseOrderRequest request)
        => this.api.UpdateManagedPurchaseOrderAsync(purchaseOrderId, request);

    /// <summary>
    /// Delete and submit take only the order id, so no request body is passed from here.
    /// </summary>
    public Task<(DeletePurchaseOrderResponse? Response, string? Error)> DeletePurchaseOrderAsync(long purchaseOrderId)
        => this.api.DeleteManagedPurchaseOrderAsync(purchaseOrderId);

    public Task<(SubmitPurchaseOrderResponse? Response, string? Error)> SubmitPurchaseOrderAsync(long purchaseOrderId)
        => this.api.SubmitManagedPurchaseOrderAsync(purchaseOrderId);

    /// <summary>
    /// Receiving needs both the order id and a ReceivePurchaseOrderRequest, and yields the order
    /// summary, as create and update do.
    /// </summary>
    public Task<(PurchaseOrderSummaryResponse? Order, string? Error)> ReceivePurchaseOrderAsync(long purchaseOrderId, ReceivePurchaseOrderRequest request)
        => this.api.ReceiveManagedPurchaseOrderAsync(purchaseOrderId, request);

    public Task<IReadOnlyCollection<ShopSaleSummaryResponse>?> GetShopSalesAsync(int take = 100)
        => this.api.GetManagedShopSalesAsync(take);

    /// <summary>
    /// Shop sales have create and list calls only; this class offers no update or delete for them.
    /// </summary>
    public Task<(ShopSaleSummaryResponse? Sale, string? Error)> CreateShopSaleAsync(CreateManagedShopSaleRequest request)
        => this.api.CreateManagedShopSaleAsync(request);

    public Task<ShopReportSnapshotResponse?> GetShopReportSnapshotAsync()
        => this.api.GetShopReportSnapshotAsync();

    public Task<IReadOnlyCollection<StoreRequisitionSummaryResponse>?> GetStoreRequisitionsAsync(int take = 100)
        => this.api.GetManagedStoreRequisitionsAsync(take);

    public Task<StoreReportSnapshotResponse?> GetStoreReportSnapshotAsync()
        => this.api.GetStoreReportSnapshotAsync();

    public Task<(StoreRequisitionSummaryResponse? Requisition, string? Error)> CreateStoreRequisitionAsync(CreateStoreRequisitionRequest request)
        => this.api.CreateManagedStoreRequisitionAsync(request);

    /// <summary>
    /// Mirrors the purchase order update: id as its own argument, create request type reused for
    /// the new values.
    /// </summary>
    public Task<(StoreRequisitionSummaryResponse? Requisition, string? Error)> UpdateStoreRequisitionAsync(long requisitionId, CreateStoreRequisitionRequest request)
        => this.api.UpdateManagedStoreRequisitionAsync(requisitionId, request);

    public Task<(DeleteStoreRequisitionResponse? Response, string? Error)> DeleteStoreRequisitionAsync(long requisitionId)
        => this.api.DeleteManagedStoreRequisitionAsync(requisitionId);

    /// <summary>
    /// Issuing takes only the id yet returns the requisition summary, unlike delete, which returns
    /// its own response type.
    /// </summary>
    public Task<(StoreRequisitionSummaryResponse? Requisition, string? Error)> IssueStoreRequisitionAsync(long requisitionId)
        => this.api.IssueManagedStoreRequisitionAsync(requisitionId);
}
