/*
 * Immutable supplier row for purchase reports: contact details plus an active flag.
 */
namespace BelbeTro.Inventory.Contracts;

public sealed record PurchaseReportSupplierRowResponse(
    long SupplierId,
    string SupplierName,
    string ContactPerson,
    string Phone,
    string Email,
    string Address,
    bool IsActive);
