/*
 * Request data for one shop sale of a single product; StudentId, StaffId and CustomerName may each
 * be null.
 */
namespace BelbeTro.Inventory.Contracts;

public sealed record CreateManagedShopSaleRequest(
    long CampusId,
    long WarehouseId,
    DateOnly SaleDate,
    string BuyerType,
    long? StudentId,
    long? StaffId,
    string? CustomerName,
    string PaymentMethod,
    long ProductId,
    decimal Quantity,
    decimal UnitPrice,
    decimal DiscountAmount);
