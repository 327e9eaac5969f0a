/*
 * Renders two panels for one module: a stock summary showing active product and low-stock counts,
 * and a replenishment panel linking to a purchase route. Both counts come from the optional
 * Dashboard and fall back to zero when it is null. ModuleName prefixes the "inventory" header
 * label, and PurchaseRoute is the target of the "Create purchase" link.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BelbeTro.Web.Client;

public class StockWorkspace : ComponentBase
{
    [Parameter, EditorRequired]
    public string ModuleName { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string PurchaseRoute { get; set; } = string.Empty;

    [Parameter]
    public InventoryModuleDashboardResponse? Dashboard { get; set; }

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A null Dashboard shows 0 for both counts instead of failing.
        var products = Dashboard?.Products ?? 0;
        var lowStockItems = Dashboard?.LowStockItems ?? 0;

        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "operations-stock-workspace");

        builder.OpenElement(2, "article");
        builder.AddAttribute(3, "class", "operations-panel");
        builder.OpenElement(4, "header");
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "span");
        builder.AddContent(7, ModuleName);
        builder.AddContent(8, " inventory");
        builder.CloseElement();
        builder.AddMarkupContent(9, "<h2>Stock readiness</h2>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(10, "div");
        builder.AddAttribute(11, "class", "operations-stock-summary");
        builder.OpenElement(12, "span");
        builder.OpenElement(13, "strong");
        builder.AddContent(14, products);
        builder.CloseElement();
        builder.AddContent(15, " active products");
        builder.CloseElement();
        builder.OpenElement(16, "span");
        // Any count above zero gets "needs-attention". Zero, or a negative value, gets "is-clear".
        builder.AddAttribute(17, "class", lowStockItems > 0 ? "needs-attention" : "is-clear");
        builder.OpenElement(18, "strong");
        builder.AddContent(19, lowStockItems);
        builder.CloseElement();
        builder.AddContent(20, " low-stock positions");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.AddMarkupContent(21, "\n    ");

        builder.OpenElement(22, "article");
        builder.AddAttribute(23, "class", "operations-panel operations-replenish");
        builder.AddMarkupContent(24, "<i class=\"bi bi-cart-plus\"></i>");
        builder.AddMarkupContent(25, "<div><h2>Replenish through Purchase Management</h2><p>Purchasing is shared while receipt and stock remain tied to this module's campus warehouse.</p></div>");
        builder.OpenComponent<NavLink>(26);
        // Passed through unchanged; if the parameter is never set, the href is an empty string.
        builder.AddComponentParameter(27, "href", PurchaseRoute);
        builder.AddAttribute(28, "ChildContent", (RenderFragment)(content => content.AddContent(29, "Create purchase")));
        builder.CloseComponent();
        builder.CloseElement();

        builder.CloseElement();
    }
}
