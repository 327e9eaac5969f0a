/*
 * Request and response records for registering a product together with opening stock in one
 * warehouse.
 */
namespace BelbeTro.Inventory.Contracts;

public sealed record RegisterProductWithOpeningStockRequest(
    string Sku,
    string? Barcode,
    string ProductName,
    string UnitName,
    decimal ReorderLevel,
    decimal CostPrice,
    decimal SalePrice,
    long WarehouseId,
    decimal OpeningQuantity,
    string? BatchNumber,
    DateOnly? ExpiryDate);

/// <summary>
/// StockBatchId is nullable, so a response can carry no batch.
/// </summary>
public sealed record RegisterProductWithOpeningStockResponse(
    long ProductId,
    long? StockBatchId);
