/*
 * Application service that passes inventory reads and writes to a repository, checking arguments
 * before each write. Reads go straight through, except that list reads clamp their row count. Each
 * write runs its own checks and throws InvalidOperationException on the first failure, so the
 * repository is never called with input these checks reject. Three static, case-insensitive word
 * sets for purchase destination, buyer type and payment method back the string checks.
 * ValidateCommon holds the campus, warehouse, product and quantity rules shared by sales,
 * requisitions and purchase orders.
 */
using BelbeTro.Inventory.Contracts;

namespace BelbeTro.Inventory.Application;

public sealed class InventoryOperationsService : IInventoryOperationsService
{
    /// <summary>
    /// The only instance state, set once in the constructor and used by every public method.
    /// </summary>
    private readonly IInventoryOperationsRepository _repository;
    public InventoryOperationsService(IInventoryOperationsRepository repository) => _repository = repository;
    public Task<IReadOnlyCollection<InventoryOptionResponse>> GetSuppliersAsync(CancellationToken cancellationToken) => _repository.GetSuppliersAsync(cancellationToken);
    public Task<IReadOnlyCollection<InventoryOptionResponse>> GetWarehousesAsync(long userId, CancellationToken cancellationToken) => _repository.GetWarehousesAsync(userId, cancellationToken);
    public Task<IReadOnlyCollection<InventoryOptionResponse>> GetProductsAsync(CancellationToken cancellationToken) => _repository.GetProductsAsync(cancellationToken);
    public Task<InventoryModuleDashboardResponse> GetDashboardAsync(string module, long userId, CancellationToken cancellationToken) => _repository.GetDashboardAsync(module, userId, cancellationToken);
    /// <summary>
    /// Math.Clamp bounds the row count to 1..1000 before it reaches the repository; for example,
    /// take 0 becomes 1 and take 5000 becomes 1000.
    /// </summary>
    public Task<IReadOnlyCollection<InventoryStockPositionResponse>> GetStockPositionsAsync(long userId, int take, CancellationToken cancellationToken) => _repository.GetStockPositionsAsync(userId, Math.Clamp(take, 1, 1000), cancellationToken);
    /// <summary>
    /// Purchase orders, shop sales and store requisitions use a lower cap of 200, so take 500
    /// becomes 200.
    /// </summary>
    public Task<IReadOnlyCollection<PurchaseOrderSummaryResponse>> GetPurchaseOrdersAsync(long userId, int take, CancellationToken cancellationToken) => _repository.GetPurchaseOrdersAsync(userId, Math.Clamp(take, 1, 200), cancellationToken);
    public Task<PurchaseReportSnapshotResponse> GetPurchaseReportSnapshotAsync(long userId, CancellationToken cancellationToken) => _repository.GetPurchaseReportSnapshotAsync(userId, cancellationToken);
    public Task<IReadOnlyCollection<ShopSaleSummaryResponse>> GetShopSalesAsync(long userId, int take, CancellationToken cancellationToken) => _repository.GetShopSalesAsync(userId, Math.Clamp(take, 1, 200), cancellationToken);
    public Task<ShopReportSnapshotResponse> GetShopReportSnapshotAsync(long userId, CancellationToken cancellationToken) => _repository.GetShopReportSnapshotAsync(userId, cancellationToken);
    public Task<IReadOnlyCollection<StoreRequisitionSummaryResponse>> GetStoreRequisitionsAsync(long userId, int take, CancellationToken cancellationToken) => _repository.GetStoreRequisitionsAsync(userId, Math.Clamp(take, 1, 200), cancellationToken);
    public Task<StoreReportSnapshotResponse> GetStoreReportSnapshotAsync(long userId, CancellationToken cancellationToken) => _repository.GetStoreReportSnapshotAsync(userId, cancellationToken);

    /// <summary>
    /// Checks run in a fixed order: required text first, then warehouse, then non-negative numbers.
    /// The first failure throws and the repository is not called.
    /// </summary>
    public Task<RegisterProductWithOpeningStockResponse> RegisterProductWithOpeningStockAsync(RegisterProductWithOpeningStockRequest request, long userId, CancellationToken cancellationToken)
    {
        // IsNullOrWhiteSpace rejects null, empty and blank values alike, so a SKU of "   " fails
        // here.
        if (string.IsNullOrWhiteSpace(request.Sku) || string.IsNullOrWhiteSpace(request.ProductName) || string.IsNullOrWhiteSpace(request.UnitName))
        {
            throw new InvalidOperationException("SKU, product name, and unit are required.");
        }

        if (request.WarehouseId <= 0)
        {
            throw new InvalidOperationException("An opening warehouse is required.");
        }

        // Zero passes this check, so a product can be registered with zero opening quantity, zero
        // reorder level or zero prices.
        if (request.ReorderLevel < 0 || request.CostPrice < 0 || request.SalePrice < 0 || request.OpeningQuantity < 0)
        {
            throw new InvalidOperationException("Stock levels and prices cannot be negative.");
        }

        return _repository.RegisterProductWithOpeningStockAsync(request, userId, cancellationToken);
    }

    public Task<PurchaseOrderSummaryResponse> CreatePurchaseOrderAsync(CreateManagedPurchaseOrderRequest request, long userId, CancellationToken cancellationToken)
    {
        // The same validation as update, so create and update accept exactly the same request
        // shapes.
        ValidatePurchaseOrder(request);
        return _repository.CreatePurchaseOrderAsync(request, userId, cancellationToken);
    }

    public Task<PurchaseOrderSummaryResponse> UpdatePurchaseOrderAsync(
        long purchaseOrderId,
        CreateManagedPurchaseOrderRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // The id is checked before the request body, so an invalid id is reported even when the
        // body is also invalid.
        if (purchaseOrderId <= 0)
        {
            throw new InvalidOperationException("Purchase order is required.");
        }

        ValidatePurchaseOrder(request);
        return _repository.UpdatePurchaseOrderAsync(purchaseOrderId, request, userId, cancellationToken);
    }

    public Task<DeletePurchaseOrderResponse> DeletePurchaseOrderAsync(
        long purchaseOrderId,
        long userId,
        CancellationToken cancellationToken)
    {
        // Delete takes no body, so a positive id is the only requirement checked here.
        if (purchaseOrderId <= 0)
        {
            throw new InvalidOperationException("Purchase order is required.");
        }

        return _repository.DeletePurchaseOrderAsync(purchaseOrderId, userId, cancellationToken);
    }

    public Task<SubmitPurchaseOrderResponse> SubmitPurchaseOrderAsync(
        long purchaseOrderId,
        long userId,
        CancellationToken cancellationToken)
    {
        // Only the id is checked; any rules about which orders may be submitted sit with the
        // repository.
        if (purchaseOrderId <= 0)
        {
            throw new InvalidOperationException("Purchase order is required.");
        }

        return _repository.SubmitPurchaseOrderAsync(purchaseOrderId, userId, cancellationToken);
    }

    public Task<PurchaseOrderSummaryResponse> ReceivePurchaseOrderAsync(long purchaseOrderId, ReceivePurchaseOrderRequest request, long userId, CancellationToken cancellationToken)
    {
        // Only the id and a strictly positive quantity are checked; no other field of the receipt
        // request is examined here.
        if (purchaseOrderId <= 0 || request.Quantity <= 0)
        {
            throw new InvalidOperationException("A purchase order and positive receipt quantity are required.");
        }

        return _repository.ReceivePurchaseOrderAsync(purchaseOrderId, request, userId, cancellationToken);
    }

    public Task<ShopSaleSummaryResponse> CreateShopSaleAsync(CreateManagedShopSaleRequest request, long userId, CancellationToken cancellationToken)
    {
        // Common checks run first, so a missing campus or warehouse is reported before any buyer
        // or payment error.
        ValidateCommon(request.CampusId, request.WarehouseId, request.ProductId, request.Quantity);
        if (!BuyerTypes.Contains(request.BuyerType))
        {
            throw new InvalidOperationException("Buyer type must be Student, Staff, or WalkIn.");
        }

        if (!PaymentMethods.Contains(request.PaymentMethod))
        {
            throw new InvalidOperationException("Payment method is not supported.");
        }

        // Fee Bill needs both a Student buyer type and a StudentId value. Matching ignores case,
        // so "feebill" with buyer "student" and no StudentId is rejected.
        if (request.PaymentMethod.Equals("FeeBill", StringComparison.OrdinalIgnoreCase) &&
            (!request.BuyerType.Equals("Student", StringComparison.OrdinalIgnoreCase) || !request.StudentId.HasValue))
        {
            throw new InvalidOperationException("Fee Bill payment requires a student buyer.");
        }

        // The discount must be non-negative and strictly below the gross amount. With quantity 2
        // and unit price 5 the gross is 10: a discount of 9.99 passes, and 10 is rejected.
        if (request.UnitPrice <= 0 || request.DiscountAmount < 0 || request.DiscountAmount >= request.Quantity * request.UnitPrice)
        {
            throw new InvalidOperationException("Sale price or discount is invalid.");
        }

        return _repository.CreateShopSaleAsync(request, userId, cancellationToken);
    }

    public Task<StoreRequisitionSummaryResponse> CreateStoreRequisitionAsync(CreateStoreRequisitionRequest request, long userId, CancellationToken cancellationToken)
    {
        // Requisitions get only the shared campus, warehouse, product and quantity checks.
        ValidateCommon(request.CampusId, request.WarehouseId, request.ProductId, request.Quantity);
        return _repository.CreateStoreRequisitionAsync(request, userId, cancellationToken);
    }

    public Task<StoreRequisitionSummaryResponse> UpdateStoreRequisitionAsync(
        long requisitionId,
        CreateStoreRequisitionRequest request,
        long userId,
        CancellationToken cancellationToken)
    {
        // Same order as purchase-order update: id first, then the shared field checks.
        if (requisitionId <= 0)
        {
            throw new InvalidOperationException("Store requisition is required.");
        }

        ValidateCommon(request.CampusId, request.WarehouseId, request.ProductId, request.Quantity);
        return _repository.UpdateStoreRequisitionAsync(requisitionId, request, userId, cancellationToken);
    }

    public Task<DeleteStoreRequisitionResponse> DeleteStoreRequisitionAsync(
        long requisitionId,
        long userId,
        CancellationToken cancellationToken)
    {
        // Delete checks only that the requisition id is positive.
        if (requisitionId <= 0)
        {
            throw new InvalidOperationException("Store requisition is required.");
        }

        return _repository.DeleteStoreRequisitionAsync(requisitionId, userId, cancellationToken);
    }

    /// <summary>
    /// Issuing checks only the id; stock and status handling sit with the repository.
    /// </summary>
    public Task<StoreRequisitionSummaryResponse> IssueStoreRequisitionAsync(long requisitionId, long userId, CancellationToken cancellationToken)
    {
        if (requisitionId <= 0)
        {
            throw new InvalidOperationException("Store requisition is required.");
        }

        return _repository.IssueStoreRequisitionAsync(requisitionId, userId, cancellationToken);
    }

    /// <summary>
    /// Each set uses OrdinalIgnoreCase, so "shop", "SHOP" and "Shop" all match. Adding a value here
    /// widens what validation accepts.
    /// </summary>
    private static readonly HashSet<string> PurposeModules = new(StringComparer.OrdinalIgnoreCase) { "Shop", "Store" };
    private static readonly HashSet<string> BuyerTypes = new(StringComparer.OrdinalIgnoreCase) { "Student", "Staff", "WalkIn" };
    /// <summary>
    /// The Fee Bill rule in CreateShopSaleAsync depends on "FeeBill" being in this set; otherwise
    /// such a sale fails here first.
    /// </summary>
    private static readonly HashSet<string> PaymentMethods = new(StringComparer.OrdinalIgnoreCase)
    {
        "Cash", "Card", "BankTransfer", "Online", "FeeBill"
    };

    /// <summary>
    /// Zero and negative values count as missing. Campus and warehouse are checked before product
    /// and quantity, so only the first failing pair's message is thrown.
    /// </summary>
    private static void ValidateCommon(long campusId, long warehouseId, long productId, decimal quantity)
    {
        if (campusId <= 0 || warehouseId <= 0)
        {
            throw new InvalidOperationException("Campus and warehouse are required.");
        }

        if (productId <= 0 || quantity <= 0)
        {
            throw new InvalidOperationException("Product and positive quantity are required.");
        }
    }

    /// <summary>
    /// Runs for both purchase-order create and update: destination, then the shared checks, then
    /// supplier, then unit cost. The first failure throws.
    /// </summary>
    private static void ValidatePurchaseOrder(CreateManagedPurchaseOrderRequest request)
    {
        if (!PurposeModules.Contains(request.PurposeModule))
        {
            throw new InvalidOperationException("Purchase destination must be Shop or Store.");
        }

        ValidateCommon(request.CampusId, request.WarehouseId, request.ProductId, request.Quantity);
        if (request.SupplierId <= 0)
        {
            throw new InvalidOperationException("Supplier is required.");
        }

        // Unit cost must be strictly positive here, while product registration allows a zero cost
        // price.
        if (request.UnitCost <= 0)
        {
            throw new InvalidOperationException("Unit cost must be greater than zero.");
        }
    }
}
