/*
 * One sale invoice with a single product line; customer, campus, warehouse and product names may
 * be null, and SaleDate is a DateTime.
 */
namespace BelbeTro.Inventory.Contracts;

public sealed record ShopSaleSummaryResponse(
    long SaleInvoiceId,
    string InvoiceNumber,
    DateTime SaleDate,
    string? CustomerName,
    string BuyerType,
    string? CampusName,
    string? WarehouseName,
    string? ProductName,
    decimal Quantity,
    decimal UnitPrice,
    decimal DiscountAmount,
    decimal GrandTotal,
    string PaymentMethod,
    string Status);
