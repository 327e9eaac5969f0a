/*
 * Holds one product's stock figures in one campus warehouse for a shop report; category name and
 * earliest expiry date may be null.
 */
using System;

namespace BelbeTro.Inventory.Contracts;

public sealed record ShopReportStockRowResponse(
    long CampusId,
    string CampusName,
    long WarehouseId,
    string WarehouseName,
    long ProductId,
    string Sku,
    string ProductName,
    string UnitName,
    string? CategoryName,
    decimal ReorderLevel,
    decimal StockOnHand,
    decimal AverageCost,
    decimal SalePrice,
    decimal StockValue,
    int BatchCount,
    DateTime? EarliestExpiryDate);
