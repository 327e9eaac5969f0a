namespace BelbeTro.Web.Client;

/// <summary>
/// When the JSON omits CampusId, the constructor default leaves it null.
/// </summary>
public sealed record InventoryOptionResponse(
    long Id,
    string Name,
    long? CampusId = null);

public sealed record InventoryOperationOptionsResponse(
    IReadOnlyCollection<InventoryOptionResponse> Warehouses,
    IReadOnlyCollection<InventoryOptionResponse> Products);

public sealed record PurchaseOperationOptionsResponse(
    IReadOnlyCollection<InventoryOptionResponse> Suppliers,
    IReadOnlyCollection<InventoryOptionResponse> Warehouses,
    IReadOnlyCollection<InventoryOptionResponse> Products);

/// <summary>
/// MonthAmount is decimal so money totals keep exact cents.
/// </summary>
public sealed record InventoryModuleDashboardResponse(
    int Products,
    int LowStockItems,
    int OpenTransactions,
    decimal MonthAmount,
    int AttentionItems);
