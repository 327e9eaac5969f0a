/*
 * Shows a product screenshot that opens a full-size lightbox when clicked, and falls back to a
 * text placeholder when the image fails to load. The file path is built from ScreenshotKey and the
 * Mobile flag. Two private flags drive rendering: imageFailed switches the thumbnail to the
 * placeholder, and isOpen adds the lightbox after the figure. Open, Close and HandleError only
 * flip these flags, and the re-render that follows each event applies the change.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client;

public class ProductScreenshot : ComponentBase
{
    /// <summary>
    /// Once set, the flag is not cleared anywhere in this component.
    /// </summary>
    private bool imageFailed;
    private bool isOpen;

    [Parameter, EditorRequired]
    public string ScreenshotKey { get; set; } = string.Empty;

    [Parameter, EditorRequired]
    public string Alt { get; set; } = string.Empty;

    [Parameter]
    public bool Mobile { get; set; }

    /// <summary>
    /// For example, key "orders" with Mobile set gives "/product-media/orders-mobile.png".
    /// </summary>
    private string Source => $"/product-media/{ScreenshotKey}-{(Mobile ? "mobile" : "desktop")}.png";

    private void Open() => isOpen = true;
    private void Close() => isOpen = false;
    private void HandleError() => imageFailed = true;

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "figure");
        builder.AddAttribute(1, "class", "product-shot " + (Mobile ? "mobile" : "desktop"));
        builder.OpenElement(2, "button");
        builder.AddAttribute(3, "type", "button");
        // The button stays clickable in the fallback state, so the lightbox can still be opened.
        builder.AddAttribute(4, "class", imageFailed ? "shot-fallback product-shot-button" : "product-shot-button");
        builder.AddAttribute(5, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Open));
        builder.AddAttribute(6, "aria-label", "Open full-size " + Alt);
        if (!imageFailed)
        {
            builder.OpenElement(7, "img");
            builder.AddAttribute(8, "src", Source);
            builder.AddAttribute(9, "alt", Alt);
            builder.AddAttribute(10, "loading", "lazy");
            // A failed load sets imageFailed, and the next render replaces the img with the
            // placeholder.
            builder.AddAttribute(11, "onerror", EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.ErrorEventArgs>(this, HandleError));
            builder.CloseElement();
        }
        else
        {
            builder.AddMarkupContent(12, "<span><i class=\"bi bi-window-sidebar\"></i></span> ");
            builder.OpenElement(13, "strong");
            builder.AddContent(14, Alt);
            builder.CloseElement();
            builder.AddMarkupContent(15, " <small>Interface capture is queued for the next documentation build.</small>");
        }
        builder.CloseElement();
        builder.CloseElement();

        // The lightbox is rendered only while isOpen is set; closing removes it from the DOM.
        if (!isOpen)
        {
            return;
        }

        builder.OpenElement(16, "div");
        builder.AddAttribute(17, "class", "product-lightbox");
        builder.AddAttribute(18, "role", "dialog");
        builder.AddAttribute(19, "aria-modal", "true");
        builder.AddAttribute(20, "aria-label", Alt);
        // Clicking the dimmed area outside the panel closes the preview.
        builder.AddAttribute(21, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.OpenElement(22, "article");
        // Stops clicks inside the panel from bubbling to the outer div, which would otherwise
        // close the preview on any click.
        builder.AddEventStopPropagationAttribute(23, "onclick", true);

        builder.OpenElement(24, "header");
        builder.OpenElement(25, "div");
        builder.AddMarkupContent(26, "<span>Screenshot preview</span>");
        builder.OpenElement(27, "h2");
        builder.AddContent(28, Alt);
        builder.CloseElement();
        builder.CloseElement();
        builder.OpenElement(29, "button");
        builder.AddAttribute(30, "type", "button");
        builder.AddAttribute(31, "class", "lightbox-close");
        builder.AddAttribute(32, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
        builder.AddAttribute(33, "aria-label", "Close screenshot preview");
        builder.AddMarkupContent(34, "<i class=\"bi bi-x-lg\"></i>");
        builder.CloseElement();
        builder.CloseElement();

        builder.OpenElement(35, "div");
        builder.AddAttribute(36, "class", "lightbox-body");
        builder.OpenElement(37, "img");
        // Uses the same Source as the thumbnail; this image has no error handler, so a failed load
        // here leaves imageFailed unchanged.
        builder.AddAttribute(38, "src", Source);
        builder.AddAttribute(39, "alt", Alt);
        builder.CloseElement();
        builder.CloseElement();

        builder.CloseElement();
        builder.CloseElement();
    }
}
