/*
 * Renders the Master Data navigation by passing a module label, icon, accessible name, product
 * module id and a fixed list of three tabs to ModuleTabStrip.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client;

public class MasterDataModuleTabs : ComponentBase
{
    /// <summary>
    /// Static and shared by every instance, so each render passes the same list reference.
    /// </summary>
    private static readonly IReadOnlyList<ModuleTabItem> Items =
    [
        new("/master-data", "Overview", "bi-grid"),
        new("/master-data/entry", "Entry/Edit", "bi-plus-circle", Exact: false),
        new("/entity-catalog", "Entity Catalog", "bi-diagram-3")
    ];

    /// <summary>
    /// The sequence numbers 0 to 5 are fixed literals, which Blazor's render-tree diffing relies on
    /// to match frames between renders.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleTabStrip>(0);
        // Parameter names are plain strings and must match ModuleTabStrip's parameter properties
        // exactly, or Blazor fails at render time.
        builder.AddComponentParameter(1, "ModuleLabel", "Master Data");
        builder.AddComponentParameter(2, "ModuleIcon", "bi-database");
        builder.AddComponentParameter(3, "AriaLabel", "Master Data module navigation");
        builder.AddComponentParameter(4, "ProductModuleId", "master-data");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }
}
