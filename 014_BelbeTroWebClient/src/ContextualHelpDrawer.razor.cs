/*
 * Renders a modal help panel for the current page. The panel has a backdrop and a dialog with a
 * header and an access reference block, followed by either the topic's documentation or a notice
 * that the page has none. The parent owns visibility: IsOpen gates all rendering, and the
 * backdrop, the close button and the related links only raise OnClose, so the parent must clear
 * IsOpen itself. The component, module and form names in the reference block come from the route
 * through NormalizeRoute, ResolveComponent, ResolveModule, RouteTitle and ToTitle, and the topic
 * is consulted for the component and the form. Each rendering helper runs inside its own region,
 * so its sequence numbers can restart at 0.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client;

public class ContextualHelpDrawer : ComponentBase
{
    [Parameter]
    public bool IsOpen { get; set; }

    [Parameter]
    public string CurrentRoute { get; set; } = "/";

    [Parameter]
    public HelpTopic? Topic { get; set; }

    [Parameter]
    public EventCallback OnClose { get; set; }

    /// <summary>
    /// Recomputed on every read from the current parameters, so a new CurrentRoute or Topic is
    /// reflected on the next render without any cached state.
    /// </summary>
    private string ComponentName => ResolveComponent(CurrentRoute, Topic);
    private string ModuleName => ResolveModule(CurrentRoute, Topic);
    /// <summary>
    /// The topic title wins; without a topic the last route segment is used, e.g.
    /// "/master-data/unit-types" gives "Unit Types".
    /// </summary>
    private string FormName => Topic?.Title ?? RouteTitle(CurrentRoute);

    private Task CloseAsync() => OnClose.InvokeAsync();

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        // A closed drawer emits no markup at all, so the backdrop and dialog leave the DOM
        // entirely rather than being hidden.
        if (!IsOpen)
        {
            return;
        }

        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "help-backdrop");
        builder.AddAttribute(2, "role", "presentation");
        // Clicking the backdrop asks the parent to close; this component never sets IsOpen to
        // false itself.
        builder.AddAttribute(3, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.CloseElement();

        // The aside is a sibling of the backdrop, not its child, so clicks inside the drawer never
        // reach the backdrop's close handler.
        builder.OpenElement(4, "aside");
        builder.AddAttribute(5, "class", "help-drawer");
        builder.AddAttribute(6, "role", "dialog");
        builder.AddAttribute(7, "aria-modal", "true");
        // Must match the id given to the h2 in RenderHeader; renaming one without the other breaks
        // the dialog's accessible name.
        builder.AddAttribute(8, "aria-labelledby", "context-help-title");

        // Regions give each helper its own sequence-number space, which keeps diffing stable even
        // though the helpers reuse 0, 1, 2 and so on.
        builder.OpenRegion(9);
        RenderHeader(builder);
        builder.CloseRegion();

        builder.OpenRegion(10);
        RenderReference(builder);
        builder.CloseRegion();

        // No topic means the page is not in the help catalog, so the missing-coverage notice
        // replaces the documentation body.
        if (Topic is null)
        {
            builder.OpenRegion(11);
            RenderMissing(builder);
            builder.CloseRegion();
        }
        else
        {
            builder.OpenRegion(12);
            RenderTopic(builder, Topic);
            builder.CloseRegion();
        }

        builder.CloseElement();
    }

    private void RenderHeader(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "header");
        builder.AddAttribute(1, "class", "help-header");

        builder.OpenElement(2, "div");
        builder.AddAttribute(3, "class", "help-heading");
        builder.AddMarkupContent(4, "<span class=\"help-symbol\"><i class=\"bi bi-question-lg\" aria-hidden=\"true\"></i></span>");
        builder.OpenElement(5, "div");
        builder.OpenElement(6, "small");
        // Without a topic, the header shows generic labels instead of the module and title.
        builder.AddContent(7, Topic?.Module ?? "Page documentation");
        builder.CloseElement();
        builder.OpenElement(8, "h2");
        builder.AddAttribute(9, "id", "context-help-title");
        builder.AddContent(10, Topic?.Title ?? "Help is not documented");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(11, "button");
        builder.AddAttribute(12, "class", "help-close");
        builder.AddAttribute(13, "type", "button");
        builder.AddAttribute(14, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
        builder.AddAttribute(15, "aria-label", "Close help");
        builder.AddAttribute(16, "title", "Close help");
        builder.AddMarkupContent(17, "<i class=\"bi bi-x-lg\" aria-hidden=\"true\"></i>");
        builder.CloseElement();

        builder.CloseElement();
    }

    private void RenderReference(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "help-reference");
        builder.AddAttribute(2, "aria-label", "Access reference");
        // Each call passes a distinct sequence that RenderReferenceItem opens as a region, so the
        // four items diff independently.
        RenderReferenceItem(builder, 3, "Component", ComponentName, "strong", null);
        RenderReferenceItem(builder, 4, "Module", ModuleName, "strong", null);
        RenderReferenceItem(builder, 5, "Form", FormName, "strong", null);
        // The route is shown as passed in, not normalized, so any query string or fragment appears
        // here.
        RenderReferenceItem(builder, 6, "Form address", CurrentRoute, "code", "full-row");
        builder.CloseElement();
    }

    private static void RenderReferenceItem(RenderTreeBuilder builder, int sequence, string label, string? value, string valueElement, string? cssClass)
    {
        // Wrapping in a region lets the inner sequence numbers repeat across calls without
        // colliding.
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "article");
        // Only the form address item passes a class; the others render a bare article.
        if (cssClass is not null)
        {
            builder.AddAttribute(1, "class", cssClass);
        }

        builder.OpenElement(2, "span");
        builder.AddContent(3, label);
        builder.CloseElement();
        builder.OpenElement(4, valueElement);
        // A null value renders as empty content rather than failing.
        builder.AddContent(5, value);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private void RenderMissing(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "help-missing");
        builder.AddAttribute(2, "role", "status");
        builder.AddMarkupContent(3, "<i class=\"bi bi-exclamation-triangle\" aria-hidden=\"true\"></i>");
        builder.AddMarkupContent(4, "<h3>Help coverage is missing</h3>");
        builder.AddMarkupContent(5, "<p>This page has not been registered in the contextual help catalog. The form remains available, but its workflow and controls need documentation before release.</p>");
        builder.OpenElement(6, "code");
        // Shows the raw route so the unregistered address can be copied into the catalog.
        builder.AddContent(7, CurrentRoute);
        builder.CloseElement();
        builder.CloseElement();
    }

    private void RenderTopic(RenderTreeBuilder builder, HelpTopic topic)
    {
        builder.OpenElement(0, "div");
        builder.AddAttribute(1, "class", "help-body");

        builder.OpenElement(2, "section");
        builder.AddAttribute(3, "class", "help-intro");
        builder.AddMarkupContent(4, "<span>Purpose</span>");
        builder.OpenElement(5, "p");
        builder.AddContent(6, topic.Purpose);
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(7, "section");
        builder.AddAttribute(8, "class", "help-section");
        builder.AddMarkupContent(9, SectionTitle("bi-signpost-split", "How to use this page"));
        builder.OpenElement(10, "ol");
        builder.AddAttribute(11, "class", "workflow-list");
        // Reusing sequence numbers inside a loop is expected; each iteration produces sibling
        // frames with the same sequence.
        foreach (var step in topic.Steps)
        {
            builder.OpenElement(12, "li");
            builder.OpenElement(13, "span");
            builder.AddContent(14, step);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(15, "section");
        builder.AddAttribute(16, "class", "help-section");
        builder.AddMarkupContent(17, SectionTitle("bi-ui-checks-grid", "Attributes and controls"));
        builder.OpenElement(18, "div");
        builder.AddAttribute(19, "class", "field-list");
        foreach (var field in topic.Fields)
        {
            builder.OpenElement(20, "details");
            builder.AddAttribute(21, "class", "field-help");
            // Fields start expanded only when there are four or fewer: with 3 fields all are open,
            // and with 5 all are collapsed. A false value omits the attribute.
            builder.AddAttribute(22, "open", topic.Fields.Count <= 4);
            builder.OpenElement(23, "summary");
            builder.OpenElement(24, "span");
            builder.OpenElement(25, "strong");
            builder.AddContent(26, field.Name);
            builder.CloseElement();
            builder.OpenElement(27, "small");
            builder.AddContent(28, field.Control);
            builder.CloseElement();
            builder.CloseElement();
            builder.AddMarkupContent(29, " ");
            builder.OpenElement(30, "em");
            // The class reflects the wording of the direction text, while the text itself is shown
            // unchanged.
            builder.AddAttribute(31, "class", "direction " + DirectionClass(field.Direction));
            builder.AddContent(32, field.Direction);
            builder.CloseElement();
            builder.AddMarkupContent(33, " <i class=\"bi bi-chevron-down\" aria-hidden=\"true\"></i>");
            builder.CloseElement();
            builder.OpenElement(34, "dl");
            RenderDefinition(builder, 35, "How to use", field.Usage);
            RenderDefinition(builder, 36, "Rules", field.Rules);
            RenderDefinition(builder, 37, "Result", field.Effect);
            builder.CloseElement();
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.CloseElement();

        // Related pages and tips sections are rendered only when they have entries, so empty lists
        // leave no empty headings.
        if (topic.Related.Count > 0)
        {
            builder.OpenElement(38, "section");
            builder.AddAttribute(39, "class", "help-section");
            builder.AddMarkupContent(40, SectionTitle("bi-link-45deg", "Related pages"));
            builder.OpenElement(41, "div");
            builder.AddAttribute(42, "class", "related-list");
            foreach (var link in topic.Related)
            {
                builder.OpenComponent<NavLink>(43);
                builder.AddComponentParameter(44, "href", link.Route);
                // Passed through to the link, so following a related page also asks the parent to
                // close the drawer.
                builder.AddComponentParameter(45, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, CloseAsync));
                builder.AddAttribute(46, "ChildContent", (RenderFragment)(content =>
                {
                    content.OpenElement(0, "span");
                    content.OpenElement(1, "strong");
                    content.AddContent(2, link.Label);
                    content.CloseElement();
                    content.OpenElement(3, "small");
                    content.AddContent(4, link.Purpose);
                    content.CloseElement();
                    content.CloseElement();
                    content.AddMarkupContent(5, " <i class=\"bi bi-arrow-right\" aria-hidden=\"true\"></i>");
                }));
                builder.CloseComponent();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        if (topic.Tips.Count > 0)
        {
            builder.OpenElement(47, "section");
            builder.AddAttribute(48, "class", "help-tips");
            builder.AddMarkupContent(49, SectionTitle("bi-lightbulb", "Good to know"));
            builder.OpenElement(50, "ul");
            foreach (var tip in topic.Tips)
            {
                builder.OpenElement(51, "li");
                builder.AddContent(52, tip);
                builder.CloseElement();
            }
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();
    }

    private static void RenderDefinition(RenderTreeBuilder builder, int sequence, string term, string? description)
    {
        builder.OpenRegion(sequence);
        builder.OpenElement(0, "div");
        builder.OpenElement(1, "dt");
        builder.AddContent(2, term);
        builder.CloseElement();
        builder.OpenElement(3, "dd");
        builder.AddContent(4, description);
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    private static string SectionTitle(string icon, string title)
        => $"<div class=\"section-title\"><i class=\"bi {icon}\" aria-hidden=\"true\"></i><h3>{title}</h3></div>";

    /// <summary>
    /// Case-insensitive keyword test: "Input / Output" gives "both", "Input" gives "input", and
    /// anything lacking "input", including empty text, falls to "output".
    /// </summary>
    private static string DirectionClass(string direction)
        => direction.Contains("input", StringComparison.OrdinalIgnoreCase) && direction.Contains("output", StringComparison.OrdinalIgnoreCase)
            ? "both"
            : direction.Contains("input", StringComparison.OrdinalIgnoreCase)
                ? "input"
                : "output";

    /// <summary>
    /// For example, "/Purchase/orders?id=5" normalizes to "/Purchase/orders" and yields
    /// "Administration"; "/reports" yields the topic's module, or "General" without a topic.
    /// </summary>
    private static string ResolveComponent(string route, HelpTopic? topic)
    {
        var normalized = NormalizeRoute(route);
        // Plain case-insensitive prefix tests; "/security/" needs a following segment, so a bare
        // "/security" (trailing slash already trimmed) does not match here.
        return normalized.StartsWith("/security/", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("/settings", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("/master-data", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("/purchase", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("/shop", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("/store", StringComparison.OrdinalIgnoreCase)
            || normalized.StartsWith("/entity", StringComparison.OrdinalIgnoreCase)
                ? "Administration"
                : topic?.Module ?? "General";
    }

    private static string ResolveModule(string route, HelpTopic? topic)
    {
        var normalized = NormalizeRoute(route);
        if (normalized.StartsWith("/security/", StringComparison.OrdinalIgnoreCase))
        {
            return "Security";
        }

        // The first non-empty segment becomes the module, e.g. "/purchase/orders" gives
        // "Purchase"; the root "/" has no segments and gives "Home".
        var value = normalized.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        return value.Length > 0 ? ToTitle(value[0]) : "Home";
    }

    /// <summary>
    /// Strips the query and fragment, then trailing slashes: "/shop/items/?q=1#top" becomes
    /// "/shop/items". Blank input, "/", or "?x" all become "/".
    /// </summary>
    private static string NormalizeRoute(string route)
    {
        var value = string.IsNullOrWhiteSpace(route) ? "/" : route;
        var path = value.Split(['?', '#'])[0].TrimEnd('/');
        return path.Length == 0 ? "/" : path;
    }

    /// <summary>
    /// Takes the last segment, or "dashboard" when there is none, e.g. "/" gives "Dashboard".
    /// </summary>
    private static string RouteTitle(string route)
    {
        var normalized = NormalizeRoute(route);
        return ToTitle(normalized.Trim('/')
            .Split('/', StringSplitOptions.RemoveEmptyEntries)
            .LastOrDefault() ?? "dashboard");
    }

    /// <summary>
    /// Hyphens become spaces and each word gets an upper-case first letter: "unit-types" gives
    /// "Unit Types". Empty words are dropped, so word[0] always exists.
    /// </summary>
    private static string ToTitle(string value) =>
        string.Join(" ", value.Replace('-', ' ')
            .Split(' ', StringSplitOptions.RemoveEmptyEntries)
            .Select(word => char.ToUpperInvariant(word[0]) + word[1..]));
}
