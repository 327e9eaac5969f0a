/*
 * Implements the inventory module's purchasing, shop-sale and store-requisition operations, plus
 * their lookups, dashboards and report snapshots, as hand-written SQL run through Dapper. Every
 * read and write is filtered through security.UserCampusAccess, so a user only sees or changes
 * rows in campuses where their access row is active. Write methods open a connection, begin a
 * transaction, lock or check the target rows, apply all inserts and updates, commit, and then
 * usually re-read the result on a fresh connection through LoadPurchaseAsync, LoadRequisitionAsync
 * or GetShopSalesAsync. Stock changes are kept in step across three tables: StockBatch holds
 * current quantities, StockMovement records each change, and the document rows (receipts, sale
 * lines, requisition lines) record what caused it.
 */
using System.Data;
using System.Text.Json;
using Dapper;
using BelbeTro.Inventory.Contracts;
using BelbeTro.Shared.Infrastructure.Persistence;

namespace BelbeTro.Inventory.Application;

/// <summary>
/// Gets its connections from the base DapperRepository's OpenConnectionAsync and holds no mutable
/// state, so each method call is independent apart from the database rows it shares with other
/// calls.
/// </summary>
public sealed class InventoryOperationsRepository(IBelbeTroDbConnectionFactory connectionFactory)
    : DapperRepository(connectionFactory), IInventoryOperationsRepository, IInventoryOperationsService
{
    /// <summary>
    /// Shared SELECT for purchase-order summaries, used by the list method and by
    /// LoadPurchaseAsync. It yields one row per order line, and ReceivedQuantity sums every
    /// goods-receipt line for that order line, or 0 when none exist. The text ends with a newline,
    /// so callers can append their access JOIN and WHERE or ORDER BY directly.
    /// </summary>
    private const string PurchaseSelect = """
SELECT po.PurchaseOrderID,po.PurchaseOrderNumber,s.SupplierName,c.CampusName,w.WarehouseName,po.PurposeModule,
       po.OrderDate,po.Status,po.TotalAmount,po.ApprovalRequestID,p.ProductName,po.SupplierID,po.WarehouseID,pol.ProductID,pol.Quantity,pol.UnitCost,po.Notes,
       COALESCE((SELECT SUM(grl.ReceivedQuantity) FROM inventory.GoodsReceiptLine grl WHERE grl.PurchaseOrderLineID=pol.PurchaseOrderLineID),0) ReceivedQuantity
FROM inventory.PurchaseOrder po
INNER JOIN inventory.Supplier s ON s.SupplierID=po.SupplierID
INNER JOIN core.Campus c ON c.CampusID=po.CampusID
INNER JOIN inventory.Warehouse w ON w.WarehouseID=po.WarehouseID
INNER JOIN inventory.PurchaseOrderLine pol ON pol.PurchaseOrderID=po.PurchaseOrderID
INNER JOIN inventory.Product p ON p.ProductID=pol.ProductID

""";
    /// <summary>
    /// Shared SELECT for requisition summaries, one row per requisition line. CONCAT treats NULL
    /// names as empty, so a user with no person names yields a single space, which NULLIF turns
    /// into NULL so that COALESCE falls back to the username.
    /// </summary>
    private const string RequisitionSelect = """
SELECT r.StoreRequisitionID,r.CampusID,r.WarehouseID,l.ProductID,r.RequisitionNumber,c.CampusName,w.WarehouseName,p.ProductName,l.RequestedQuantity,l.IssuedQuantity,
       r.Status,COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),u.Username) RequestedBy,r.RequestedOn,r.Purpose
FROM inventory.StoreRequisition r
INNER JOIN core.Campus c ON c.CampusID=r.CampusID
INNER JOIN inventory.Warehouse w ON w.WarehouseID=r.WarehouseID
INNER JOIN inventory.StoreRequisitionLine l ON l.StoreRequisitionID=r.StoreRequisitionID
INNER JOIN inventory.Product p ON p.ProductID=l.ProductID
INNER JOIN security.AppUser u ON u.UserID=r.RequestedByUserID
LEFT JOIN core.Person person ON person.PersonID=u.PersonID

""";
    /// <summary>
    /// Lists active suppliers ordered by name. CampusId is selected as a typed NULL so the rows fit
    /// the same option shape that warehouses use.
    /// </summary>
    public async Task<IReadOnlyCollection<InventoryOptionResponse>> GetSuppliersAsync(CancellationToken cancellationToken) { using var connection = await OpenConnectionAsync(cancellationToken); return (await connection.QueryAsync<InventoryOptionResponse>(new CommandDefinition("SELECT SupplierID Id,SupplierName Name,CAST(NULL AS BIGINT) CampusId FROM inventory.Supplier WHERE IsActive=1 ORDER BY SupplierName", cancellationToken: cancellationToken))).ToArray(); }
    /// <summary>
    /// Lists only active warehouses whose campus has an active access row for this user, with the
    /// campus id kept so callers can tie a warehouse to its campus.
    /// </summary>
    public async Task<IReadOnlyCollection<InventoryOptionResponse>> GetWarehousesAsync(long userId, CancellationToken cancellationToken) { using var connection = await OpenConnectionAsync(cancellationToken); return (await connection.QueryAsync<InventoryOptionResponse>(new CommandDefinition("SELECT w.WarehouseID Id,w.WarehouseName Name,w.CampusID FROM inventory.Warehouse w\nINNER JOIN security.UserCampusAccess a ON a.CampusID=w.CampusID AND a.UserID=@UserId AND a.IsActive=1\nWHERE w.IsActive=1 ORDER BY w.WarehouseName", new { UserId = userId }, cancellationToken: cancellationToken))).ToArray(); }
    /// <summary>
    /// Lists active products with the SKU folded into the display name, for example a product "Pen"
    /// with SKU "P-01" shows as "Pen (P-01)".
    /// </summary>
    public async Task<IReadOnlyCollection<InventoryOptionResponse>> GetProductsAsync(CancellationToken cancellationToken) { using var connection = await OpenConnectionAsync(cancellationToken); return (await connection.QueryAsync<InventoryOptionResponse>(new CommandDefinition("SELECT ProductID Id,CONCAT(ProductName,N' (',SKU,N')') Name,CAST(NULL AS BIGINT) CampusId FROM inventory.Product WHERE IsActive=1 ORDER BY ProductName", cancellationToken: cancellationToken))).ToArray(); }

    /// <summary>
    /// Builds the five dashboard figures in one round trip. The last three figures change meaning
    /// with the module: Purchase, Shop, or Store for anything else.
    /// </summary>
    public async Task<InventoryModuleDashboardResponse> GetDashboardAsync(string module, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        // Maps the free-form module argument, ignoring case, onto the exact labels the SQL CASE
        // compares against. For example "PURCHASE" becomes "Purchase", "shop" becomes "Shop", and
        // any other text, including "store" or a typo, becomes "Store".
        var moduleName = module.Equals("purchase", StringComparison.OrdinalIgnoreCase) ? "Purchase" : module.Equals("shop", StringComparison.OrdinalIgnoreCase) ? "Shop" : "Store";
        // The five result sets are read in order below. They are: active products; low-stock
        // product and warehouse pairs in accessible campuses; a module count (open orders, today's
        // sales or unissued requisitions); month-to-date purchase or sale value (0 for Store); and
        // an attention count. In the low-stock count, a pair with no batches sums to 0, and a pair
        // with ReorderLevel 5 and batches of 3 and 1 (total 4) is counted. The Shop attention
        // count covers active products with no positive batch in any warehouse and has no campus
        // join.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT COUNT(*) FROM inventory.Product WHERE IsActive=1;
SELECT COUNT(*) FROM (SELECT p.ProductID,w.WarehouseID FROM inventory.Product p CROSS JOIN inventory.Warehouse w
 INNER JOIN security.UserCampusAccess a ON a.CampusID=w.CampusID AND a.UserID=@UserId AND a.IsActive=1
 LEFT JOIN inventory.StockBatch b ON b.ProductID=p.ProductID AND b.WarehouseID=w.WarehouseID
 WHERE p.IsActive=1 AND w.IsActive=1 GROUP BY p.ProductID,w.WarehouseID,p.ReorderLevel HAVING COALESCE(SUM(b.CurrentQty),0)<=p.ReorderLevel) x;
SELECT CASE @Module WHEN N'Purchase' THEN (SELECT COUNT(*) FROM inventory.PurchaseOrder po INNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE po.Status IN(N'Draft',N'Submitted',N'Approved',N'PartiallyReceived'))
 WHEN N'Shop' THEN (SELECT COUNT(*) FROM inventory.SaleInvoice si INNER JOIN security.UserCampusAccess a ON a.CampusID=si.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE si.SaleDate>=CONVERT(date,GETDATE()))
 ELSE (SELECT COUNT(*) FROM inventory.StoreRequisition r INNER JOIN security.UserCampusAccess a ON a.CampusID=r.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE r.Status<>N'Issued') END;
SELECT CASE @Module WHEN N'Purchase' THEN COALESCE((SELECT SUM(po.TotalAmount) FROM inventory.PurchaseOrder po INNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE po.OrderDate>=DATEFROMPARTS(YEAR(GETDATE()),MONTH(GETDATE()),1)),0)
 WHEN N'Shop' THEN COALESCE((SELECT SUM(si.GrandTotal) FROM inventory.SaleInvoice si INNER JOIN security.UserCampusAccess a ON a.CampusID=si.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE si.SaleDate>=DATEFROMPARTS(YEAR(GETDATE()),MONTH(GETDATE()),1)),0) ELSE 0 END;
SELECT CASE @Module WHEN N'Purchase' THEN (SELECT COUNT(*) FROM inventory.PurchaseOrder po INNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE po.Status=N'Submitted')
 WHEN N'Shop' THEN (SELECT COUNT(*) FROM inventory.Product p WHERE p.IsActive=1 AND NOT EXISTS(SELECT 1 FROM inventory.StockBatch b WHERE b.ProductID=p.ProductID AND b.CurrentQty>0))
 ELSE (SELECT COUNT(*) FROM inventory.StoreRequisition r INNER JOIN security.UserCampusAccess a ON a.CampusID=r.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE r.Status=N'Draft') END;
""", new { UserId = userId, Module = moduleName }, cancellationToken: cancellationToken));
        // The reads must follow the order of the SELECT statements. Each ReadSingleAsync consumes
        // exactly one scalar row, and the fourth is read as decimal because it is a money total,
        // not a count.
        return new(await grid.ReadSingleAsync<int>(),await grid.ReadSingleAsync<int>(),await grid.ReadSingleAsync<int>(),await grid.ReadSingleAsync<decimal>(),await grid.ReadSingleAsync<int>());
    }

    /// <summary>
    /// Returns stock on hand per product and warehouse, including pairs with no stock at all. Take
    /// limits the number of pairs returned.
    /// </summary>
    public async Task<IReadOnlyCollection<InventoryStockPositionResponse>> GetStockPositionsAsync(long userId, int take, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        // The CROSS JOIN pairs every active product with every accessible active warehouse, and
        // the LEFT JOIN to batches keeps pairs with no batch, which get StockOnHand 0. BatchCount
        // counts every batch row, including emptied ones. EarliestExpiryDate considers only
        // batches that still hold quantity. TOP(@Take) is applied after the ORDER BY, so the first
        // take rows by product name and then warehouse name are returned.
        return (await connection.QueryAsync<InventoryStockPositionResponse>(new CommandDefinition("""
SELECT TOP(@Take) p.ProductID,p.SKU,p.ProductName,p.UnitName,c.CampusID,c.CampusName,w.WarehouseID,w.WarehouseName,
       COALESCE(SUM(sb.CurrentQty),0) StockOnHand,p.ReorderLevel,p.CostPrice,p.SalePrice,COUNT(sb.StockBatchID) BatchCount,
       CAST(MIN(CASE WHEN sb.CurrentQty>0 THEN sb.ExpiryDate END) AS date) EarliestExpiryDate
FROM inventory.Product p
CROSS JOIN inventory.Warehouse w
INNER JOIN core.Campus c ON c.CampusID=w.CampusID
INNER JOIN security.UserCampusAccess a ON a.CampusID=w.CampusID AND a.UserID=@UserId AND a.IsActive=1
LEFT JOIN inventory.StockBatch sb ON sb.ProductID=p.ProductID AND sb.WarehouseID=w.WarehouseID
WHERE p.IsActive=1 AND w.IsActive=1
GROUP BY p.ProductID,p.SKU,p.ProductName,p.UnitName,c.CampusID,c.CampusName,w.WarehouseID,w.WarehouseName,p.ReorderLevel,p.CostPrice,p.SalePrice
ORDER BY p.ProductName,w.WarehouseName
""", new { UserId = userId, Take = take }, cancellationToken: cancellationToken))).ToArray();
    }

    /// <summary>
    /// Creates a product and, when OpeningQuantity is positive, an opening batch plus its movement,
    /// all in one transaction. The response carries the new product id and the batch id, which is
    /// null when no opening stock was entered.
    /// </summary>
    public async Task<RegisterProductWithOpeningStockResponse> RegisterProductWithOpeningStockAsync(RegisterProductWithOpeningStockRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        // Everything below shares this transaction. If any step throws, disposing it without
        // Commit leaves no product, batch or movement behind.
        using var transaction = connection.BeginTransaction();
        // The campus is derived from the warehouse rather than taken from the request. An inactive
        // or unknown warehouse returns no row, which becomes null.
        var campusId = await connection.QuerySingleOrDefaultAsync<long?>(new CommandDefinition(
            "SELECT CampusID FROM inventory.Warehouse WHERE WarehouseID=@WarehouseId AND IsActive=1",
            new { request.WarehouseId }, transaction, cancellationToken: cancellationToken));
        if (campusId is null) throw new InvalidOperationException("The selected warehouse is not active.");
        // This check runs after the campus lookup because it needs the campus id. It rejects the
        // call unless the user has active access to that campus.
        await EnsureWarehouseAccessAsync(connection, transaction, userId, campusId.Value, request.WarehouseId, cancellationToken);

        // CategoryID is always stored as NULL here and IsActive as 1. The text fields are trimmed,
        // and a blank barcode is stored as NULL. OUTPUT INSERTED returns the new identity in the
        // same statement.
        var productId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO inventory.Product(SKU,Barcode,ProductName,CategoryID,UnitName,ReorderLevel,CostPrice,SalePrice,IsActive)
OUTPUT INSERTED.ProductID VALUES(@Sku,@Barcode,@ProductName,NULL,@UnitName,@ReorderLevel,@CostPrice,@SalePrice,1)
""", new
        {
            Sku = request.Sku.Trim(),
            Barcode = string.IsNullOrWhiteSpace(request.Barcode) ? null : request.Barcode.Trim(),
            ProductName = request.ProductName.Trim(),
            UnitName = request.UnitName.Trim(),
            request.ReorderLevel,
            request.CostPrice,
            request.SalePrice
        }, transaction, cancellationToken: cancellationToken));

        // Stays null when no opening stock is entered, so callers can tell a product-only
        // registration apart from one with stock.
        long? stockBatchId = null;
        // Zero or negative opening quantities create no batch and no movement.
        if (request.OpeningQuantity > 0)
        {
            // OpeningQty and CurrentQty both start at the entered quantity, and the batch is
            // costed at the product's CostPrice. A blank batch number becomes NULL, and the expiry
            // date is stored at midnight.
            stockBatchId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO inventory.StockBatch(ProductID,WarehouseID,BatchNumber,ExpiryDate,OpeningQty,CurrentQty,CostPrice)
OUTPUT INSERTED.StockBatchID VALUES(@ProductId,@WarehouseId,@BatchNumber,@ExpiryDate,@OpeningQuantity,@OpeningQuantity,@CostPrice)
""", new
            {
                ProductId = productId,
                request.WarehouseId,
                BatchNumber = string.IsNullOrWhiteSpace(request.BatchNumber) ? null : request.BatchNumber.Trim(),
                ExpiryDate = request.ExpiryDate?.ToDateTime(TimeOnly.MinValue),
                OpeningQuantity = request.OpeningQuantity,
                request.CostPrice
            }, transaction, cancellationToken: cancellationToken));

            // Writes the matching OpeningStock movement and references the new batch by its id, so
            // the movement ledger agrees with the batch quantity.
            await connection.ExecuteAsync(new CommandDefinition("""
INSERT INTO inventory.StockMovement(ProductID,WarehouseID,MovementDate,MovementType,Quantity,UnitCost,ReferenceType,ReferenceID,Notes)
VALUES(@ProductId,@WarehouseId,SYSUTCDATETIME(),N'OpeningStock',@OpeningQuantity,@CostPrice,N'StockBatch',@StockBatchId,N'Opening stock entered during product registration')
""", new { ProductId = productId, request.WarehouseId, request.OpeningQuantity, request.CostPrice, StockBatchId = stockBatchId.Value },
                transaction, cancellationToken: cancellationToken));
        }

        // Commits only after the product and any stock rows exist. The response is built from
        // local values, with no re-read.
        transaction.Commit();
        return new RegisterProductWithOpeningStockResponse(productId, stockBatchId);
    }

    /// <summary>
    /// Lists recent purchase orders for accessible campuses, newest id first.
    /// </summary>
    public async Task<IReadOnlyCollection<PurchaseOrderSummaryResponse>> GetPurchaseOrdersAsync(long userId, int take, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        // OFFSET 0 with FETCH NEXT @Take limits joined rows. Because PurchaseSelect yields one row
        // per order line, take counts lines, not orders.
        return (await connection.QueryAsync<PurchaseOrderSummaryResponse>(new CommandDefinition(PurchaseSelect + "INNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1\nORDER BY po.PurchaseOrderID DESC OFFSET 0 ROWS FETCH NEXT @Take ROWS ONLY", new { UserId = userId, Take = take }, cancellationToken: cancellationToken))).ToArray();
    }

    /// <summary>
    /// Loads the purchase report as three lists from one batch: order lines, receipt lines and all
    /// suppliers.
    /// </summary>
    public async Task<PurchaseReportSnapshotResponse> GetPurchaseReportSnapshotAsync(long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        // The order query LEFT JOINs the approval request and the stage whose SequenceNumber
        // equals the request's CurrentSequenceNumber, so ApprovalStatus and CurrentStageName are
        // null for drafts. The receipt query limits rows by the order's campus, not the receiving
        // warehouse's campus. The supplier list has no campus filter and includes inactive
        // suppliers, whose IsActive flag is returned.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT po.PurchaseOrderID,po.PurchaseOrderNumber,po.SupplierID,s.SupplierName,po.CampusID,c.CampusName,po.WarehouseID,w.WarehouseName,
       po.PurposeModule,po.OrderDate,po.Status,po.TotalAmount,po.ApprovalRequestID,ar.Status ApprovalStatus,stage.StageName CurrentStageName,
       po.CreatedAt,po.SubmittedAt,po.ApprovedAt,COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),u.Username,N'Unknown') CreatedBy,
       pol.ProductID,p.SKU,p.ProductName,p.UnitName,pol.Quantity,pol.UnitCost,
       COALESCE((SELECT SUM(grl.ReceivedQuantity) FROM inventory.GoodsReceiptLine grl WHERE grl.PurchaseOrderLineID=pol.PurchaseOrderLineID),0) ReceivedQuantity,po.Notes
FROM inventory.PurchaseOrder po
INNER JOIN inventory.Supplier s ON s.SupplierID=po.SupplierID
INNER JOIN core.Campus c ON c.CampusID=po.CampusID
INNER JOIN inventory.Warehouse w ON w.WarehouseID=po.WarehouseID
INNER JOIN inventory.PurchaseOrderLine pol ON pol.PurchaseOrderID=po.PurchaseOrderID
INNER JOIN inventory.Product p ON p.ProductID=pol.ProductID
INNER JOIN security.UserCampusAccess access ON access.CampusID=po.CampusID AND access.UserID=@UserId AND access.IsActive=1
LEFT JOIN finance.ApprovalRequest ar ON ar.ApprovalRequestID=po.ApprovalRequestID
LEFT JOIN finance.ApprovalRequestStage stage ON stage.ApprovalRequestID=ar.ApprovalRequestID AND stage.SequenceNumber=ar.CurrentSequenceNumber
LEFT JOIN security.AppUser u ON u.UserID=po.CreatedByUserID
LEFT JOIN core.Person person ON person.PersonID=u.PersonID
ORDER BY po.OrderDate DESC,po.PurchaseOrderID DESC;

SELECT gr.GoodsReceiptID,gr.ReceiptNumber,po.PurchaseOrderID,po.PurchaseOrderNumber,po.SupplierID,s.SupplierName,po.CampusID,c.CampusName,
       gr.WarehouseID,w.WarehouseName,grl.ProductID,p.SKU,p.ProductName,gr.ReceivedOn,grl.ReceivedQuantity,grl.UnitCost,grl.BatchNumber,
       CAST(grl.ExpiryDate AS datetime2) ExpiryDate,gr.Status,COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),u.Username,N'Unknown') ReceivedBy,gr.Notes
FROM inventory.GoodsReceipt gr
INNER JOIN inventory.PurchaseOrder po ON po.PurchaseOrderID=gr.PurchaseOrderID
INNER JOIN inventory.Supplier s ON s.SupplierID=po.SupplierID
INNER JOIN core.Campus c ON c.CampusID=po.CampusID
INNER JOIN inventory.Warehouse w ON w.WarehouseID=gr.WarehouseID
INNER JOIN inventory.GoodsReceiptLine grl ON grl.GoodsReceiptID=gr.GoodsReceiptID
INNER JOIN inventory.Product p ON p.ProductID=grl.ProductID
INNER JOIN security.UserCampusAccess access ON access.CampusID=po.CampusID AND access.UserID=@UserId AND access.IsActive=1
LEFT JOIN security.AppUser u ON u.UserID=gr.ReceivedByUserID
LEFT JOIN core.Person person ON person.PersonID=u.PersonID
ORDER BY gr.ReceivedOn DESC,gr.GoodsReceiptID DESC;

SELECT s.SupplierID,s.SupplierName,s.ContactPerson,s.Phone,s.Email,s.Address,s.IsActive
FROM inventory.Supplier s ORDER BY s.SupplierName;
""", new { UserId = userId }, cancellationToken: cancellationToken));
        // Result sets must be read in the same order as the SELECT statements: orders, then
        // receipts, then suppliers.
        var orders = (await grid.ReadAsync<PurchaseReportOrderRowResponse>()).ToArray();
        var receipts = (await grid.ReadAsync<PurchaseReportReceiptRowResponse>()).ToArray();
        var suppliers = (await grid.ReadAsync<PurchaseReportSupplierRowResponse>()).ToArray();
        return new(orders, receipts, suppliers);
    }

    /// <summary>
    /// Creates a draft order with a single line, then returns it re-read through LoadPurchaseAsync.
    /// </summary>
    public async Task<PurchaseOrderSummaryResponse> CreatePurchaseOrderAsync(CreateManagedPurchaseOrderRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        // Confirms that the warehouse is active, belongs to the requested campus, and that the
        // campus is accessible to the user, before anything is written.
        await EnsureWarehouseAccessAsync(connection, transaction, userId, request.CampusId, request.WarehouseId, cancellationToken);
        // TotalAmount is computed here as Quantity × UnitCost; for example, 12 units at 2.50 store
        // 30.00. Status always starts as Draft, and PurposeModule is case-normalised, for example
        // "STORE" becomes "Store".
        var purchaseOrderId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO inventory.PurchaseOrder(SupplierID,CampusID,OrderDate,Status,TotalAmount,WarehouseID,PurposeModule,Notes,CreatedByUserID)
OUTPUT INSERTED.PurchaseOrderID VALUES(@SupplierId,@CampusId,@OrderDate,N'Draft',@TotalAmount,@WarehouseId,@PurposeModule,@Notes,@UserId)
""", new { request.SupplierId, request.CampusId, OrderDate = request.OrderDate.ToDateTime(TimeOnly.MinValue), TotalAmount = request.Quantity * request.UnitCost, request.WarehouseId, PurposeModule = Normalize(request.PurposeModule), request.Notes, UserId = userId }, transaction, cancellationToken: cancellationToken));
        // The order number needs the new identity, so it is set in a second statement as "PO-"
        // plus the server's current year and month plus the id. The same batch adds the only order
        // line.
        await connection.ExecuteAsync(new CommandDefinition("UPDATE inventory.PurchaseOrder SET PurchaseOrderNumber=CONCAT(N'PO-',FORMAT(GETDATE(),N'yyyyMM'),N'-',@PurchaseOrderId) WHERE PurchaseOrderID=@PurchaseOrderId;\nINSERT INTO inventory.PurchaseOrderLine(PurchaseOrderID,ProductID,Quantity,UnitCost) VALUES(@PurchaseOrderId,@ProductId,@Quantity,@UnitCost);", new { PurchaseOrderId = purchaseOrderId, request.ProductId, request.Quantity, request.UnitCost }, transaction, cancellationToken: cancellationToken));
        // The re-read happens after Commit on a new connection, so it sees the committed order.
        transaction.Commit(); return await LoadPurchaseAsync(purchaseOrderId, userId, cancellationToken);
    }

    /// <summary>
    /// Replaces an order's header and line values while the order is still Draft or Returned.
    /// </summary>
    public async Task<PurchaseOrderSummaryResponse> UpdatePurchaseOrderAsync(long purchaseOrderId, CreateManagedPurchaseOrderRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        // Validates the target campus and warehouse. The UPDATE below separately requires access
        // to the order's current campus, so moving an order needs access to both.
        await EnsureWarehouseAccessAsync(connection, transaction, userId, request.CampusId, request.WarehouseId, cancellationToken);
        // UPDLOCK with HOLDLOCK keeps the order row locked until commit, so a concurrent submit or
        // edit waits. The status and access conditions sit in the WHERE clause, so a non-editable
        // or inaccessible order simply updates no rows.
        var changed = await connection.ExecuteAsync(new CommandDefinition("""
UPDATE po SET SupplierID=@SupplierId,CampusID=@CampusId,OrderDate=@OrderDate,TotalAmount=@TotalAmount,
    WarehouseID=@WarehouseId,PurposeModule=@PurposeModule,Notes=@Notes
FROM inventory.PurchaseOrder po WITH(UPDLOCK,HOLDLOCK)
INNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1
WHERE po.PurchaseOrderID=@PurchaseOrderId AND po.Status IN(N'Draft',N'Returned');
""", new { PurchaseOrderId = purchaseOrderId, request.SupplierId, request.CampusId, OrderDate = request.OrderDate.ToDateTime(TimeOnly.MinValue), TotalAmount = request.Quantity * request.UnitCost, request.WarehouseId, PurposeModule = Normalize(request.PurposeModule), request.Notes, UserId = userId }, transaction, cancellationToken: cancellationToken));
        // A count other than 1 covers orders that are missing, inaccessible, or past Draft or
        // Returned.
        if (changed != 1) throw new InvalidOperationException("Only a draft or returned purchase order in an accessible campus can be edited.");
        // Rewrites every line of the order with the single product, quantity and cost from the
        // request.
        await connection.ExecuteAsync(new CommandDefinition("UPDATE inventory.PurchaseOrderLine SET ProductID=@ProductId,Quantity=@Quantity,UnitCost=@UnitCost WHERE PurchaseOrderID=@PurchaseOrderId", new { PurchaseOrderId = purchaseOrderId, request.ProductId, request.Quantity, request.UnitCost }, transaction, cancellationToken: cancellationToken));
        transaction.Commit(); return await LoadPurchaseAsync(purchaseOrderId, userId, cancellationToken);
    }

    /// <summary>
    /// Removes a Draft or Returned order in an accessible campus.
    /// </summary>
    public async Task<DeletePurchaseOrderResponse> DeletePurchaseOrderAsync(long purchaseOrderId, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        // Locks the order row and returns its id only when the status and access checks pass; the
        // variable holds that id, not a status.
        var status = await connection.QuerySingleOrDefaultAsync<long?>(new CommandDefinition("""
SELECT po.PurchaseOrderID FROM inventory.PurchaseOrder po WITH(UPDLOCK,HOLDLOCK)
INNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1
WHERE po.PurchaseOrderID=@PurchaseOrderId AND po.Status IN(N'Draft',N'Returned')
""", new { PurchaseOrderId = purchaseOrderId, UserId = userId }, transaction, cancellationToken: cancellationToken));
        if (status is null) throw new InvalidOperationException("Only a draft or returned purchase order in an accessible campus can be deleted.");
        // Deletes lines before the header so that no line is left pointing at a removed order, all
        // inside the same transaction.
        await connection.ExecuteAsync(new CommandDefinition("DELETE FROM inventory.PurchaseOrderLine WHERE PurchaseOrderID=@PurchaseOrderId; DELETE FROM inventory.PurchaseOrder WHERE PurchaseOrderID=@PurchaseOrderId;", new { PurchaseOrderId = purchaseOrderId }, transaction, cancellationToken: cancellationToken));
        transaction.Commit();
        return new DeletePurchaseOrderResponse(purchaseOrderId);
    }

    /// <summary>
    /// Starts the procurement approval workflow for an order. It picks a policy, copies that
    /// policy's stages and stage permissions into a new ApprovalRequest, and marks the order
    /// Submitted, all atomically.
    /// </summary>
    public async Task<SubmitPurchaseOrderResponse> SubmitPurchaseOrderAsync(long purchaseOrderId, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        // Locks the order row for the rest of the transaction and fetches the fields needed for
        // both policy matching and the approval payload. A missing or inaccessible order throws.
        var order = await connection.QuerySingleOrDefaultAsync<PurchaseSubmitRow>(new CommandDefinition("SELECT po.PurchaseOrderID,po.CampusID,po.TotalAmount,po.PurchaseOrderNumber,po.PurposeModule,po.Status,s.SupplierName\nFROM inventory.PurchaseOrder po WITH(UPDLOCK,HOLDLOCK) INNER JOIN inventory.Supplier s ON s.SupplierID=po.SupplierID\nINNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE po.PurchaseOrderID=@PurchaseOrderId", new { PurchaseOrderId = purchaseOrderId, UserId = userId }, transaction, cancellationToken: cancellationToken)) ?? throw new InvalidOperationException("Purchase order was not found in an accessible campus.");
        // Returned orders can be resubmitted. Every later status, such as Submitted, Approved or
        // Received, is rejected.
        if (order.Status is not ("Draft" or "Returned")) throw new InvalidOperationException("Only a draft or returned purchase order can be submitted.");
        // Chooses one active Procurement policy whose amount range contains the total, preferring
        // a campus-specific policy over a global one (CampusID NULL), then the highest MinAmount.
        // For example, for an amount of 5000, a global policy for 0–10000 and a campus policy
        // starting at 1000 with no maximum both match, and the campus policy wins.
        var policyId = await connection.QuerySingleOrDefaultAsync<long?>(new CommandDefinition("""
SELECT TOP(1) ApprovalPolicyID FROM finance.ApprovalPolicy WHERE WorkflowType=N'Procurement' AND IsActive=1
AND (CampusID=@CampusId OR CampusID IS NULL) AND MinAmount<=@Amount AND (MaxAmount IS NULL OR MaxAmount>=@Amount)
ORDER BY CASE WHEN CampusID=@CampusId THEN 0 ELSE 1 END,MinAmount DESC
""", new { CampusId = order.CampusId, Amount = order.TotalAmount }, transaction, cancellationToken: cancellationToken));
        // No matching policy means the order cannot be submitted, and the transaction rolls back
        // untouched.
        if (policyId is null) throw new InvalidOperationException("No active Procurement approval policy covers this purchase order.");
        // Stages are ordered by SequenceNumber, so stages[0] is the first stage to act on the
        // request.
        var stages = (await connection.QueryAsync<PolicyStageRow>(new CommandDefinition("SELECT ApprovalStageID,SequenceNumber,StageName,CompletionMode,MinimumApprovals FROM finance.ApprovalPolicyStage WHERE ApprovalPolicyID=@PolicyId ORDER BY SequenceNumber", new { PolicyId = policyId }, transaction, cancellationToken: cancellationToken))).ToArray();
        if (stages.Length == 0) throw new InvalidOperationException("The Procurement approval policy has no stages.");
        // The payload is a JSON snapshot of the order taken at submit time, stored on the approval
        // request.
        var payload = JsonSerializer.Serialize(new ProcurementApprovalPayload(order.PurchaseOrderId, order.CampusId, order.TotalAmount, order.PurchaseOrderNumber, order.PurposeModule,
            order.SupplierName));
        // CurrentSequenceNumber starts at the first stage's sequence, which need not be 1.
        var approvalId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO finance.ApprovalRequest(ApprovalPolicyID,WorkflowType,CampusID,Amount,CurrentSequenceNumber,PayloadJson,SubmittedByUserID)
OUTPUT INSERTED.ApprovalRequestID VALUES(@PolicyId,N'Procurement',@CampusId,@Amount,@Sequence,@Payload,@UserId)
""", new { PolicyId = policyId, CampusId = order.CampusId, Amount = order.TotalAmount, Sequence = stages[0].SequenceNumber, Payload = payload, UserId = userId }, transaction, cancellationToken: cancellationToken));
        // Each policy stage is copied onto the request. Only the first stage is Pending; the
        // others wait as Waiting.
        foreach (var stage in stages)
        {
            // Status is chosen by comparing against the first stage's sequence number. With
            // sequences 10, 20 and 30, stage 10 is Pending and stages 20 and 30 are Waiting.
            var requestStageId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("""
INSERT INTO finance.ApprovalRequestStage(ApprovalRequestID,SequenceNumber,StageName,CompletionMode,MinimumApprovals,Status)
OUTPUT INSERTED.ApprovalRequestStageID VALUES(@ApprovalId,@SequenceNumber,@StageName,@CompletionMode,@MinimumApprovals,@Status)
""", new { ApprovalId = approvalId, stage.SequenceNumber, stage.StageName, stage.CompletionMode, stage.MinimumApprovals, Status = stage.SequenceNumber == stages[0].SequenceNumber ? "Pending" : "Waiting" }, transaction, cancellationToken: cancellationToken));
            // Copies the permissions that may act on this policy stage onto the new request stage,
            // so later policy edits do not change an in-flight request.
            await connection.ExecuteAsync(new CommandDefinition("INSERT INTO finance.ApprovalRequestStagePermission(ApprovalRequestStageID,PermissionID) SELECT @RequestStageId,PermissionID FROM finance.ApprovalPolicyStagePermission WHERE ApprovalStageID=@ApprovalStageId", new { RequestStageId = requestStageId, ApprovalStageId = stage.ApprovalStageId }, transaction, cancellationToken: cancellationToken));
        }
        // Marks the order Submitted and links it to the request only after every stage row exists.
        // SubmittedAt uses UTC.
        await connection.ExecuteAsync(new CommandDefinition("UPDATE inventory.PurchaseOrder SET Status=N'Submitted',ApprovalRequestID=@ApprovalId,SubmittedAt=SYSUTCDATETIME() WHERE PurchaseOrderID=@PurchaseOrderId", new { ApprovalId = approvalId, PurchaseOrderId = purchaseOrderId }, transaction, cancellationToken: cancellationToken));
        transaction.Commit();
        // The response names the first stage, taken from the local array rather than re-read.
        return new SubmitPurchaseOrderResponse(purchaseOrderId, approvalId, "Submitted", stages[0].StageName);
    }

    /// <summary>
    /// Receives part or all of an approved order's line into stock. It writes a goods receipt and
    /// its line, adds the quantity to a batch, logs a PurchaseReceipt movement, and moves the order
    /// to PartiallyReceived or Received.
    /// </summary>
    public async Task<PurchaseOrderSummaryResponse> ReceivePurchaseOrderAsync(long purchaseOrderId, ReceivePurchaseOrderRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        // Locks the order and reads the line together with the quantity already received.
        // QuerySingleOrDefaultAsync expects at most one line per order and throws if the join
        // yields several.
        var line = await connection.QuerySingleOrDefaultAsync<ReceiveRow>(new CommandDefinition("SELECT po.PurchaseOrderID,po.CampusID,po.WarehouseID,po.Status,pol.PurchaseOrderLineID,pol.ProductID,pol.Quantity,pol.UnitCost,\nCOALESCE((SELECT SUM(ReceivedQuantity) FROM inventory.GoodsReceiptLine WHERE PurchaseOrderLineID=pol.PurchaseOrderLineID),0) ReceivedQuantity\nFROM inventory.PurchaseOrder po WITH(UPDLOCK,HOLDLOCK) INNER JOIN inventory.PurchaseOrderLine pol ON pol.PurchaseOrderID=po.PurchaseOrderID\nINNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE po.PurchaseOrderID=@PurchaseOrderId", new { PurchaseOrderId = purchaseOrderId, UserId = userId }, transaction, cancellationToken: cancellationToken));
        // A receipt needs a destination warehouse, because the batch and movement rows are keyed
        // by it.
        if (line is null || line.WarehouseId is null) throw new InvalidOperationException("Purchase order was not found or has no destination warehouse.");
        // Received and Submitted orders, among other statuses, are rejected here.
        if (line.Status is not ("Approved" or "PartiallyReceived")) throw new InvalidOperationException("Only approved purchase orders can be received.");
        // Caps receipts at the ordered quantity. With 10 ordered and 6 received, a request for 5
        // (total 11) throws, and a request for 4 is accepted.
        if (line.ReceivedQuantity + request.Quantity > line.Quantity) throw new InvalidOperationException("Receipt quantity exceeds the outstanding purchase quantity.");
        // Inserts the receipt with a placeholder number built from NEWID, because the final number
        // needs the identity. It then renames the receipt to "GRN-" plus the server's year and
        // month plus the id, and returns the id.
        var receiptId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("DECLARE @ReceiptId BIGINT;\nINSERT INTO inventory.GoodsReceipt(ReceiptNumber,PurchaseOrderID,WarehouseID,ReceivedOn,Notes,ReceivedByUserID)\nVALUES(CONCAT(N'GRN-TMP-',CONVERT(nvarchar(36),NEWID())),@PurchaseOrderId,@WarehouseId,SYSUTCDATETIME(),@Notes,@UserId);\nSET @ReceiptId=SCOPE_IDENTITY();\nUPDATE inventory.GoodsReceipt SET ReceiptNumber=CONCAT(N'GRN-',FORMAT(GETDATE(),N'yyyyMM'),N'-',@ReceiptId) WHERE GoodsReceiptID=@ReceiptId;\nSELECT @ReceiptId;", new { PurchaseOrderId = purchaseOrderId, WarehouseId = line.WarehouseId.Value, request.Notes, UserId = userId }, transaction, cancellationToken: cancellationToken));
        // Batch matching treats a NULL and an empty batch number as the same, and takes the newest
        // matching batch. If none matches, a new batch is opened with this quantity and the line's
        // unit cost. Otherwise only CurrentQty grows, and the existing batch keeps its expiry and
        // cost. The final CASE uses the counts read earlier: with 10 ordered, 6 received before
        // and 4 now, 6 + 4 ≥ 10 gives Received.
        await connection.ExecuteAsync(new CommandDefinition("INSERT INTO inventory.GoodsReceiptLine(GoodsReceiptID,PurchaseOrderLineID,ProductID,ReceivedQuantity,UnitCost,BatchNumber,ExpiryDate)\nVALUES(@ReceiptId,@PurchaseOrderLineId,@ProductId,@Quantity,@UnitCost,@BatchNumber,@ExpiryDate);\nDECLARE @BatchId BIGINT=(SELECT TOP(1) StockBatchID FROM inventory.StockBatch WITH(UPDLOCK,HOLDLOCK) WHERE ProductID=@ProductId AND WarehouseID=@WarehouseId AND ISNULL(BatchNumber,N'')=ISNULL(@BatchNumber,N'') ORDER BY StockBatchID DESC);\nIF @BatchId IS NULL BEGIN INSERT INTO inventory.StockBatch(ProductID,WarehouseID,BatchNumber,ExpiryDate,OpeningQty,CurrentQty,CostPrice) VALUES(@ProductId,@WarehouseId,@BatchNumber,@ExpiryDate,@Quantity,@Quantity,@UnitCost); SET @BatchId=SCOPE_IDENTITY(); END\nELSE UPDATE inventory.StockBatch SET CurrentQty=CurrentQty+@Quantity WHERE StockBatchID=@BatchId;\nINSERT INTO inventory.StockMovement(ProductID,WarehouseID,MovementDate,MovementType,Quantity,UnitCost,ReferenceType,ReferenceID,Notes)\nVALUES(@ProductId,@WarehouseId,SYSUTCDATETIME(),N'PurchaseReceipt',@Quantity,@UnitCost,N'GoodsReceipt',@ReceiptId,@Notes);\nUPDATE inventory.PurchaseOrder SET Status=CASE WHEN @PreviouslyReceived+@Quantity>=@Ordered THEN N'Received' ELSE N'PartiallyReceived' END WHERE PurchaseOrderID=@PurchaseOrderId;", new
        {
            ReceiptId = receiptId, PurchaseOrderLineId = line.PurchaseOrderLineId, ProductId = line.ProductId, Quantity = request.Quantity, UnitCost = line.UnitCost,
            BatchNumber = request.BatchNumber, ExpiryDate = request.ExpiryDate?.ToDateTime(TimeOnly.MinValue), WarehouseId = line.WarehouseId.Value, request.Notes,
            PreviouslyReceived = line.ReceivedQuantity, Ordered = line.Quantity, PurchaseOrderId = purchaseOrderId
        }, transaction, cancellationToken: cancellationToken));
        // Re-reads the order after commit so the response carries the new status and received
        // total.
        transaction.Commit(); return await LoadPurchaseAsync(purchaseOrderId, userId, cancellationToken);
    }

    /// <summary>
    /// Lists recent sale lines for accessible campuses, newest invoice first, one row per invoice
    /// line.
    /// </summary>
    public async Task<IReadOnlyCollection<ShopSaleSummaryResponse>> GetShopSalesAsync(long userId, int take, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        // A missing customer shows as "Walk-in" and a missing buyer type as "WalkIn". A missing
        // payment method shows as "Legacy", and a NULL or empty payment status shows as
        // "Completed". TOP(@Take) counts line rows after the ORDER BY.
        return (await connection.QueryAsync<ShopSaleSummaryResponse>(new CommandDefinition("SELECT TOP(@Take) si.SaleInvoiceID,si.InvoiceNumber,si.SaleDate,COALESCE(si.CustomerName,N'Walk-in') CustomerName,\n     COALESCE(si.BuyerType,N'WalkIn') BuyerType,c.CampusName,w.WarehouseName,p.ProductName,sil.Quantity,sil.UnitPrice,\n     si.DiscountAmount,si.GrandTotal,COALESCE(si.PaymentMethod,N'Legacy') PaymentMethod,COALESCE(NULLIF(si.PaymentStatus,N''),N'Completed') Status\nFROM inventory.SaleInvoice si INNER JOIN inventory.SaleInvoiceLine sil ON sil.SaleInvoiceID=si.SaleInvoiceID INNER JOIN inventory.Product p ON p.ProductID=sil.ProductID\nINNER JOIN core.Campus c ON c.CampusID=si.CampusID INNER JOIN inventory.Warehouse w ON w.WarehouseID=si.WarehouseID\nINNER JOIN security.UserCampusAccess a ON a.CampusID=si.CampusID AND a.UserID=@UserId AND a.IsActive=1 ORDER BY si.SaleInvoiceID DESC", new { UserId = userId, Take = take }, cancellationToken: cancellationToken))).ToArray();
    }

    /// <summary>
    /// Loads the shop report as three lists: sale lines with allocated discount, tax and net plus
    /// cost and margin; Sale movements; and stock grouped per product and warehouse.
    /// </summary>
    public async Task<ShopReportSnapshotResponse> GetShopReportSnapshotAsync(long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        // Each invoice's discount, tax and GrandTotal are spread over its lines in proportion to
        // LineTotal and rounded to 2 decimals. The line with the highest id takes the remainder,
        // so the lines add up exactly. For example, a 10.00 discount over three equal lines gives
        // 3.33, 3.33 and then 10.00 − 6.66 = 3.34. UnitCost is the quantity-weighted cost of this
        // invoice's Sale movements for the product (for example 2 @ 5 and 3 @ 6 gives 28 / 5 =
        // 5.6), falling back to the product's CostPrice. GrossMargin is LineNet minus quantity ×
        // that cost. In the stock set, AverageCost is weighted by CurrentQty, or a plain average
        // of batch costs when every batch is empty.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT invoice.SaleInvoiceID,invoice.InvoiceNumber,invoice.CampusID,campus.CampusName,invoice.WarehouseID,
       COALESCE(warehouse.WarehouseName,N'Legacy / unassigned') WarehouseName,invoice.SaleDate,COALESCE(NULLIF(invoice.CustomerName,N''),N'Walk-in customer') CustomerName,
       COALESCE(NULLIF(invoice.BuyerType,N''),N'Legacy') BuyerType,invoice.StudentID,student.StudentCode,invoice.StaffID,staff.StaffCode,
       COALESCE(NULLIF(invoice.PaymentMethod,N''),N'Legacy') PaymentMethod,COALESCE(NULLIF(invoice.PaymentStatus,N''),N'Unspecified') PaymentStatus,
       COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),creator.Username,N'Legacy / system') SoldBy,
    line.ProductID,product.SKU,product.ProductName,product.UnitName,COALESCE(category.CategoryName,N'Uncategorized') CategoryName,line.Quantity,line.UnitPrice,line.LineTotal LineGross,
    allocation.AllocatedDiscount,allocation.AllocatedTax,allocation.LineNet,
       COALESCE(movementCost.UnitCost,product.CostPrice) UnitCost,
       CAST(line.Quantity*COALESCE(movementCost.UnitCost,product.CostPrice) AS decimal(18,2)) CostOfGoods,
    CAST(allocation.LineNet-line.Quantity*COALESCE(movementCost.UnitCost,product.CostPrice) AS decimal(18,2)) GrossMargin
FROM inventory.SaleInvoice invoice
INNER JOIN core.Campus campus ON campus.CampusID=invoice.CampusID
INNER JOIN inventory.SaleInvoiceLine line ON line.SaleInvoiceID=invoice.SaleInvoiceID
INNER JOIN inventory.Product product ON product.ProductID=line.ProductID
LEFT JOIN inventory.Category category ON category.CategoryID=product.CategoryID
INNER JOIN security.UserCampusAccess access ON access.CampusID=invoice.CampusID AND access.UserID=@UserId AND access.IsActive=1
LEFT JOIN inventory.Warehouse warehouse ON warehouse.WarehouseID=invoice.WarehouseID
LEFT JOIN core.Student student ON student.StudentID=invoice.StudentID
LEFT JOIN core.Staff staff ON staff.StaffID=invoice.StaffID
LEFT JOIN security.AppUser creator ON creator.UserID=invoice.CreatedByUserID
LEFT JOIN core.Person person ON person.PersonID=creator.PersonID
OUTER APPLY (SELECT SUM(otherLine.LineTotal) LineGross,MAX(otherLine.SaleInvoiceLineID) RemainderLineId FROM inventory.SaleInvoiceLine otherLine WHERE otherLine.SaleInvoiceID=invoice.SaleInvoiceID) invoiceLines
OUTER APPLY
(
    SELECT SUM(perLine.DiscountAllocated) DiscountAllocated,SUM(perLine.TaxAllocated) TaxAllocated,SUM(perLine.NetAllocated) NetAllocated
    FROM inventory.SaleInvoiceLine otherLine
    CROSS APPLY
    (
        SELECT CAST(CASE WHEN invoiceLines.LineGross=0 THEN 0 ELSE invoice.DiscountAmount*otherLine.LineTotal/invoiceLines.LineGross END AS decimal(18,2)) DiscountAllocated,
               CAST(CASE WHEN invoiceLines.LineGross=0 THEN 0 ELSE invoice.TaxAmount*otherLine.LineTotal/invoiceLines.LineGross END AS decimal(18,2)) TaxAllocated,
               CAST(CASE WHEN invoiceLines.LineGross=0 THEN 0 ELSE invoice.GrandTotal*otherLine.LineTotal/invoiceLines.LineGross END AS decimal(18,2)) NetAllocated
    ) perLine
    WHERE otherLine.SaleInvoiceID=invoice.SaleInvoiceID AND otherLine.SaleInvoiceLineID<>invoiceLines.RemainderLineId
) priorAllocation
CROSS APPLY
(
    SELECT CAST(CASE WHEN line.SaleInvoiceLineID=invoiceLines.RemainderLineId THEN invoice.DiscountAmount-COALESCE(priorAllocation.DiscountAllocated,0) WHEN invoiceLines.LineGross=0 THEN 0 ELSE invoice.DiscountAmount*line.LineTotal/invoiceLines.LineGross END AS decimal(18,2)) AllocatedDiscount,
           CAST(CASE WHEN line.SaleInvoiceLineID=invoiceLines.RemainderLineId THEN invoice.TaxAmount-COALESCE(priorAllocation.TaxAllocated,0) WHEN invoiceLines.LineGross=0 THEN 0 ELSE invoice.TaxAmount*line.LineTotal/invoiceLines.LineGross END AS decimal(18,2)) AllocatedTax,
           CAST(CASE WHEN line.SaleInvoiceLineID=invoiceLines.RemainderLineId THEN invoice.GrandTotal-COALESCE(priorAllocation.NetAllocated,0) WHEN invoiceLines.LineGross=0 THEN 0 ELSE invoice.GrandTotal*line.LineTotal/invoiceLines.LineGross END AS decimal(18,2)) LineNet
) allocation
OUTER APPLY (SELECT CASE WHEN SUM(movement.Quantity)=0 THEN NULL ELSE SUM(movement.Quantity*movement.UnitCost)/SUM(movement.Quantity) END UnitCost FROM inventory.StockMovement movement WHERE movement.ReferenceType=N'SaleInvoice' AND movement.ReferenceID=invoice.SaleInvoiceID AND movement.ProductID=line.ProductID AND movement.MovementType=N'Sale') movementCost
ORDER BY invoice.SaleDate DESC,invoice.SaleInvoiceID DESC,line.SaleInvoiceLineID;

SELECT movement.MovementID,warehouse.CampusID,campus.CampusName,movement.WarehouseID,warehouse.WarehouseName,movement.ProductID,product.SKU,product.ProductName,
       movement.MovementDate,movement.Quantity,movement.UnitCost,movement.ReferenceID SaleInvoiceId,invoice.InvoiceNumber,movement.Notes
FROM inventory.StockMovement movement
INNER JOIN inventory.Warehouse warehouse ON warehouse.WarehouseID=movement.WarehouseID
INNER JOIN core.Campus campus ON campus.CampusID=warehouse.CampusID
INNER JOIN inventory.Product product ON product.ProductID=movement.ProductID
INNER JOIN security.UserCampusAccess access ON access.CampusID=warehouse.CampusID AND access.UserID=@UserId AND access.IsActive=1
LEFT JOIN inventory.SaleInvoice invoice ON invoice.SaleInvoiceID=movement.ReferenceID AND movement.ReferenceType=N'SaleInvoice'
WHERE movement.MovementType=N'Sale'
ORDER BY movement.MovementDate DESC,movement.MovementID DESC;

SELECT warehouse.CampusID,campus.CampusName,batch.WarehouseID,warehouse.WarehouseName,batch.ProductID,product.SKU,product.ProductName,product.UnitName,COALESCE(category.CategoryName,N'Uncategorized') CategoryName,
       product.ReorderLevel,SUM(batch.CurrentQty) StockOnHand,
       CAST(CASE WHEN SUM(batch.CurrentQty)=0 THEN AVG(batch.CostPrice) ELSE SUM(batch.CurrentQty*batch.CostPrice)/SUM(batch.CurrentQty) END AS decimal(18,2)) AverageCost,
       product.SalePrice,CAST(SUM(batch.CurrentQty*batch.CostPrice) AS decimal(18,2)) StockValue,COUNT(*) BatchCount,MIN(CAST(batch.ExpiryDate AS datetime2)) EarliestExpiryDate
FROM inventory.StockBatch batch
INNER JOIN inventory.Warehouse warehouse ON warehouse.WarehouseID=batch.WarehouseID
INNER JOIN core.Campus campus ON campus.CampusID=warehouse.CampusID
INNER JOIN inventory.Product product ON product.ProductID=batch.ProductID
LEFT JOIN inventory.Category category ON category.CategoryID=product.CategoryID
INNER JOIN security.UserCampusAccess access ON access.CampusID=warehouse.CampusID AND access.UserID=@UserId AND access.IsActive=1
GROUP BY warehouse.CampusID,campus.CampusName,batch.WarehouseID,warehouse.WarehouseName,batch.ProductID,product.SKU,product.ProductName,product.UnitName,COALESCE(category.CategoryName,N'Uncategorized'),product.ReorderLevel,product.SalePrice
ORDER BY product.ProductName,warehouse.WarehouseName;
""", new { UserId = userId }, cancellationToken: cancellationToken));
        // Result sets must be read in the same order as the SELECT statements: sales, then
        // movements, then stock.
        var sales = (await grid.ReadAsync<ShopReportSaleRowResponse>()).ToArray();
        var movements = (await grid.ReadAsync<ShopReportMovementRowResponse>()).ToArray();
        var stock = (await grid.ReadAsync<ShopReportStockRowResponse>()).ToArray();
        return new(sales, movements, stock);
    }

    /// <summary>
    /// Records a single-line shop sale and draws its quantity from the warehouse's batches,
    /// earliest expiry first, all in one transaction.
    /// </summary>
    public async Task<ShopSaleSummaryResponse> CreateShopSaleAsync(CreateManagedShopSaleRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        // Checks that the warehouse belongs to the campus and that the campus is accessible before
        // any stock is locked.
        await EnsureWarehouseAccessAsync(connection, transaction, userId, request.CampusId, request.WarehouseId, cancellationToken);
        // Locks every batch with stock for this product and warehouse until commit, so concurrent
        // sales cannot spend the same quantity. Dated batches come first, in expiry order, and
        // undated batches come last; ties are broken by batch id. The request object itself
        // supplies @ProductId and @WarehouseId.
        var batches = (await connection.QueryAsync<StockBatchRow>(new CommandDefinition("SELECT StockBatchID,CurrentQty FROM inventory.StockBatch WITH(UPDLOCK,HOLDLOCK) WHERE ProductID=@ProductId AND WarehouseID=@WarehouseId AND CurrentQty>0 ORDER BY CASE WHEN ExpiryDate IS NULL THEN 1 ELSE 0 END,ExpiryDate,StockBatchID", request, transaction, cancellationToken: cancellationToken))).ToArray();
        var availableQuantity = batches.Sum(item => item.CurrentQty);
        // Fails before anything is written when the locked batches together hold less than the
        // request. The message formats both figures with two decimals.
        if (availableQuantity < request.Quantity) throw new InvalidOperationException($"Only {availableQuantity:N2} unit(s) are available in the selected warehouse; {request.Quantity:N2} were requested.");
        // The gross total is Quantity × UnitPrice. The discount is subtracted below to give
        // GrandTotal; for example, 3 × 12.50 = 37.50 less a 2.50 discount leaves 35.00. Tax is
        // always written as 0.
        var total = request.Quantity * request.UnitPrice;
        // Keeps the requested calendar date but stamps it with the server's current local time of
        // day.
        var saleDate = request.SaleDate.ToDateTime(TimeOnly.FromDateTime(DateTime.Now));
        // Uses the same placeholder-then-rename pattern as receipts. The final invoice number is
        // "SALE-" plus the sale date as yyyyMMdd plus the id. The buyer type is case-normalised,
        // and the payment status is always Completed.
        var saleId = await connection.ExecuteScalarAsync<long>(new CommandDefinition("DECLARE @SaleId BIGINT;\nINSERT INTO inventory.SaleInvoice(InvoiceNumber,CampusID,SaleDate,CustomerName,TotalAmount,DiscountAmount,TaxAmount,GrandTotal,PaymentStatus,WarehouseID,BuyerType,StudentID,StaffID,PaymentMethod,CreatedByUserID)\nVALUES(CONCAT(N'SALE-TMP-',CONVERT(nvarchar(36),NEWID())),@CampusId,@SaleDate,@CustomerName,@Total,@DiscountAmount,0,@GrandTotal,N'Completed',@WarehouseId,@BuyerType,@StudentId,@StaffId,@PaymentMethod,@UserId);\nSET @SaleId=SCOPE_IDENTITY();\nUPDATE inventory.SaleInvoice SET InvoiceNumber=CONCAT(N'SALE-',FORMAT(@SaleDate,N'yyyyMMdd'),N'-',@SaleId) WHERE SaleInvoiceID=@SaleId;\nSELECT @SaleId;", new { request.CampusId, SaleDate = saleDate, request.CustomerName, Total = total, request.DiscountAmount, GrandTotal = total - request.DiscountAmount, request.WarehouseId, BuyerType = Normalize(request.BuyerType), request.StudentId, request.StaffId, request.PaymentMethod, UserId = userId }, transaction, cancellationToken: cancellationToken));
        // Only one invoice line is written. Its LineTotal is not supplied here.
        await connection.ExecuteAsync(new CommandDefinition("INSERT INTO inventory.SaleInvoiceLine(SaleInvoiceID,ProductID,Quantity,UnitPrice) VALUES(@SaleId,@ProductId,@Quantity,@UnitPrice)", new { SaleId = saleId, request.ProductId, request.Quantity, request.UnitPrice }, transaction, cancellationToken: cancellationToken));
        // Tracks how much of the request is still to be taken as the loop walks the batches.
        var remainingQuantity = request.Quantity;
        foreach (var batch in batches)
        {
            // Stops once the request is met, leaving later batches untouched.
            if (remainingQuantity <= 0) break;
            // Takes the whole batch or only what is still needed. With batches holding 4 and 10
            // and a request of 7, the first gives 4 and the second gives 3.
            var issuedQuantity = Math.Min(batch.CurrentQty, remainingQuantity);
            // The CurrentQty condition plus the @@ROWCOUNT check raises error 50001 if the batch
            // no longer holds the quantity, which aborts the transaction. The Sale movement copies
            // the batch's own CostPrice, which the shop report later averages into UnitCost.
            await connection.ExecuteAsync(new CommandDefinition("UPDATE inventory.StockBatch SET CurrentQty=CurrentQty-@IssuedQuantity WHERE StockBatchID=@StockBatchId AND CurrentQty>=@IssuedQuantity;\nIF @@ROWCOUNT<>1 THROW 50001,N'Stock changed before checkout completed.',1;\nINSERT INTO inventory.StockMovement(ProductID,WarehouseID,MovementDate,MovementType,Quantity,UnitCost,ReferenceType,ReferenceID,Notes)\nSELECT @ProductId,@WarehouseId,SYSUTCDATETIME(),N'Sale',@IssuedQuantity,CostPrice,N'SaleInvoice',@SaleId,N'Shop checkout' FROM inventory.StockBatch WHERE StockBatchID=@StockBatchId;", new { SaleId = saleId, request.ProductId, request.WarehouseId, StockBatchId = batch.StockBatchId, IssuedQuantity = issuedQuantity }, transaction, cancellationToken: cancellationToken));
            remainingQuantity -= issuedQuantity;
        }
        // Commits, then re-reads the 200 most recent sale rows and picks the new invoice. Single
        // throws unless exactly one row carries that id.
        transaction.Commit(); return (await GetShopSalesAsync(userId, 200, cancellationToken)).Single(x => x.SaleInvoiceId == saleId);
    }

    /// <summary>
    /// Lists recent requisition lines for accessible campuses, newest requisition first. Take
    /// counts line rows.
    /// </summary>
    public async Task<IReadOnlyCollection<StoreRequisitionSummaryResponse>> GetStoreRequisitionsAsync(long userId, int take, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        return (await connection.QueryAsync<StoreRequisitionSummaryResponse>(new CommandDefinition(RequisitionSelect + "INNER JOIN security.UserCampusAccess a ON a.CampusID=r.CampusID AND a.UserID=@UserId AND a.IsActive=1\nORDER BY r.StoreRequisitionID DESC OFFSET 0 ROWS FETCH NEXT @Take ROWS ONLY", new { UserId = userId, Take = take }, cancellationToken: cancellationToken))).ToArray();
    }

    /// <summary>
    /// Loads the store report as three lists for accessible campuses: requisition lines, every
    /// stock batch including empty ones, and every stock movement of any type.
    /// </summary>
    public async Task<StoreReportSnapshotResponse> GetStoreReportSnapshotAsync(long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        // In the movement set, CreatedBy comes from the staff record linked by CreatedByStaffID,
        // falling back to the staff code. It is NULL when the movement has no staff link, which is
        // the case for the movements inserted in this class. Batches are ordered so that earlier
        // expiries appear first within each product and warehouse.
        using var grid = await connection.QueryMultipleAsync(new CommandDefinition("""
SELECT r.StoreRequisitionID,r.RequisitionNumber,r.CampusID,c.CampusName,r.WarehouseID,w.WarehouseName,l.ProductID,p.SKU,p.ProductName,p.UnitName,p.ReorderLevel,p.CostPrice,
       l.RequestedQuantity,l.IssuedQuantity,r.Status,COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),u.Username,N'Unknown') RequestedBy,r.RequestedOn,r.Purpose
FROM inventory.StoreRequisition r
INNER JOIN core.Campus c ON c.CampusID=r.CampusID
INNER JOIN inventory.Warehouse w ON w.WarehouseID=r.WarehouseID
INNER JOIN inventory.StoreRequisitionLine l ON l.StoreRequisitionID=r.StoreRequisitionID
INNER JOIN inventory.Product p ON p.ProductID=l.ProductID
INNER JOIN security.UserCampusAccess access ON access.CampusID=r.CampusID AND access.UserID=@UserId AND access.IsActive=1
INNER JOIN security.AppUser u ON u.UserID=r.RequestedByUserID
LEFT JOIN core.Person person ON person.PersonID=u.PersonID
ORDER BY r.RequestedOn DESC,r.StoreRequisitionID DESC;

SELECT b.StockBatchID,w.CampusID,c.CampusName,b.WarehouseID,w.WarehouseName,b.ProductID,p.SKU,p.ProductName,p.UnitName,p.ReorderLevel,b.BatchNumber,
       CAST(b.ExpiryDate AS datetime2) ExpiryDate,b.OpeningQty,b.CurrentQty,b.CostPrice
FROM inventory.StockBatch b
INNER JOIN inventory.Warehouse w ON w.WarehouseID=b.WarehouseID
INNER JOIN core.Campus c ON c.CampusID=w.CampusID
INNER JOIN inventory.Product p ON p.ProductID=b.ProductID
INNER JOIN security.UserCampusAccess access ON access.CampusID=w.CampusID AND access.UserID=@UserId AND access.IsActive=1
ORDER BY p.ProductName,w.WarehouseName,b.ExpiryDate,b.StockBatchID;

SELECT m.MovementID,w.CampusID,c.CampusName,m.WarehouseID,w.WarehouseName,m.ProductID,p.SKU,p.ProductName,p.UnitName,m.MovementDate,m.MovementType,m.Quantity,m.UnitCost,
       m.ReferenceType,m.ReferenceID,m.Notes,COALESCE(NULLIF(CONCAT(person.FirstName,N' ',person.LastName),N' '),staff.StaffCode) CreatedBy
FROM inventory.StockMovement m
INNER JOIN inventory.Warehouse w ON w.WarehouseID=m.WarehouseID
INNER JOIN core.Campus c ON c.CampusID=w.CampusID
INNER JOIN inventory.Product p ON p.ProductID=m.ProductID
INNER JOIN security.UserCampusAccess access ON access.CampusID=w.CampusID AND access.UserID=@UserId AND access.IsActive=1
LEFT JOIN core.Staff staff ON staff.StaffID=m.CreatedByStaffID
LEFT JOIN core.Person person ON person.PersonID=staff.PersonID
ORDER BY m.MovementDate DESC,m.MovementID DESC;
""", new { UserId = userId }, cancellationToken: cancellationToken));
        var requisitions = (await grid.ReadAsync<StoreReportRequisitionRowResponse>()).ToArray();
        var batches = (await grid.ReadAsync<StoreReportBatchRowResponse>()).ToArray();
        var movements = (await grid.ReadAsync<StoreReportMovementRowResponse>()).ToArray();
        return new(requisitions, batches, movements);
    }

    /// <summary>
    /// Creates a Draft requisition with a single line and returns it re-read through
    /// LoadRequisitionAsync.
    /// </summary>
    public async Task<StoreRequisitionSummaryResponse> CreateStoreRequisitionAsync(CreateStoreRequisitionRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        await EnsureWarehouseAccessAsync(connection, transaction, userId, request.CampusId, request.WarehouseId, cancellationToken);
        // Inserts with a placeholder number, then renames to "REQ-" plus the server's year and
        // month plus the id. The requesting user is recorded as the current user.
        var id = await connection.ExecuteScalarAsync<long>(new CommandDefinition("DECLARE @RequisitionId BIGINT;\nINSERT INTO inventory.StoreRequisition(RequisitionNumber,CampusID,WarehouseID,RequestedByUserID,Purpose,Status)\nVALUES(CONCAT(N'REQ-TMP-',CONVERT(nvarchar(36),NEWID())),@CampusId,@WarehouseId,@UserId,@Purpose,N'Draft');\nSET @RequisitionId=SCOPE_IDENTITY();\nUPDATE inventory.StoreRequisition SET RequisitionNumber=CONCAT(N'REQ-',FORMAT(GETDATE(),N'yyyyMM'),N'-',@RequisitionId) WHERE StoreRequisitionID=@RequisitionId;\nSELECT @RequisitionId;", new { request.CampusId, request.WarehouseId, UserId = userId, request.Purpose }, transaction, cancellationToken: cancellationToken));
        await connection.ExecuteAsync(new CommandDefinition("INSERT INTO inventory.StoreRequisitionLine(StoreRequisitionID,ProductID,RequestedQuantity) VALUES(@Id,@ProductId,@Quantity)", new { Id = id, request.ProductId, request.Quantity }, transaction, cancellationToken: cancellationToken));
        transaction.Commit(); return await LoadRequisitionAsync(id, userId, cancellationToken);
    }

    /// <summary>
    /// Edits a Draft requisition, possibly moving it to another campus and warehouse.
    /// </summary>
    public async Task<StoreRequisitionSummaryResponse> UpdateStoreRequisitionAsync(long requisitionId, CreateStoreRequisitionRequest request, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        // Locks the requisition row and reads its status only when its current campus is
        // accessible, so NULL means either missing or inaccessible.
        var status = await connection.QuerySingleOrDefaultAsync<string>(new CommandDefinition("""
SELECT r.Status FROM inventory.StoreRequisition r WITH(UPDLOCK,HOLDLOCK)
INNER JOIN security.UserCampusAccess a ON a.CampusID=r.CampusID AND a.UserID=@UserId AND a.IsActive=1
WHERE r.StoreRequisitionID=@Id;
""", new { Id = requisitionId, UserId = userId }, transaction, cancellationToken: cancellationToken));
        if (status is null) throw new InvalidOperationException("Store requisition was not found in an accessible campus.");
        // The status check comes before the warehouse check, so a non-draft requisition is
        // reported as such even when the new warehouse is also invalid.
        if (status != "Draft") throw new InvalidOperationException("Only a draft requisition can be edited.");
        // Validates the new campus and warehouse pair. Together with the lock query, this requires
        // access to both the old and the new campus.
        await EnsureWarehouseAccessAsync(connection, transaction, userId, request.CampusId, request.WarehouseId, cancellationToken);
        // Updates the header and every line of the requisition with the single product and
        // quantity from the request.
        await connection.ExecuteAsync(new CommandDefinition("""
UPDATE inventory.StoreRequisition SET CampusID=@CampusId,WarehouseID=@WarehouseId,Purpose=@Purpose WHERE StoreRequisitionID=@Id;
UPDATE inventory.StoreRequisitionLine SET ProductID=@ProductId,RequestedQuantity=@Quantity WHERE StoreRequisitionID=@Id;
""", new { Id = requisitionId, request.CampusId, request.WarehouseId, request.Purpose, request.ProductId, request.Quantity }, transaction, cancellationToken: cancellationToken));
        transaction.Commit(); return await LoadRequisitionAsync(requisitionId, userId, cancellationToken);
    }

    /// <summary>
    /// Removes a Draft requisition in an accessible campus, lines first and then the header, inside
    /// the transaction.
    /// </summary>
    public async Task<DeleteStoreRequisitionResponse> DeleteStoreRequisitionAsync(long requisitionId, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        var status = await connection.QuerySingleOrDefaultAsync<string>(new CommandDefinition("""
SELECT r.Status FROM inventory.StoreRequisition r WITH(UPDLOCK,HOLDLOCK)
INNER JOIN security.UserCampusAccess a ON a.CampusID=r.CampusID AND a.UserID=@UserId AND a.IsActive=1
WHERE r.StoreRequisitionID=@Id;
""", new { Id = requisitionId, UserId = userId }, transaction, cancellationToken: cancellationToken));
        if (status is null) throw new InvalidOperationException("Store requisition was not found in an accessible campus.");
        if (status != "Draft") throw new InvalidOperationException("Only a draft requisition can be deleted.");
        await connection.ExecuteAsync(new CommandDefinition("DELETE FROM inventory.StoreRequisitionLine WHERE StoreRequisitionID=@Id; DELETE FROM inventory.StoreRequisition WHERE StoreRequisitionID=@Id;", new { Id = requisitionId }, transaction, cancellationToken: cancellationToken));
        transaction.Commit();
        return new DeleteStoreRequisitionResponse(requisitionId);
    }

    /// <summary>
    /// Issues a Draft requisition in full from a single batch. It reduces that batch, records the
    /// issued quantity, marks the requisition Issued and logs a StoreIssue movement.
    /// </summary>
    public async Task<StoreRequisitionSummaryResponse> IssueStoreRequisitionAsync(long requisitionId, long userId, CancellationToken cancellationToken)
    {
        using var connection = await OpenConnectionAsync(cancellationToken);
        using var transaction = connection.BeginTransaction();
        // Locks the requisition and reads its single line. QuerySingleOrDefaultAsync throws if the
        // join yields more than one line.
        var row = await connection.QuerySingleOrDefaultAsync<IssueRow>(new CommandDefinition("SELECT r.StoreRequisitionID,r.CampusID,r.WarehouseID,r.Status,l.StoreRequisitionLineID,l.ProductID,l.RequestedQuantity\nFROM inventory.StoreRequisition r WITH(UPDLOCK,HOLDLOCK) INNER JOIN inventory.StoreRequisitionLine l ON l.StoreRequisitionID=r.StoreRequisitionID\nINNER JOIN security.UserCampusAccess a ON a.CampusID=r.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE r.StoreRequisitionID=@Id", new { Id = requisitionId, UserId = userId }, transaction, cancellationToken: cancellationToken)) ?? throw new InvalidOperationException("Store requisition was not found in an accessible campus.");
        // Issued requisitions cannot be issued again, which prevents double deduction.
        if (row.Status != "Draft") throw new InvalidOperationException("Only a draft requisition can be issued in this release.");
        // Looks for one batch that alone covers the whole requested quantity and never splits the
        // issue across batches. With batches of 3 and 5 and a request of 4, only the batch of 5
        // qualifies, even when the batch of 3 expires sooner. The chosen batch is locked until
        // commit.
        var batch = await connection.QueryFirstOrDefaultAsync<StockBatchRow>(new CommandDefinition("SELECT TOP(1) StockBatchID,CurrentQty FROM inventory.StockBatch WITH(UPDLOCK,HOLDLOCK) WHERE ProductID=@ProductId AND WarehouseID=@WarehouseId AND CurrentQty>=@Quantity ORDER BY CASE WHEN ExpiryDate IS NULL THEN 1 ELSE 0 END,ExpiryDate,StockBatchID", new { ProductId = row.ProductId, WarehouseId = row.WarehouseId, Quantity = row.RequestedQuantity }, transaction, cancellationToken: cancellationToken));
        // Fails even when several batches together would cover the request.
        if (batch is null) throw new InvalidOperationException("Insufficient stock is available to issue this requisition.");
        // Error 50002 aborts the transaction if the batch was drained since it was chosen. The
        // movement is costed at the batch's CostPrice and references the requisition by id.
        await connection.ExecuteAsync(new CommandDefinition("UPDATE inventory.StockBatch SET CurrentQty=CurrentQty-@Quantity WHERE StockBatchID=@BatchId AND CurrentQty>=@Quantity;\nIF @@ROWCOUNT<>1 THROW 50002,N'Stock changed before issue completed.',1;\nUPDATE inventory.StoreRequisitionLine SET IssuedQuantity=@Quantity WHERE StoreRequisitionLineID=@LineId;\nUPDATE inventory.StoreRequisition SET Status=N'Issued' WHERE StoreRequisitionID=@Id;\nINSERT INTO inventory.StockMovement(ProductID,WarehouseID,MovementDate,MovementType,Quantity,UnitCost,ReferenceType,ReferenceID,Notes)\nSELECT @ProductId,@WarehouseId,SYSUTCDATETIME(),N'StoreIssue',@Quantity,CostPrice,N'StoreRequisition',@Id,N'Internal store issue' FROM inventory.StockBatch WHERE StockBatchID=@BatchId;", new { Quantity = row.RequestedQuantity, BatchId = batch.StockBatchId, LineId = row.StoreRequisitionLineId, Id = requisitionId, row.ProductId, row.WarehouseId }, transaction, cancellationToken: cancellationToken));
        transaction.Commit(); return await LoadRequisitionAsync(requisitionId, userId, cancellationToken);
    }

    /// <summary>
    /// Re-reads one order on its own connection, outside any transaction, so it is meant to be
    /// called after Commit. QuerySingleAsync throws unless the order yields exactly one row, which
    /// means exactly one line in an accessible campus.
    /// </summary>
    private async Task<PurchaseOrderSummaryResponse> LoadPurchaseAsync(long id, long userId, CancellationToken cancellationToken) { using var connection = await OpenConnectionAsync(cancellationToken); return await connection.QuerySingleAsync<PurchaseOrderSummaryResponse>(new CommandDefinition(PurchaseSelect + " INNER JOIN security.UserCampusAccess a ON a.CampusID=po.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE po.PurchaseOrderID=@Id", new { Id = id, UserId = userId }, cancellationToken: cancellationToken)); }
    /// <summary>
    /// Re-reads one requisition after commit on its own connection. It has the same one-row
    /// requirement as LoadPurchaseAsync.
    /// </summary>
    private async Task<StoreRequisitionSummaryResponse> LoadRequisitionAsync(long id, long userId, CancellationToken cancellationToken) { using var connection = await OpenConnectionAsync(cancellationToken); return await connection.QuerySingleAsync<StoreRequisitionSummaryResponse>(new CommandDefinition(RequisitionSelect + " INNER JOIN security.UserCampusAccess a ON a.CampusID=r.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE r.StoreRequisitionID=@Id", new { Id = id, UserId = userId }, cancellationToken: cancellationToken)); }
    /// <summary>
    /// Runs inside the caller's transaction and throws unless the warehouse is active, belongs to
    /// the given campus, and that campus has an active access row for the user. Because campus and
    /// warehouse are both checked, a warehouse id cannot be paired with a different campus.
    /// </summary>
    private static async Task EnsureWarehouseAccessAsync(IDbConnection connection, IDbTransaction transaction, long userId, long campusId, long warehouseId, CancellationToken cancellationToken) { if (await connection.ExecuteScalarAsync<int>(new CommandDefinition("SELECT COUNT(*) FROM inventory.Warehouse w INNER JOIN security.UserCampusAccess a ON a.CampusID=w.CampusID AND a.UserID=@UserId AND a.IsActive=1 WHERE w.WarehouseID=@WarehouseId AND w.CampusID=@CampusId AND w.IsActive=1", new { UserId = userId, WarehouseId = warehouseId, CampusId = campusId }, transaction, cancellationToken: cancellationToken)) == 0) throw new InvalidOperationException("The warehouse is not available in an accessible campus."); }
    /// <summary>
    /// Title-cases a code word after trimming, for example " pURCHASE " becomes "Purchase". A
    /// one-character value yields just that character in upper case. Blank input throws
    /// IndexOutOfRangeException at [0], so callers must pass non-blank text.
    /// </summary>
    private static string Normalize(string value) => value.Trim()[0].ToString().ToUpperInvariant() + value.Trim()[1..].ToLowerInvariant();
    /// <summary>
    /// Row read under lock when submitting. The Status property is checked against Draft and
    /// Returned, and the other fields feed policy matching and the payload.
    /// </summary>
    private sealed record PurchaseSubmitRow(long PurchaseOrderId, long CampusId, decimal TotalAmount, string PurchaseOrderNumber, string PurposeModule, string Status, string SupplierName);
    /// <summary>
    /// Shape serialised to JSON into ApprovalRequest.PayloadJson. Amount carries the order's
    /// TotalAmount.
    /// </summary>
    private sealed record ProcurementApprovalPayload(long PurchaseOrderId, long CampusId, decimal Amount, string PurchaseOrderNumber, string PurposeModule, string SupplierName);
    /// <summary>
    /// One policy stage as read for copying. ApprovalStageId is used only to copy the stage's
    /// permissions.
    /// </summary>
    private sealed record PolicyStageRow(long ApprovalStageId, int SequenceNumber, string StageName, string CompletionMode, int MinimumApprovals);
    /// <summary>
    /// Order header and line read together for a receipt. WarehouseId is nullable because a receipt
    /// is refused when it is missing, and ReceivedQuantity is the total received before this
    /// receipt.
    /// </summary>
    private sealed record ReceiveRow(long PurchaseOrderId, long CampusId, long? WarehouseId, string Status, long PurchaseOrderLineId, long ProductId, decimal Quantity, decimal UnitCost, decimal ReceivedQuantity);
    /// <summary>
    /// Minimal batch shape used when picking batches for sales and issues.
    /// </summary>
    private sealed record StockBatchRow(long StockBatchId, decimal CurrentQty);
    /// <summary>
    /// Requisition header and line read together under lock for an issue.
    /// </summary>
    private sealed record IssueRow(long StoreRequisitionId, long CampusId, long WarehouseId, string Status, long StoreRequisitionLineId, long ProductId, decimal RequestedQuantity);
}
