/*
 * Immutable records holding the option lists that inventory and purchase operations choose from.
 */
namespace BelbeTro.Web.Client;


public sealed record InventoryOperationOptionsResponse(
    IReadOnlyCollection<InventoryOptionResponse> Warehouses,
    IReadOnlyCollection<InventoryOptionResponse> Products);

/// <summary>
/// Adds a supplier list to the warehouse and product lists.
/// </summary>
public sealed record PurchaseOperationOptionsResponse(
    IReadOnlyCollection<InventoryOptionResponse> Suppliers,
    IReadOnlyCollection<InventoryOptionResponse> Warehouses,
    IReadOnlyCollection<InventoryOptionResponse> Products);

