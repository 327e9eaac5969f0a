using Microsoft.AspNetCore.Components;

namespace BelbeTro.Web.Client;

/// <summary>
/// Items defaults to an empty list, so it is null only when a caller passes null.
/// </summary>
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
}
