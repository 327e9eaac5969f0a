/*
 * Renders a navigation strip for one module: its icon and label followed by a link for each tab
 * item, with the current tab highlighted by NavLink's route matching.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BelbeTro.Web.Client;

public class ModuleTabStrip : ComponentBase
{
    [Parameter, EditorRequired]
    public string ModuleLabel { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string ModuleIcon { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public IReadOnlyList<ModuleTabItem> Items { get; set; } = Array.Empty<ModuleTabItem>();

    [Parameter]
    public string? AriaLabel { get; set; }

    [Parameter]
    public string ProductModuleId { get; set; } = string.Empty;

    /// <summary>
    /// The module's name and icon, then one link per item; the current page's link is marked
    /// active by NavLink (whole-path match when Exact, prefix match otherwise).
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "nav");
        builder.AddAttribute(1, "class", "module-tabs");
        // Falls back to the module label, e.g. "Sales" gives "Sales sections".
        builder.AddAttribute(2, "aria-label", string.IsNullOrWhiteSpace(AriaLabel) ? ModuleLabel + " sections" : AriaLabel);
        // A null value makes Blazor omit the attribute, so a blank ProductModuleId leaves no empty
        // data attribute.
        builder.AddAttribute(3, "data-product-module", string.IsNullOrWhiteSpace(ProductModuleId) ? null : ProductModuleId);
        builder.OpenElement(4, "span");
        builder.AddAttribute(5, "class", "module-tabs-label");
        builder.AddMarkupContent(6, $"<i class=\"bi {ModuleIcon}\" aria-hidden=\"true\"></i> ");
        builder.AddContent(7, ModuleLabel);
        builder.CloseElement();
        // Guards against a caller explicitly passing null for Items.
        foreach (var item in Items ?? Array.Empty<ModuleTabItem>())
        {
            builder.OpenComponent<NavLink>(8);
            // Keying by Href lets the diff match links across renders when items are reordered;
            // duplicate Href values in one strip make rendering fail.
            builder.SetKey(item.Href);
            builder.AddComponentParameter(9, "href", item.Href);
            // Exact items highlight only on the same path; the others also highlight on any
            // sub-path.
            builder.AddComponentParameter(10, "Match", item.Exact ? NavLinkMatch.All : NavLinkMatch.Prefix);
            builder.AddComponentParameter(11, "ChildContent", (RenderFragment)(content =>
            {
                content.AddMarkupContent(0, $"<i class=\"bi {item.Icon}\" aria-hidden=\"true\"></i> ");
                content.AddContent(1, item.Label);
            }));
            builder.CloseComponent();
        }
        builder.CloseElement();
    }
}
