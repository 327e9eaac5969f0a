/*
 * Supplies six fixed timetable tabs and labels to ModuleTabStrip, which does all the rendering. It
 * uses the same "academics" ProductModuleId as the study tabs.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;

namespace BelbeTro.Web.Client;

public class TimetableModuleTabs : ComponentBase
{
    /// <summary>
    /// The first two tabs share the path /timetable/entry and differ only in the tab query value.
    /// </summary>
    private static readonly IReadOnlyList<ModuleTabItem> Items =
    [
        new("/timetable/entry?tab=timetable", "Create Timetable", "bi-calendar2-plus"),
        new("/timetable/entry?tab=slot", "View / Assign", "bi-table"),
        new("/timetable/teacher-subject-crosstab", "Teacher / Subject", "bi-grid-3x3-gap"),
        new("/timetable/teacher-period-crossover", "Teacher Periods", "bi-calendar3"),
        new("/timetable/free-period-assignment", "Free Period Assign", "bi-person-check"),
        new("/timetable/reports", "Reports", "bi-file-earmark-bar-graph")
    ];

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<ModuleTabStrip>(0);
        builder.AddComponentParameter(1, "ModuleLabel", "Timetable");
        builder.AddComponentParameter(2, "ModuleIcon", "bi-calendar-week");
        builder.AddComponentParameter(3, "AriaLabel", "Timetable module navigation");
        builder.AddComponentParameter(4, "ProductModuleId", "academics");
        builder.AddComponentParameter(5, "Items", Items);
        builder.CloseComponent();
    }
}
