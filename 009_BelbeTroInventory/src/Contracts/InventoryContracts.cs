/*
 * Immutable records that carry inventory summaries, id-and-name options, and the input for
 * creating purchase orders and sale invoices.
 */
using System;
using System.Collections.Generic;

namespace BelbeTro.Inventory.Contracts;

public sealed record InventoryOverviewResponse(int TotalProducts, int LowStockItems, IReadOnlyCollection<InventoryProductSummary> Products);
public sealed record InventoryProductSummary(long ProductId, string Sku, string ProductName, decimal StockOnHand, decimal ReorderLevel, decimal SalePrice);
/// <summary>
/// CampusId defaults to null, so options with no campus can leave it out.
/// </summary>
public sealed record InventoryOptionResponse(long Id, string Name, long? CampusId = null);
/// <summary>
/// Each request holds exactly one product line, and Status is free text rather than an enum.
/// </summary>
public sealed record CreatePurchaseOrderRequest(long SupplierId, long CampusId, DateOnly OrderDate, string Status, long ProductId, decimal Quantity, decimal UnitCost);
/// <summary>
/// As with purchase orders, there is one product line; CreatedByStaffId may be null.
/// </summary>
public sealed record CreateSaleInvoiceRequest(string InvoiceNumber, long CampusId, DateTime SaleDate, string CustomerName, decimal DiscountAmount, decimal TaxAmount, string PaymentStatus, long ProductId, decimal Quantity, decimal UnitPrice, long? CreatedByStaffId);
