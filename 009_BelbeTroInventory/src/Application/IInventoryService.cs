/*
 * Declares the catalog operations with exactly the signatures of IInventoryRepository: one
 * overview read and five creates for products, stock batches, stock movements, purchase orders and
 * sale invoices.
 */
using InventoryOverviewResponse = BelbeTro.Inventory.Contracts.InventoryOverviewResponse;
using InventoryEntityCreatedResponse = BelbeTro.Inventory.Contracts.InventoryEntityCreatedResponse;
using CreateProductRequest = BelbeTro.Inventory.Contracts.CreateProductRequest;
using CreateStockBatchRequest = BelbeTro.Inventory.Contracts.CreateStockBatchRequest;
using CreateStockMovementRequest = BelbeTro.Inventory.Contracts.CreateStockMovementRequest;
using CreatePurchaseOrderRequest = BelbeTro.Inventory.Contracts.CreatePurchaseOrderRequest;
using CreateSaleInvoiceRequest = BelbeTro.Inventory.Contracts.CreateSaleInvoiceRequest;

namespace BelbeTro.Inventory.Application;

/// <summary>
/// Because the member lists match, a class implementing both this and IInventoryRepository needs
/// only one method body per operation.
/// </summary>
public interface IInventoryService
{
    Task<InventoryOverviewResponse> GetOverviewAsync(int take, CancellationToken cancellationToken);

    Task<InventoryEntityCreatedResponse> CreateProductAsync(
        CreateProductRequest request,
        CancellationToken cancellationToken);

    Task<InventoryEntityCreatedResponse> CreateStockBatchAsync(
        CreateStockBatchRequest request,
        CancellationToken cancellationToken);

    Task<InventoryEntityCreatedResponse> CreateStockMovementAsync(
        CreateStockMovementRequest request,
        CancellationToken cancellationToken);

    /// <summary>
    /// This CreatePurchaseOrderRequest is a different type from the
    /// CreateManagedPurchaseOrderRequest used by IInventoryOperationsService.
    /// </summary>
    Task<InventoryEntityCreatedResponse> CreatePurchaseOrderAsync(
        CreatePurchaseOrderRequest request,
        CancellationToken cancellationToken);

    Task<InventoryEntityCreatedResponse> CreateSaleInvoiceAsync(
        CreateSaleInvoiceRequest request,
        CancellationToken cancellationToken);
}
