/*
 * Runs the inventory operations service and sorts each call into one of two outcomes: it passed
 * validation and tried to open a connection, or it was refused with an exact message. The shared
 * base requests are valid. Each refused case changes one or two fields with a with-expression.
 * When two fields are wrong, the expected message shows which check runs first.
 */
using System.Data.Common;
using BelbeTro.Inventory.Application;
using BelbeTro.Inventory.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Inventory.Tests;

/// <summary>
/// Service and repository joined as the program registers them. The connection factory throws
/// DatabaseReached, so a request that passes validation ends there, and a refused one never gets
/// that far.
/// </summary>
public sealed class InventoryOperationsServiceTests
{
    /// <summary>
    /// Marker exception. Seeing it proves the call got past every check done before the first
    /// connection is opened.
    /// </summary>
    private sealed class DatabaseReached : Exception;

    private sealed class UnreachableDatabase : IBelbeTroDbConnectionFactory
    {
        public Task<DbConnection> CreateOpenConnectionAsync(CancellationToken cancellationToken) => throw new DatabaseReached();
    }

    /// <summary>
    /// One instance is shared by all tests. No call gets past the connection factory, so nothing is
    /// written anywhere.
    /// </summary>
    private static readonly IInventoryOperationsService Service =
        new InventoryOperationsService(new InventoryOperationsRepository(new UnreachableDatabase()));

    /// <summary>
    /// xUnit's ThrowsAsync matches the exact exception type, so a validation failure here does not
    /// count as reaching the database.
    /// </summary>
    private static Task Reaches(Func<IInventoryOperationsService, Task> call) => Assert.ThrowsAsync<DatabaseReached>(() => call(Service));

    /// <summary>
    /// The exception must be exactly InvalidOperationException, and its message must equal the
    /// given text character for character.
    /// </summary>
    private static async Task Refused(string message, Func<IInventoryOperationsService, Task> call)
        => Assert.Equal(message, (await Assert.ThrowsAsync<InvalidOperationException>(() => call(Service))).Message);

    /// <summary>
    /// Valid base order. Its purpose module is the lowercase "store", so the Shop/Store destination
    /// check must ignore case.
    /// </summary>
    private static readonly CreateManagedPurchaseOrderRequest Order = new(1, 1, 1, "store", new DateOnly(2026, 1, 5), 1, 4, 2.5m, null);
    /// <summary>
    /// Valid base sale: a lowercase "student" buyer with a student id paying by "FeeBill". A
    /// discount of 150 on this sale is refused.
    /// </summary>
    private static readonly CreateManagedShopSaleRequest Sale = new(1, 1, new DateOnly(2026, 1, 5), "student", 7, null, null, "FeeBill", 1, 3, 50, 149.99m);
    private static readonly CreateStoreRequisitionRequest Requisition = new(1, 1, 1, 2, "Lab");
    /// <summary>
    /// A product with zero opening stock and zero prices. The zero values pass because only
    /// negative values are refused.
    /// </summary>
    private static readonly RegisterProductWithOpeningStockRequest Product = new("SKU-1", null, "Pen", "pcs", 0, 0, 0, 1, 0, null, null);

    [Fact]
    public async Task PurchaseOrders_ValidOrderAndReceiptReachTheDatabase_BadOnesAreRefused()
    {
        await Reaches(s => s.CreatePurchaseOrderAsync(Order, 1, default));
        await Reaches(s => s.ReceivePurchaseOrderAsync(5, new ReceivePurchaseOrderRequest(1, null, null, null), 1, default));
        await Refused("Purchase destination must be Shop or Store.", s => s.CreatePurchaseOrderAsync(Order with { PurposeModule = "Office" }, 1, default));
        // Updating an order runs the same request checks as creating one.
        await Refused("Supplier is required.", s => s.UpdatePurchaseOrderAsync(5, Order with { SupplierId = 0 }, 1, default));
        await Refused("Unit cost must be greater than zero.", s => s.CreatePurchaseOrderAsync(Order with { UnitCost = 0 }, 1, default));
        // The unit cost of 0 would also be refused, but the missing order id is reported, so the
        // id check comes before the line checks.
        await Refused("Purchase order is required.", s => s.UpdatePurchaseOrderAsync(0, Order with { UnitCost = 0 }, 1, default));
        // A receipt quantity of 0 is refused with the same message as a missing order.
        await Refused("A purchase order and positive receipt quantity are required.", s => s.ReceivePurchaseOrderAsync(5, new ReceivePurchaseOrderRequest(0, null, null, null), 1, default));
    }

    [Fact]
    public async Task ShopCheckout_FeeBillForAStudentReachesTheDatabase_BadSalesAreRefused()
    {
        await Reaches(s => s.CreateShopSaleAsync(Sale, 1, default));
        // Both the quantity and the buyer type are wrong. The quantity message wins, so the
        // product check runs before the buyer-type check.
        await Refused("Product and positive quantity are required.", s => s.CreateShopSaleAsync(Sale with { Quantity = 0, BuyerType = "Teacher" }, 1, default));
        await Refused("Buyer type must be Student, Staff, or WalkIn.", s => s.CreateShopSaleAsync(Sale with { BuyerType = "Teacher" }, 1, default));
        await Refused("Payment method is not supported.", s => s.CreateShopSaleAsync(Sale with { PaymentMethod = "Cheque" }, 1, default));
        // A Fee Bill needs both a Student buyer type and a student id; missing either one gives
        // the same message.
        await Refused("Fee Bill payment requires a student buyer.", s => s.CreateShopSaleAsync(Sale with { BuyerType = "Staff" }, 1, default));
        await Refused("Fee Bill payment requires a student buyer.", s => s.CreateShopSaleAsync(Sale with { StudentId = null }, 1, default));
        await Refused("Sale price or discount is invalid.", s => s.CreateShopSaleAsync(Sale with { DiscountAmount = 150 }, 1, default));
    }

    [Fact]
    public async Task Requisitions_ValidOnesReachTheDatabase_BadOnesAreRefused()
    {
        await Reaches(s => s.CreateStoreRequisitionAsync(Requisition, 1, default));
        await Reaches(s => s.IssueStoreRequisitionAsync(3, 1, default));
        // Both the warehouse and the quantity are zero, and the campus/warehouse check is reported
        // first.
        await Refused("Campus and warehouse are required.", s => s.CreateStoreRequisitionAsync(Requisition with { WarehouseId = 0, Quantity = 0 }, 1, default));
        await Refused("Product and positive quantity are required.", s => s.UpdateStoreRequisitionAsync(3, Requisition with { Quantity = 0 }, 1, default));
        await Refused("Store requisition is required.", s => s.IssueStoreRequisitionAsync(0, 1, default));
    }

    [Fact]
    public async Task ProductRegistration_ZeroOpeningStockReachesTheDatabase_BadOnesAreRefused()
    {
        await Reaches(s => s.RegisterProductWithOpeningStockAsync(Product, 1, default));
        // A SKU made only of spaces counts as missing.
        await Refused("SKU, product name, and unit are required.", s => s.RegisterProductWithOpeningStockAsync(Product with { Sku = "  " }, 1, default));
        await Refused("An opening warehouse is required.", s => s.RegisterProductWithOpeningStockAsync(Product with { WarehouseId = 0 }, 1, default));
        await Refused("Stock levels and prices cannot be negative.", s => s.RegisterProductWithOpeningStockAsync(Product with { SalePrice = -1 }, 1, default));
    }
}
