/*
 * Carries one sold product line of a sale invoice, repeating the invoice's campus, buyer and
 * payment fields beside the line's quantity, price, discount, tax, cost and margin amounts.
 */
namespace BelbeTro.Inventory.Contracts;

/// <summary>
/// As a positional record, two rows are equal only when every field's value matches.
/// </summary>
public sealed record ShopReportSaleRowResponse(
    long SaleInvoiceId,
    string InvoiceNumber,
    long CampusId,
    string CampusName,
    long? WarehouseId,
    string WarehouseName,
    DateTime SaleDate,
    string? CustomerName,
    string BuyerType,
    long? StudentId,
    string? StudentCode,
    long? StaffId,
    string? StaffCode,
    string? PaymentMethod,
    string PaymentStatus,
    string SoldBy,
    long ProductId,
    string Sku,
    string ProductName,
    string? UnitName,
    string? CategoryName,
    decimal Quantity,
    decimal UnitPrice,
    decimal LineGross,
    decimal AllocatedDiscount,
    decimal AllocatedTax,
    decimal LineNet,
    decimal UnitCost,
    decimal CostOfGoods,
    decimal GrossMargin);
