/*
 * Defines tab-strip components for the store, purchase and shop area and for the admissions and
 * attendance modules. Each one renders a ModuleTabStrip with a label, an icon, an accessible
 * label, a product module id and a list of route tabs. Only AdministrationOperationsTabs varies
 * its output, switching on its Module parameter. The admissions and attendance lists are static
 * and shared by all instances.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client;

public class AdministrationOperationsTabs : ComponentBase
{
    [Parameter, EditorRequired]
    public string Module { get; set; } = string.Empty;

    /// <summary>
    /// Lowercasing makes the match case-insensitive, so "Purchase" and "PURCHASE" both select the
    /// purchase tabs.
    /// </summary>
    private string NormalizedModule => Module.ToLowerInvariant();
    /// <summary>
    /// Any value other than "purchase" or "shop", including the empty default, falls through to
    /// store management.
    /// </summary>
    private string ModuleLabel => NormalizedModule switch
    {
        "purchase" => "Purchase Management",
        "shop" => "Shop Management",
        _ => "Store Management"
    };
    private string ModuleIcon => NormalizedModule switch
    {
        "purchase" => "bi-cart-check",
        "shop" => "bi-shop",
        _ => "bi-box-seam"
    };

    /// <summary>
    /// The lists use collection expressions with an explicit ModuleTabItem type. A new list is
    /// built on each read.
    /// </summary>
    private IReadOnlyList<ModuleTabItem> Items => NormalizedModule switch
    {
        "purchase" =>
        [
            new ModuleTabItem("/purchase/orders", "Purchase Orders", "bi-file-earmark-text"),
            new ModuleTabItem("/purchase/receipts", "Goods Receipts", "bi-box-arrow-in-down"),
            new ModuleTabItem("/purchase/reports", "Reports", "bi-file-earmark-bar-graph")
        ],
        "shop" =>
        [
            new ModuleTabItem("/shop/sales", "POS / Sales", "bi-receipt"),
            new ModuleTabItem("/shop/inventory", "Inventory", "bi-boxes"),
            new ModuleTabItem("/shop/reports", "Reports", "bi-file-earmark-bar-graph")
        ],
        _ =>
        [
            new ModuleTabItem("/store/requisitions", "Requisitions", "bi-clipboard-check"),
            new ModuleTabItem("/store/stock", "Stock", "bi-boxes"),
            new ModuleTabItem("/store/reports", "Reports", "bi-file-earmark-bar-graph")
        ]
    };

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleTabStrip>(0);
        builder.AddComponentParameter(1, "ModuleLabel", ModuleLabel);
        builder.AddComponentParameter(2, "ModuleIcon", ModuleIcon);
        builder.AddComponentParameter(3, "AriaLabel", ModuleLabel + " navigation");
        // All three variants share the "inventory" product module id, whatever Module holds.
        builder.AddComponentParameter(4, "ProductModuleId", "inventory");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }
}

public class AdmissionsModuleTabs : ComponentBase
{
    /// <summary>
    /// Built once and shared by every instance. The tabs mix "/admissions" routes with
    /// "/student-admin" onboarding, promotion and transfer routes.
    /// </summary>
    private static readonly IReadOnlyList<ModuleTabItem> Items =
    [
        new ModuleTabItem("/admissions/inquiries", "Inquiries", "bi-person-lines-fill"),
        new ModuleTabItem("/student-admin/onboarding", "Registration", "bi-person-plus"),
        new ModuleTabItem("/student-admin/onboarding/records", "Students", "bi-people"),
        new ModuleTabItem("/admissions/reports", "Reports", "bi-file-earmark-bar-graph"),
        new ModuleTabItem("/student-admin/promotion", "Promotions", "bi-mortarboard"),
        new ModuleTabItem("/student-admin/transfer", "Transfers", "bi-arrow-left-right")
    ];

    /// <summary>
    /// No parameters or session data affect this output, so every render is identical.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleTabStrip>(0);
        builder.AddComponentParameter(1, "ModuleLabel", "Admissions");
        builder.AddComponentParameter(2, "ModuleIcon", "bi-person-vcard");
        builder.AddComponentParameter(3, "AriaLabel", "Admissions navigation");
        builder.AddComponentParameter(4, "ProductModuleId", "admissions");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }
}

public class AttendanceModuleTabs : ComponentBase
{
    /// <summary>
    /// A static, shared list of three attendance routes: entry, records and reports.
    /// </summary>
    private static readonly IReadOnlyList<ModuleTabItem> Items =
    [
        new ModuleTabItem("/attendance/entry", "Mark Attendance", "bi-check2-square"),
        new ModuleTabItem("/attendance/records", "Attendance Position", "bi-table"),
        new ModuleTabItem("/attendance/reports", "Reports", "bi-file-earmark-bar-graph")
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleTabStrip>(0);
        builder.AddComponentParameter(1, "ModuleLabel", "Attendance");
        builder.AddComponentParameter(2, "ModuleIcon", "bi-calendar-check");
        builder.AddComponentParameter(3, "AriaLabel", "Attendance module navigation");
        builder.AddComponentParameter(4, "ProductModuleId", "attendance");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }
}
