/*
 * Hands a fixed two-tab list and Study Materials labels to ModuleTabStrip, which does all the
 * rendering. The ProductModuleId "academics" matches the one used by the timetable tabs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client;

public class StudyModuleTabs : ComponentBase
{
    /// <summary>
    /// Static, so every instance and render passes the same list.
    /// </summary>
    private static readonly IReadOnlyList<ModuleTabItem> Items =
    [
        new("/study/records", "View Materials", "bi-collection"),
        new("/study/entry", "Add Material", "bi-file-earmark-plus")
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleTabStrip>(0);
        builder.AddComponentParameter(1, "ModuleLabel", "Study Materials");
        builder.AddComponentParameter(2, "ModuleIcon", "bi-book");
        builder.AddComponentParameter(3, "AriaLabel", "Study Materials module navigation");
        builder.AddComponentParameter(4, "ProductModuleId", "academics");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }
}
