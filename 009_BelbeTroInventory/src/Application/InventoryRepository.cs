/*
 * Reads and writes the inventory tables with Dapper, using connections opened through the base
 * repository. Each public method opens its own connection and runs parameterized SQL. It returns
 * either an overview projection or the new row's key, read back through an OUTPUT INSERTED clause.
 * Product and stock batch inserts run as single statements without a transaction. Stock movements,
 * purchase orders and sale invoices each run two statements in one transaction that commits only
 * after both succeed. The class keeps no fields of its own, so calls share no state beyond the
 * connection factory handed to the base.
 */
using Dapper;
using BelbeTro.Inventory.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Inventory.Application;

public sealed class InventoryRepository : DapperRepository, IInventoryRepository
{
    public InventoryRepository(IBelbeTroDbConnectionFactory connectionFactory)
        : base(connectionFactory)
    {
    }

    /// <summary>
    /// Builds one page of product stock summaries and two counts over the whole product table in a
    /// single round trip. take limits only the item list, not the counts.
    /// </summary>
    public async Task<InventoryOverviewResponse> GetOverviewAsync(int take, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The stock CTE sums CurrentQty over every batch of a product. LEFT JOIN with COALESCE
        // keeps a product with no batches at 0 instead of dropping it. The low-stock count repeats
        // that sum and keeps products at or below ReorderLevel. For example, ReorderLevel 10 with
        // batches of 4 and 5 gives 9, which counts. A product with no batches and ReorderLevel 0
        // also counts, since 0 <= 0.
        const string sql = """
            WITH stock AS (
                SELECT p.ProductID, p.SKU, p.ProductName, p.ReorderLevel, p.SalePrice, COALESCE(SUM(sb.CurrentQty), 0) AS StockOnHand
                FROM inventory.Product p
                LEFT JOIN inventory.StockBatch sb ON sb.ProductID = p.ProductID
                GROUP BY p.ProductID, p.SKU, p.ProductName, p.ReorderLevel, p.SalePrice
            )
            SELECT TOP (@Take)
                ProductID AS ProductId,
                SKU,
                ProductName,
                StockOnHand,
                ReorderLevel,
                SalePrice
            FROM stock
            ORDER BY ProductName;

            SELECT COUNT(*) FROM inventory.Product;
            SELECT COUNT(*) FROM (
                SELECT 1
                FROM inventory.Product p
                LEFT JOIN inventory.StockBatch sb ON sb.ProductID = p.ProductID
                GROUP BY p.ProductID, p.ReorderLevel
                HAVING COALESCE(SUM(sb.CurrentQty), 0) <= p.ReorderLevel
            ) lowStock;
            """;

        // Buffered mode reads each result set fully into memory as it is consumed.
        using var grid = await connection.QueryMultipleAsync(
            new CommandDefinition(sql, new { Take = take }, flags: CommandFlags.Buffered, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // The grid must be read in the same order as the three SELECT statements: item rows, then
        // total count, then low-stock count. Reading them in another order maps the wrong result
        // set to each value.
        var items = (await grid.ReadAsync<InventoryProductSummary>().ConfigureAwait(false)).ToArray();
        var totalProducts = await grid.ReadSingleAsync<int>().ConfigureAwait(false);
        var lowStockCount = await grid.ReadSingleAsync<int>().ConfigureAwait(false);

        return new InventoryOverviewResponse(totalProducts, lowStockCount, items);
    }

    public async Task<InventoryEntityCreatedResponse> CreateProductAsync(CreateProductRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // OUTPUT INSERTED.ProductID returns the generated key as the scalar result, so no second
        // query is needed to fetch it.
        const string sql = """
            INSERT INTO inventory.Product (
                SKU, Barcode, ProductName, CategoryID,
                UnitName, ReorderLevel, CostPrice, SalePrice, IsActive)
            OUTPUT INSERTED.ProductID
            VALUES (
                @Sku, @Barcode, @ProductName, @CategoryId,
                @UnitName, @ReorderLevel, @CostPrice, @SalePrice, @IsActive);
            """;

        // SKU, product name and unit name are trimmed before storage. Barcode, category and the
        // numeric and flag fields are passed unchanged.
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                sql,
                new
                {
                    Sku = request.Sku.Trim(),
                    request.Barcode,
                    ProductName = request.ProductName.Trim(),
                    request.CategoryId,
                    UnitName = request.UnitName.Trim(),
                    request.ReorderLevel,
                    request.CostPrice,
                    request.SalePrice,
                    request.IsActive
                },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return new InventoryEntityCreatedResponse(id, "Product");
    }

    public async Task<InventoryEntityCreatedResponse> CreateStockBatchAsync(CreateStockBatchRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // OpeningQty is bound to both OpeningQty and CurrentQty, so a new batch starts with its
        // whole opening quantity on hand.
        const string sql = """
            INSERT INTO inventory.StockBatch (
                ProductID, WarehouseID, BatchNumber, ExpiryDate,
                OpeningQty, CurrentQty, CostPrice)
            OUTPUT INSERTED.StockBatchID
            VALUES (
                @ProductId, @WarehouseId, @BatchNumber, @ExpiryDate,
                @OpeningQty, @OpeningQty, @CostPrice);
            """;

        // A DateOnly expiry becomes a DateTime at midnight of that day, and a missing expiry stays
        // null.
        var id = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                sql,
                new
                {
                    request.ProductId,
                    request.WarehouseId,
                    request.BatchNumber,
                    ExpiryDate = request.ExpiryDate?.ToDateTime(TimeOnly.MinValue),
                    request.OpeningQty,
                    request.CostPrice
                },
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        return new InventoryEntityCreatedResponse(id, "StockBatch");
    }

    public async Task<InventoryEntityCreatedResponse> CreateStockMovementAsync(CreateStockMovementRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The movement insert and the batch quantity update share this transaction. If either
        // throws before Commit, the transaction is disposed uncommitted and neither change is
        // kept.
        using var transaction = connection.BeginTransaction();

        const string movementSql = """
            INSERT INTO inventory.StockMovement (
                ProductID, WarehouseID, MovementDate, MovementType, Quantity,
                UnitCost, ReferenceType, ReferenceID, Notes, CreatedByStaffID)
            OUTPUT INSERTED.MovementID
            VALUES (
                @ProductId, @WarehouseId, @MovementDate, @MovementType, @Quantity,
                @UnitCost, @ReferenceType, @ReferenceId, @Notes, @CreatedByStaffId);
            """;

        // The request itself is the parameter source, so Dapper binds each @ name in the SQL to
        // the request property of the same name.
        var movementId = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(movementSql, request, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

        // Only a MovementType of Out, in any letter case, subtracts; every other type adds.
        // Quantity 5 with type out gives a delta of -5, and with type In gives +5.
        var delta = string.Equals(request.MovementType, "Out", StringComparison.OrdinalIgnoreCase)
            ? -request.Quantity
            : request.Quantity;

        // Applies the delta to one batch only: the one with the highest StockBatchID for this
        // product and warehouse. If that pair has no batch, no row changes and the movement is
        // still recorded.
        const string stockUpdateSql = """
            UPDATE sb
            SET sb.CurrentQty = sb.CurrentQty + @Delta
            FROM inventory.StockBatch sb
            WHERE sb.ProductID = @ProductId
              AND sb.WarehouseID = @WarehouseId
              AND sb.StockBatchID = (
                  SELECT TOP (1) StockBatchID
                  FROM inventory.StockBatch
                  WHERE ProductID = @ProductId AND WarehouseID = @WarehouseId
                  ORDER BY StockBatchID DESC
              );
            """;

        await connection.ExecuteAsync(
            new CommandDefinition(stockUpdateSql, new { Delta = delta, request.ProductId, request.WarehouseId }, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

        transaction.Commit();
        return new InventoryEntityCreatedResponse(movementId, "StockMovement");
    }

    public async Task<InventoryEntityCreatedResponse> CreatePurchaseOrderAsync(CreatePurchaseOrderRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        // The header and line inserts share this transaction, so an order is not stored without
        // its line.
        using var transaction = connection.BeginTransaction();

        const string orderSql = """
            INSERT INTO inventory.PurchaseOrder (SupplierID, CampusID, OrderDate, Status, TotalAmount)
            OUTPUT INSERTED.PurchaseOrderID
            VALUES (@SupplierId, @CampusId, @OrderDate, @Status, @TotalAmount);
            """;

        // A blank or whitespace Status defaults to Open; otherwise it is trimmed. TotalAmount is
        // the single line's Quantity times UnitCost, so 3 at 12.50 gives 37.50. OrderDate becomes
        // midnight of that day.
        var orderId = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                orderSql,
                new
                {
                    request.SupplierId,
                    request.CampusId,
                    OrderDate = request.OrderDate.ToDateTime(TimeOnly.MinValue),
                    Status = string.IsNullOrWhiteSpace(request.Status) ? "Open" : request.Status.Trim(),
                    TotalAmount = request.Quantity * request.UnitCost
                },
                transaction: transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        const string lineSql = """
            INSERT INTO inventory.PurchaseOrderLine (PurchaseOrderID, ProductID, Quantity, UnitCost)
            OUTPUT INSERTED.PurchaseOrderLineID
            VALUES (@PurchaseOrderId, @ProductId, @Quantity, @UnitCost);
            """;

        // The line's generated key is read but discarded; only the order key is returned.
        await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(lineSql, new { PurchaseOrderId = orderId, request.ProductId, request.Quantity, request.UnitCost }, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

        transaction.Commit();
        return new InventoryEntityCreatedResponse(orderId, "PurchaseOrder");
    }

    public async Task<InventoryEntityCreatedResponse> CreateSaleInvoiceAsync(CreateSaleInvoiceRequest request, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken).ConfigureAwait(false);
        using var transaction = connection.BeginTransaction();

        // GrandTotal is the line total minus discount plus tax. For example, 4 units at 25.00 with
        // discount 10.00 and tax 9.00 gives 100.00 - 10.00 + 9.00 = 99.00.
        var totalAmount = request.Quantity * request.UnitPrice;
        var grandTotal = totalAmount - request.DiscountAmount + request.TaxAmount;

        const string invoiceSql = """
            INSERT INTO inventory.SaleInvoice (
                InvoiceNumber, CampusID, SaleDate, CustomerName,
                TotalAmount, DiscountAmount, TaxAmount, GrandTotal, PaymentStatus, CreatedByStaffID)
            OUTPUT INSERTED.SaleInvoiceID
            VALUES (
                @InvoiceNumber, @CampusId, @SaleDate, @CustomerName,
                @TotalAmount, @DiscountAmount, @TaxAmount, @GrandTotal, @PaymentStatus, @CreatedByStaffId);
            """;

        // InvoiceNumber is trimmed, and a blank PaymentStatus defaults to Unpaid. The two computed
        // totals are bound alongside the request's own discount and tax, so the stored amounts
        // stay consistent with each other.
        var invoiceId = await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(
                invoiceSql,
                new
                {
                    InvoiceNumber = request.InvoiceNumber.Trim(),
                    request.CampusId,
                    request.SaleDate,
                    request.CustomerName,
                    TotalAmount = totalAmount,
                    request.DiscountAmount,
                    request.TaxAmount,
                    GrandTotal = grandTotal,
                    PaymentStatus = string.IsNullOrWhiteSpace(request.PaymentStatus) ? "Unpaid" : request.PaymentStatus.Trim(),
                    request.CreatedByStaffId
                },
                transaction: transaction,
                cancellationToken: cancellationToken)).ConfigureAwait(false);

        const string lineSql = """
            INSERT INTO inventory.SaleInvoiceLine (SaleInvoiceID, ProductID, Quantity, UnitPrice)
            OUTPUT INSERTED.SaleInvoiceLineID
            VALUES (@SaleInvoiceId, @ProductId, @Quantity, @UnitPrice);
            """;

        // The invoice line records the product sold. This method does not change any StockBatch
        // quantity.
        await connection.ExecuteScalarAsync<long>(
            new CommandDefinition(lineSql, new { SaleInvoiceId = invoiceId, request.ProductId, request.Quantity, request.UnitPrice }, transaction: transaction, cancellationToken: cancellationToken)).ConfigureAwait(false);

        transaction.Commit();
        return new InventoryEntityCreatedResponse(invoiceId, "SaleInvoice");
    }
}
