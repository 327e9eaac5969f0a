/*
 * Exposes inventory operations as a thin pass-through to the injected repository. Each method
 * forwards its arguments and returns the repository's task unchanged, with no validation, mapping
 * or extra state in between.
 */
using BelbeTro.Inventory;
using BelbeTro.Inventory.Contracts;

namespace BelbeTro.Inventory.Application;

public sealed class InventoryService : IInventoryService
{
    /// <summary>
    /// The only dependency. All reads and writes, including their transactions, happen inside the
    /// repository calls made through it.
    /// </summary>
    private readonly IInventoryRepository _repository;

    public InventoryService(IInventoryRepository repository)
    {
        _repository = repository;
    }

    /// <summary>
    /// take is passed through as given, so it limits only the returned items, not the counts.
    /// </summary>
    public Task<InventoryOverviewResponse> GetOverviewAsync(int take, CancellationToken cancellationToken)
        => _repository.GetOverviewAsync(take, cancellationToken);

    public Task<InventoryEntityCreatedResponse> CreateProductAsync(CreateProductRequest request, CancellationToken cancellationToken)
        => _repository.CreateProductAsync(request, cancellationToken);

    public Task<InventoryEntityCreatedResponse> CreateStockBatchAsync(CreateStockBatchRequest request, CancellationToken cancellationToken)
        => _repository.CreateStockBatchAsync(request, cancellationToken);

    public Task<InventoryEntityCreatedResponse> CreateStockMovementAsync(CreateStockMovementRequest request, CancellationToken cancellationToken)
        => _repository.CreateStockMovementAsync(request, cancellationToken);

    public Task<InventoryEntityCreatedResponse> CreatePurchaseOrderAsync(CreatePurchaseOrderRequest request, CancellationToken cancellationToken)
        => _repository.CreatePurchaseOrderAsync(request, cancellationToken);

    public Task<InventoryEntityCreatedResponse> CreateSaleInvoiceAsync(CreateSaleInvoiceRequest request, CancellationToken cancellationToken)
        => _repository.CreateSaleInvoiceAsync(request, cancellationToken);
}
