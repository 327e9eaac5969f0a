/*
 * Code-behind for one page that serves the purchase, store and shop modules. Module and View are
 * reduced to CurrentView. After each render, OnAfterRenderAsync loads that view's data once per
 * module/view key through LoadViewAsync into the list fields. The input fields are shared by every
 * form: the same warehouse, product, quantity and notes feed purchase orders, receipts,
 * requisitions and sales. Each action runs through SaveAsync, which holds isSaving, calls the
 * Inventory client, reloads the affected list and stores the message shown as feedback.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.JSInterop;

namespace BelbeTro.Web.Client.Components;

public partial class InventoryOperationsWorkspace
{
    /// <summary>
    /// "purchase", "store" or "shop": the module whose server routes are called.
    /// </summary>
    [Parameter, EditorRequired] public string Module { get; set; } = string.Empty;

    /// <summary>
    /// The second path segment of the page, or null on the module's own root.
    /// </summary>
    [Parameter] public string? View { get; set; }

    /// <summary>
    /// The last module/view key that was loaded. It is null until the first load, so the first
    /// render always triggers one.
    /// </summary>
    private string? loadedFor;
    /// <summary>
    /// Starts true so the first render shows the loading state before OnAfterRenderAsync has
    /// fetched anything.
    /// </summary>
    private bool isLoading = true;
    private bool isSaving;
    private bool feedbackIsError;
    private string feedback = string.Empty;
    private string? loadError;

    private InventoryModuleDashboardResponse? dashboard;
    private PurchaseOperationOptionsResponse? purchaseOptions;
    private InventoryOperationOptionsResponse? operationOptions;
    private IReadOnlyCollection<PurchaseOrderSummaryResponse> orders = [];
    private IReadOnlyCollection<StoreRequisitionSummaryResponse> requisitions = [];
    private IReadOnlyCollection<ShopSaleSummaryResponse> sales = [];
    private IReadOnlyCollection<InventoryStockPositionResponse> stock = [];

    /// <summary>
    /// Zero means nothing has been chosen yet. CampusOf also yields 0 when no warehouse matches.
    /// </summary>
    private long supplierId;
    private long warehouseId;
    private long productId;
    private string purposeModule = "Store";
    /// <summary>
    /// Used as the order date for purchase orders and as the sale date for shop sales.
    /// </summary>
    private DateTime orderDate = DateTime.Today;
    private decimal quantity = 1;
    private decimal unitPrice;
    private decimal discount;
    private string notes = string.Empty;
    private string batchNumber = string.Empty;
    private DateTime? expiryDate;
    private string buyerType = "WalkIn";
    private string paymentMethod = "Cash";

    /// <summary>
    /// Lowercasing makes "Store" and "store" behave the same. An empty Module gives the key "" and
    /// the title "Inventory".
    /// </summary>
    private string ModuleKey => Module.ToLowerInvariant();

    private string ModuleTitle => ModuleKey switch
    {
        "purchase" => "Purchase Management",
        "store" => "Store Management",
        "shop" => "Shop Management",
        _ => "Inventory"
    };

    /// <summary>
    /// The view the module offers under that name; anything else is the overview (empty).
    /// </summary>
    private string CurrentView => (ModuleKey, View?.ToLowerInvariant()) switch
    {
        ("purchase", "orders" or "receipts") => View!.ToLowerInvariant(),
        ("store", "requisitions" or "stock") => View!.ToLowerInvariant(),
        ("shop", "sales" or "inventory") => View!.ToLowerInvariant(),
        _ => string.Empty
    };

    /// <summary>
    /// "stock" and "inventory" share one title because the store and shop modules both show stock
    /// positions.
    /// </summary>
    private string ViewTitle => CurrentView switch
    {
        "orders" => "Purchase orders: create, submit for approval, and track.",
        "receipts" => "Goods receipts: receive approved purchase orders into stock.",
        "requisitions" => "Store requisitions: request and issue stock.",
        "stock" or "inventory" => "Current stock positions.",
        "sales" => "Point of sale: record sales and review invoices.",
        _ => "Overview of products, stock, and open work."
    };

    /// <summary>
    /// The route is built from the key and view. For example, Module "Shop" with View "Sales"
    /// checks "/shop/sales", while the overview checks "/shop". Without a session, roles fall back
    /// to empty and permissions are passed as null.
    /// </summary>
    private bool HasAccess =>
        RoleAccessMatrix.CanAccessRoute("/" + ModuleKey + (CurrentView.Length == 0 ? string.Empty : "/" + CurrentView),
            ApiClient.Session?.Roles ?? [], ApiClient.Session?.Permissions);

    /// <summary>
    /// Approved or partly received orders are the ones the server accepts a receipt for.
    /// </summary>
    private IEnumerable<PurchaseOrderSummaryResponse> ReceivableOrders =>
        orders.Where(order => order.Status is "Approved" or "PartiallyReceived");

    /// <summary>
    /// Loads once per module and view pair, after render, so the page shows its loading state first.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        // The key looks like "store/stock", or "purchase/" on the overview. Unknown views map to
        // "", so "purchase/foo" shares the overview key and does not reload.
        var key = ModuleKey + "/" + CurrentView;
        // Returning without StateHasChanged matters here. StateHasChanged triggers another render
        // and therefore another call to this method, so this check is what stops an endless loop.
        if (loadedFor == key)
        {
            return;
        }

        // The key is set before any await, so a render that happens during the awaits does not
        // start a second load.
        loadedFor = key;
        isLoading = true;
        feedback = string.Empty;
        // Awaited before the check below, which reads IsAuthenticated and ApiClient.Session
        // through HasAccess.
        await ApiClient.InitializeAsync();
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            try
            {
                // True clears any earlier error with null. False shows a generic message naming
                // the module.
                loadError = await LoadViewAsync() ? null : $"{ModuleTitle} data is unavailable right now.";
            }
            catch (Exception exception)
            {
                loadError = $"{ModuleTitle} data could not be loaded: {exception.Message}";
            }
        }

        isLoading = false;
        // Needed because nothing rerenders on its own after OnAfterRenderAsync changes state.
        StateHasChanged();
    }

    /// <summary>
    /// Loads what the current view shows; false when any call came back empty-handed (the client
    /// gives null for a failed request).
    /// </summary>
    private async Task<bool> LoadViewAsync()
    {
        // The default branch covers the overview, where CurrentView is "".
        switch (CurrentView)
        {
            case "orders":
                // The two calls run one after the other. A null list is stored as empty so the
                // page never holds null, but the null still counts toward the failure result.
                purchaseOptions = await Inventory.GetPurchaseOptionsAsync();
                var orderList = await Inventory.GetPurchaseOrdersAsync();
                orders = orderList ?? [];
                return purchaseOptions is not null && orderList is not null;
            case "receipts":
                // Loads all orders. ReceivableOrders later narrows them to Approved and
                // PartiallyReceived.
                var receivable = await Inventory.GetPurchaseOrdersAsync();
                orders = receivable ?? [];
                return receivable is not null;
            case "requisitions":
                // The module key is passed so the server returns the options for that module.
                operationOptions = await Inventory.GetOperationOptionsAsync(ModuleKey);
                var requisitionList = await Inventory.GetStoreRequisitionsAsync();
                requisitions = requisitionList ?? [];
                return operationOptions is not null && requisitionList is not null;
            case "sales":
                operationOptions = await Inventory.GetOperationOptionsAsync(ModuleKey);
                var saleList = await Inventory.GetShopSalesAsync();
                sales = saleList ?? [];
                return operationOptions is not null && saleList is not null;
            case "stock" or "inventory":
                // The same call serves the store's "stock" view and the shop's "inventory" view,
                // told apart by the module key.
                var positions = await Inventory.GetStockPositionsAsync(ModuleKey);
                stock = positions ?? [];
                return positions is not null;
            default:
                // On failure the dashboard stays null and the method reports false.
                dashboard = await Inventory.GetDashboardAsync(ModuleKey);
                return dashboard is not null;
        }
    }

    /// <summary>
    /// Finds the campus of the selected warehouse in the given option list. For example,
    /// warehouseId 7 matching an item with CampusId 3 gives 3. Null options or no match give 0.
    /// </summary>
    private long CampusOf(IEnumerable<InventoryOptionResponse>? warehouses) =>
        warehouses?.FirstOrDefault(item => item.Id == warehouseId)?.CampusId ?? 0;

    private async Task CreatePurchaseOrderAsync()
    {
        await SaveAsync(async () =>
        {
            var (order, error) = await Inventory.CreatePurchaseOrderAsync(new CreateManagedPurchaseOrderRequest(
                supplierId, CampusOf(purchaseOptions?.Warehouses), warehouseId, purposeModule,
                DateOnly.FromDateTime(orderDate), productId, quantity, unitPrice, Blank(notes)));
            // A null order means failure. The server's error is shown, or a fallback text when
            // there is none, flagged as an error.
            if (order is null) return (error ?? "The purchase order could not be created.", true);
            // The list is reloaded after the change. If the reload returns null, the list becomes
            // empty while the success message still shows.
            orders = await Inventory.GetPurchaseOrdersAsync() ?? [];
            return ($"Purchase order {order.PurchaseOrderNumber} created as a draft.", false);
        });
    }

    /// <summary>
    /// The response supplies CurrentStageName, the approval stage the order moved into.
    /// </summary>
    private Task SubmitPurchaseOrderAsync(PurchaseOrderSummaryResponse order) => SaveAsync(async () =>
    {
        var (response, error) = await Inventory.SubmitPurchaseOrderAsync(order.PurchaseOrderId);
        if (response is null) return (error ?? "The purchase order could not be submitted.", true);
        orders = await Inventory.GetPurchaseOrdersAsync() ?? [];
        return ($"{order.PurchaseOrderNumber} submitted for approval ({response.CurrentStageName}).", false);
    });

    private async Task DeletePurchaseOrderAsync(PurchaseOrderSummaryResponse order)
    {
        // Cancelling the browser confirm returns before SaveAsync, so isSaving and feedback are
        // left untouched.
        if (!await JS.InvokeAsync<bool>("confirm", $"Delete purchase order {order.PurchaseOrderNumber}?")) return;
        await SaveAsync(async () =>
        {
            var (response, error) = await Inventory.DeletePurchaseOrderAsync(order.PurchaseOrderId);
            if (response is null) return (error ?? "The purchase order could not be deleted.", true);
            orders = await Inventory.GetPurchaseOrdersAsync() ?? [];
            return ($"{order.PurchaseOrderNumber} deleted.", false);
        });
    }

    private Task ReceivePurchaseOrderAsync(PurchaseOrderSummaryResponse order) => SaveAsync(async () =>
    {
        // The optional expiry date is converted to a DateOnly, dropping its time part. Blank batch
        // number and notes are sent as null.
        var (received, error) = await Inventory.ReceivePurchaseOrderAsync(order.PurchaseOrderId, new ReceivePurchaseOrderRequest(
            quantity, Blank(batchNumber), expiryDate.HasValue ? DateOnly.FromDateTime(expiryDate.Value) : null, Blank(notes)));
        if (received is null) return (error ?? "The receipt could not be recorded.", true);
        orders = await Inventory.GetPurchaseOrdersAsync() ?? [];
        // The status shown is the one in the receipt response, which may be PartiallyReceived
        // after a partial quantity.
        return ($"{order.PurchaseOrderNumber} received; status {received.Status}.", false);
    });

    private async Task CreateRequisitionAsync()
    {
        await SaveAsync(async () =>
        {
            // Requisitions take their campus from the operation options' warehouses, not from the
            // purchase options.
            var (requisition, error) = await Inventory.CreateStoreRequisitionAsync(new CreateStoreRequisitionRequest(
                CampusOf(operationOptions?.Warehouses), warehouseId, productId, quantity, Blank(notes)));
            if (requisition is null) return (error ?? "The requisition could not be created.", true);
            requisitions = await Inventory.GetStoreRequisitionsAsync() ?? [];
            return ($"Requisition {requisition.RequisitionNumber} created.", false);
        });
    }

    /// <summary>
    /// Issuing takes only the requisition id. The quantity and warehouse fields are not sent.
    /// </summary>
    private Task IssueRequisitionAsync(StoreRequisitionSummaryResponse requisition) => SaveAsync(async () =>
    {
        var (issued, error) = await Inventory.IssueStoreRequisitionAsync(requisition.StoreRequisitionId);
        if (issued is null) return (error ?? "The requisition could not be issued.", true);
        requisitions = await Inventory.GetStoreRequisitionsAsync() ?? [];
        return ($"{requisition.RequisitionNumber} issued.", false);
    });

    private async Task DeleteRequisitionAsync(StoreRequisitionSummaryResponse requisition)
    {
        if (!await JS.InvokeAsync<bool>("confirm", $"Delete requisition {requisition.RequisitionNumber}?")) return;
        await SaveAsync(async () =>
        {
            var (response, error) = await Inventory.DeleteStoreRequisitionAsync(requisition.StoreRequisitionId);
            if (response is null) return (error ?? "The requisition could not be deleted.", true);
            requisitions = await Inventory.GetStoreRequisitionsAsync() ?? [];
            return ($"{requisition.RequisitionNumber} deleted.", false);
        });
    }

    private async Task CreateSaleAsync()
    {
        await SaveAsync(async () =>
        {
            // The buyer type defaults to WalkIn and the payment method to Cash. The two nulls are
            // passed positionally as the request requires.
            var (sale, error) = await Inventory.CreateShopSaleAsync(new CreateManagedShopSaleRequest(
                CampusOf(operationOptions?.Warehouses), warehouseId, DateOnly.FromDateTime(orderDate), buyerType,
                null, null, Blank(notes), paymentMethod, productId, quantity, unitPrice, discount));
            if (sale is null) return (error ?? "The sale could not be recorded.", true);
            sales = await Inventory.GetShopSalesAsync() ?? [];
            // N2 formats in the current culture, so a GrandTotal of 1234.5 shows as "1,234.50"
            // under en-US.
            return ($"Sale {sale.InvoiceNumber} recorded for {sale.GrandTotal:N2}.", false);
        });
    }

    /// <summary>
    /// Runs one change with the save flag held, then shows the message it returns.
    /// </summary>
    private async Task SaveAsync(Func<Task<(string Message, bool IsError)>> action)
    {
        // Set for the whole call, including the list reload inside the action.
        isSaving = true;
        try
        {
            // The action decides both the message and whether it counts as an error.
            var (message, isError) = await action();
            SetFeedback(message, isError);
        }
        catch (Exception exception)
        {
            // Exceptions from the action, including those from the reload calls, become error
            // feedback instead of escaping to the event handler.
            SetFeedback($"The request failed: {exception.Message}", true);
        }
        finally
        {
            // Runs on success and on exception alike, so the save flag is always cleared.
            isSaving = false;
        }
    }

    private void SetFeedback(string message, bool isError)
    {
        feedback = message;
        feedbackIsError = isError;
    }

    /// <summary>
    /// For example, "  x " becomes "x", and "" or whitespace becomes null, so empty optional text
    /// is sent as null.
    /// </summary>
    private static string? Blank(string value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
