/*
 * Maps the inventory HTTP routes into four route groups, each built from a prefix the caller
 * supplies, and returns the same builder so startup code can keep chaining. The /inventory group
 * is gated as a whole by the Roles.Admin policy and forwards to IInventoryService. The
 * purchase-management, shop-management and store-management groups put a separate policy on each
 * route and forward to IInventoryOperationsService, passing along the value
 * EndpointAuth.CurrentUserId reads from the request's HttpContext. Every handler resolves its
 * service from DI per request, awaits one or more service calls, and wraps the result in an
 * ApiEnvelope with a fixed message and a true flag.
 */
using BelbeTro.Inventory.Application;
using BelbeTro.Inventory.Contracts;
using BelbeTro.Shared.Contracts;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;

namespace BelbeTro.Api.Endpoints;

/// <summary>
/// Static so that MapInventoryEndpoints can be written as an extension method on
/// IEndpointRouteBuilder.
/// </summary>
public static class InventoryEndpoints
{
    /// <summary>
    /// Called during startup. apiRoutePrefix is joined to each group path by plain string
    /// concatenation, so a prefix of "/api" gives /api/inventory/overview,
    /// /api/purchase-management/orders and so on. Each MapGroup call below builds its own group
    /// from that prefix; the groups share no settings with one another.
    /// </summary>
    public static IEndpointRouteBuilder MapInventoryEndpoints(this IEndpointRouteBuilder app, string apiRoutePrefix)
    {
        var inventory = app.MapGroup(apiRoutePrefix + "/inventory");
        // The policy is attached to the group, so every route mapped on inventory below inherits
        // it without its own RequireAuthorization call. The other three groups have no group-level
        // policy and rely only on the per-route calls.
        inventory.RequireAuthorization("Roles.Admin");

        inventory.MapGet("/overview", async (
            int take,
            [FromServices] IInventoryService service,
            CancellationToken cancellationToken) =>
        {
            // take comes from the query string; as a non-nullable int with no default, minimal API
            // binding rejects a request that omits it before this body runs. Zero or negative
            // values fall back to 10: take=0 or take=-3 asks for 10, while take=25 passes 25
            // unchanged. This is the only handler in the file that adjusts take; every other route
            // with a take parameter hands it to the service as received.
            var data = await service.GetOverviewAsync(take <= 0 ? 10 : take, cancellationToken);
            // ApiEnvelope is built as data, message, then a flag that is true on success and false
            // in the error branches further down. This handler has no error branch, so it only
            // ever answers 200 itself.
            return Results.Ok(new ApiEnvelope<InventoryOverviewResponse>(data, "Inventory overview loaded.", true));
        });

        // The four POST routes in this group share one shape: the JSON body binds to the request
        // type, the service creates the record, and the InventoryEntityCreatedResponse it returns
        // is sent with a 200 rather than a 201 Created.
        inventory.MapPost("/products", async (
            CreateProductRequest request,
            [FromServices] IInventoryService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreateProductAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<InventoryEntityCreatedResponse>(data, "Product created.", true));
        });

        inventory.MapPost("/stock-batches", async (
            CreateStockBatchRequest request,
            [FromServices] IInventoryService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreateStockBatchAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<InventoryEntityCreatedResponse>(data, "Stock batch created.", true));
        });

        inventory.MapPost("/stock-movements", async (
            CreateStockMovementRequest request,
            [FromServices] IInventoryService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreateStockMovementAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<InventoryEntityCreatedResponse>(data, "Stock movement created.", true));
        });

        inventory.MapPost("/purchase-orders", async (
            CreatePurchaseOrderRequest request,
            [FromServices] IInventoryService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreatePurchaseOrderAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<InventoryEntityCreatedResponse>(data, "Purchase order created.", true));
        });

        inventory.MapPost("/sale-invoices", async (
            CreateSaleInvoiceRequest request,
            [FromServices] IInventoryService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreateSaleInvoiceAsync(request, cancellationToken);
            return Results.Ok(new ApiEnvelope<InventoryEntityCreatedResponse>(data, "Sale invoice created.", true));
        });

        // Unlike the inventory group, this group carries no policy of its own, so a route added
        // here without a RequireAuthorization call gets no policy from this file.
        var purchaseManagement = app.MapGroup(apiRoutePrefix + "/purchase-management");

        purchaseManagement.MapGet("/dashboard", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // The same GetDashboardAsync serves all three modules; the first argument "purchase",
            // "shop" or "store" selects which one, so these literals must stay in step with what
            // the service accepts.
            var data = await service.GetDashboardAsync("purchase", EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<InventoryModuleDashboardResponse>(data, "Purchase dashboard loaded.", true));
        })
        .RequireAuthorization("Purchase.View");

        purchaseManagement.MapGet("/options", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // All three calls are started before anything is awaited, so their work can overlap.
            // Task.WhenAll then waits for all of them and throws if any one fails. Only the
            // warehouse lookup receives the current user id; suppliers and products are fetched
            // without it.
            var suppliersTask = service.GetSuppliersAsync(cancellationToken);
            var warehousesTask = service.GetWarehousesAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            var productsTask = service.GetProductsAsync(cancellationToken);
            await Task.WhenAll(suppliersTask, warehousesTask, productsTask);

            // The awaits below find their tasks already finished and only unwrap the results. The
            // anonymous object's property names suppliers, warehouses and products become the JSON
            // keys, which is why the envelope is typed as object rather than a named response.
            var data = new
            {
                suppliers = await suppliersTask,
                warehouses = await warehousesTask,
                products = await productsTask,
            };

            return Results.Ok(new ApiEnvelope<object>(data, "Purchase options loaded.", true));
        })
        .RequireAuthorization("Purchase.View");

        purchaseManagement.MapGet("/orders", async (
            int take,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // take is passed straight through, so 0 or a negative value reaches
            // GetPurchaseOrdersAsync exactly as sent; any bound on it is the service's to apply.
            var data = await service.GetPurchaseOrdersAsync(EndpointAuth.CurrentUserId(context), take, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<PurchaseOrderSummaryResponse>>(data, "Purchase orders loaded.", true));
        })
        .RequireAuthorization("Purchase.View");

        purchaseManagement.MapGet("/reports/data", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // Report data takes no take argument; the snapshot depends only on the current user
            // id.
            var data = await service.GetPurchaseReportSnapshotAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<PurchaseReportSnapshotResponse>(data, "Purchase reporting data loaded.", true));
        })
        .RequireAuthorization("Purchase.View");

        // Create and the PUT route below bind the same CreateManagedPurchaseOrderRequest body. The
        // update takes the order id from the route instead of from the body.
        purchaseManagement.MapPost("/orders", async (
            CreateManagedPurchaseOrderRequest request,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreatePurchaseOrderAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<PurchaseOrderSummaryResponse>(data, "Purchase order created.", true));
        })
        .RequireAuthorization("Purchase.Manage");

        // The :long constraint means a non-numeric id such as /orders/abc does not match this
        // route at all, so that request finds no handler here instead of failing at binding.
        purchaseManagement.MapPut("/orders/{purchaseOrderId:long}", async (
            long purchaseOrderId,
            CreateManagedPurchaseOrderRequest request,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.UpdatePurchaseOrderAsync(purchaseOrderId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<PurchaseOrderSummaryResponse>(data, "Purchase order updated.", true));
        })
        .RequireAuthorization("Purchase.Manage");

        purchaseManagement.MapDelete("/orders/{purchaseOrderId:long}", async (
            long purchaseOrderId,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.DeletePurchaseOrderAsync(purchaseOrderId, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<DeletePurchaseOrderResponse>(data, "Purchase order deleted.", true));
        })
        .RequireAuthorization("Purchase.Manage");

        // Submit and receive act on an existing order by id. Receive also takes a body and needs
        // Purchase.Receive rather than Purchase.Manage, so a user may be allowed one action
        // without the other.
        purchaseManagement.MapPost("/orders/{purchaseOrderId:long}/submit", async (
            long purchaseOrderId,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.SubmitPurchaseOrderAsync(purchaseOrderId, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<SubmitPurchaseOrderResponse>(data, "Purchase order submitted for central approval.", true));
        })
        .RequireAuthorization("Purchase.Manage");

        purchaseManagement.MapPost("/orders/{purchaseOrderId:long}/receive", async (
            long purchaseOrderId,
            ReceivePurchaseOrderRequest request,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.ReceivePurchaseOrderAsync(purchaseOrderId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<PurchaseOrderSummaryResponse>(data, "Purchase received into stock.", true));
        })
        .RequireAuthorization("Purchase.Receive");

        // Shop routes follow the purchase pattern: view routes need Shop.View, and the routes that
        // change data need Shop.Sell.
        var shopManagement = app.MapGroup(apiRoutePrefix + "/shop-management");

        shopManagement.MapGet("/dashboard", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetDashboardAsync("shop", EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<InventoryModuleDashboardResponse>(data, "Shop dashboard loaded.", true));
        })
        .RequireAuthorization("Shop.View");

        shopManagement.MapGet("/options", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // Same pattern as the purchase options route but without suppliers: both calls run
            // together, and a failure in either one fails the whole request.
            var warehousesTask = service.GetWarehousesAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            var productsTask = service.GetProductsAsync(cancellationToken);
            await Task.WhenAll(warehousesTask, productsTask);

            var data = new
            {
                warehouses = await warehousesTask,
                products = await productsTask,
            };

            return Results.Ok(new ApiEnvelope<object>(data, "Shop options loaded.", true));
        })
        .RequireAuthorization("Shop.View");

        shopManagement.MapGet("/stock", async (
            int take,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // The shop and store stock routes make the same GetStockPositionsAsync call with the
            // same arguments. Only the message and the policy differ, so any difference in the
            // data comes from the service and the user id, not from the route.
            var data = await service.GetStockPositionsAsync(EndpointAuth.CurrentUserId(context), take, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<InventoryStockPositionResponse>>(data, "Shop stock positions loaded.", true));
        })
        .RequireAuthorization("Shop.View");

        // Registering a product with opening stock is gated by Shop.Sell, the same policy as
        // recording a sale, not by a separate manage policy.
        shopManagement.MapPost("/products", async (
            RegisterProductWithOpeningStockRequest request,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.RegisterProductWithOpeningStockAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<RegisterProductWithOpeningStockResponse>(data, "Product and opening stock registered.", true));
        })
        .RequireAuthorization("Shop.Sell");

        shopManagement.MapGet("/sales", async (
            int take,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // As with the other take routes except the overview, take is not clamped here.
            var data = await service.GetShopSalesAsync(EndpointAuth.CurrentUserId(context), take, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<ShopSaleSummaryResponse>>(data, "Shop sales loaded.", true));
        })
        .RequireAuthorization("Shop.View");

        shopManagement.MapGet("/reports/data", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetShopReportSnapshotAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<ShopReportSnapshotResponse>(data, "Shop report data loaded.", true));
        })
        .RequireAuthorization("Shop.View");

        shopManagement.MapPost("/sales", async (
            CreateManagedShopSaleRequest request,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // An InvalidOperationException from the service becomes a 400 whose envelope carries
            // "validation_error" as data, the exception's message as the message, and false as the
            // flag. Any other exception type still escapes the handler. For example, if
            // CreateShopSaleAsync throws InvalidOperationException("X"), the client gets a 400
            // with message "X".
            try
            {
                var data = await service.CreateShopSaleAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<ShopSaleSummaryResponse>(data, "Shop sale completed.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        })
        .RequireAuthorization("Shop.Sell");

        // Store routes need Store.View for reads and Store.Manage for every route that changes
        // requisitions, including issue.
        var storeManagement = app.MapGroup(apiRoutePrefix + "/store-management");

        storeManagement.MapGet("/dashboard", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetDashboardAsync("store", EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<InventoryModuleDashboardResponse>(data, "Store dashboard loaded.", true));
        })
        .RequireAuthorization("Store.View");

        storeManagement.MapGet("/options", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var warehousesTask = service.GetWarehousesAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            var productsTask = service.GetProductsAsync(cancellationToken);
            await Task.WhenAll(warehousesTask, productsTask);

            var data = new
            {
                warehouses = await warehousesTask,
                products = await productsTask,
            };

            return Results.Ok(new ApiEnvelope<object>(data, "Store options loaded.", true));
        })
        .RequireAuthorization("Store.View");

        storeManagement.MapGet("/stock", async (
            int take,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetStockPositionsAsync(EndpointAuth.CurrentUserId(context), take, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<InventoryStockPositionResponse>>(data, "Store stock positions loaded.", true));
        })
        .RequireAuthorization("Store.View");

        storeManagement.MapGet("/requisitions", async (
            int take,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // take reaches GetStoreRequisitionsAsync unchanged, in the same way as the shop sales
            // and stock routes.
            var data = await service.GetStoreRequisitionsAsync(EndpointAuth.CurrentUserId(context), take, cancellationToken);
            return Results.Ok(new ApiEnvelope<IReadOnlyCollection<StoreRequisitionSummaryResponse>>(data, "Store requisitions loaded.", true));
        })
        .RequireAuthorization("Store.View");

        storeManagement.MapGet("/reports/data", async (
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.GetStoreReportSnapshotAsync(EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<StoreReportSnapshotResponse>(data, "Store reporting data loaded.", true));
        })
        .RequireAuthorization("Store.View");

        // Create and update bind the same CreateStoreRequisitionRequest body. Unlike the update
        // and delete routes below, create has no try/catch, so an InvalidOperationException from
        // it is not turned into a 400 here.
        storeManagement.MapPost("/requisitions", async (
            CreateStoreRequisitionRequest request,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.CreateStoreRequisitionAsync(request, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<StoreRequisitionSummaryResponse>(data, "Store requisition created.", true));
        })
        .RequireAuthorization("Store.Manage");

        storeManagement.MapPut("/requisitions/{requisitionId:long}", async (
            long requisitionId,
            CreateStoreRequisitionRequest request,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            // Update and delete convert InvalidOperationException into the same 400
            // validation_error envelope as the shop sale route, with the exception's message
            // passed to the client.
            try
            {
                var data = await service.UpdateStoreRequisitionAsync(requisitionId, request, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<StoreRequisitionSummaryResponse>(data, "Store requisition updated.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        })
        .RequireAuthorization("Store.Manage");

        storeManagement.MapDelete("/requisitions/{requisitionId:long}", async (
            long requisitionId,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            try
            {
                var data = await service.DeleteStoreRequisitionAsync(requisitionId, EndpointAuth.CurrentUserId(context), cancellationToken);
                return Results.Ok(new ApiEnvelope<DeleteStoreRequisitionResponse>(data, "Store requisition deleted.", true));
            }
            catch (InvalidOperationException ex)
            {
                return Results.BadRequest(new ApiEnvelope<string>("validation_error", ex.Message, false));
            }
        })
        .RequireAuthorization("Store.Manage");

        // Issuing has no try/catch, unlike update and delete, so any exception from
        // IssueStoreRequisitionAsync leaves the handler as thrown.
        storeManagement.MapPost("/requisitions/{requisitionId:long}/issue", async (
            long requisitionId,
            HttpContext context,
            [FromServices] IInventoryOperationsService service,
            CancellationToken cancellationToken) =>
        {
            var data = await service.IssueStoreRequisitionAsync(requisitionId, EndpointAuth.CurrentUserId(context), cancellationToken);
            return Results.Ok(new ApiEnvelope<StoreRequisitionSummaryResponse>(data, "Store requisition issued.", true));
        })
        .RequireAuthorization("Store.Manage");

        // Returns the root builder that was passed in, not any of the groups, so calls chained
        // after this one act on the whole app.
        return app;
    }
}
