/*
 * Renders an inline hint made of a message and a link with a plus icon to a page where a missing
 * lookup entry can be created, or nothing at all when Show is false.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;

namespace BelbeTro.Web.Client;

public class LookupCreateLink : ComponentBase
{
    [Parameter]
    public bool Show { get; set; }

    [Parameter, EditorRequired]
    public string Message { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Href { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string LinkText { get; set; } = string.Empty;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // When hidden, no markup is emitted, so the hint takes no space.
        if (!Show)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "lookup-action");
        builder.OpenElement(2, "span");
        builder.AddContent(3, Message);
        builder.CloseElement();
        builder.AddMarkupContent(4, " ");
        // NavLink renders the anchor, so Href is navigated within the client app.
        builder.OpenComponent<NavLink>(5);
        builder.AddComponentParameter(6, "href", Href);
        builder.AddAttribute(7, "ChildContent", (RenderFragment)(content =>
        {
            content.AddMarkupContent(0, "<i class=\"bi bi-plus-circle\" aria-hidden=\"true\"></i> ");
            content.AddContent(1, LinkText);
        }));
        builder.CloseComponent();
        builder.CloseElement();
    }
}
