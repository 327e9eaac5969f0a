/*
 * Declares an overview read and five create operations, for products, stock batches, stock
 * movements, purchase orders and sale invoices, each taking its own request type. Every create
 * returns the shared InventoryEntityCreatedResponse, and none of these methods takes a user id.
 */
using InventoryOverviewResponse = BelbeTro.Inventory.Contracts.InventoryOverviewResponse;
using InventoryEntityCreatedResponse = BelbeTro.Inventory.Contracts.InventoryEntityCreatedResponse;
using CreateProductRequest = BelbeTro.Inventory.Contracts.CreateProductRequest;
using CreateStockBatchRequest = BelbeTro.Inventory.Contracts.CreateStockBatchRequest;
using CreateStockMovementRequest = BelbeTro.Inventory.Contracts.CreateStockMovementRequest;
using CreatePurchaseOrderRequest = BelbeTro.Inventory.Contracts.CreatePurchaseOrderRequest;
using CreateSaleInvoiceRequest = BelbeTro.Inventory.Contracts.CreateSaleInvoiceRequest;

namespace BelbeTro.Inventory.Application;

public interface IInventoryRepository
{
    /// <summary>
    /// The take count is the overview's only input besides the cancellation token.
    /// </summary>
    Task<InventoryOverviewResponse> GetOverviewAsync(int take, CancellationToken cancellationToken);

    Task<InventoryEntityCreatedResponse> CreateProductAsync(
        CreateProductRequest request,
        CancellationToken cancellationToken);

    Task<InventoryEntityCreatedResponse> CreateStockBatchAsync(
        CreateStockBatchRequest request,
        CancellationToken cancellationToken);

    /// <summary>
    /// Stock batches and stock movements are created through separate calls with separate request
    /// types.
    /// </summary>
    Task<InventoryEntityCreatedResponse> CreateStockMovementAsync(
        CreateStockMovementRequest request,
        CancellationToken cancellationToken);

    Task<InventoryEntityCreatedResponse> CreatePurchaseOrderAsync(
        CreatePurchaseOrderRequest request,
        CancellationToken cancellationToken);

    Task<InventoryEntityCreatedResponse> CreateSaleInvoiceAsync(
        CreateSaleInvoiceRequest request,
        CancellationToken cancellationToken);
}
