/*
 * Shows a short redirect notice and, after the first render, moves to the table page. With no
 * table key in the route it goes to the campus table. replace:true keeps this route out of
 * history.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

[Route("/master-data/entry")]
[Route("/master-data/entry/{TableKey}")]
public class MasterDataEntry : ComponentBase
{
    [Parameter] public string? TableKey { get; set; }

    [Inject] private NavigationManager Navigation { get; set; } = default!;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(titleBuilder => titleBuilder.AddContent(2, "Redirecting")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "<section class=\"panel\"><p>This legacy route has moved. Redirecting to the unified master data workspace...</p></section>");
    }

    protected override void OnAfterRender(bool firstRender)
    {
        if (!firstRender)
        {
            return;
        }

        // An empty or whitespace TableKey falls back to campus. Any other key is put into the path
        // as given.
        var target = string.IsNullOrWhiteSpace(TableKey)
            ? "/master-data/campus"
            : $"/master-data/{TableKey}";
        Navigation.NavigateTo(target, forceLoad: false, replace: true);
    }
}
