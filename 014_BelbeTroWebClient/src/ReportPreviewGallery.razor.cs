/*
 * Renders a gallery of report preview cards for one product module, plus a modal lightbox showing
 * the full image of the card last clicked. The reports come from ReportPreviewCatalog and are
 * grouped first by module ID and title, then by category. The only mutable state is
 * selectedReport. A card click sets it, the lightbox renders while it is non-null, and Close
 * clears it. Each EventCallback bound to this component re-renders it after the handler runs, so
 * the lightbox opens and closes without explicit StateHasChanged calls.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client;

public class ReportPreviewGallery : Microsoft.AspNetCore.Components.ComponentBase
{
    /// <summary>
    /// Report shown in the lightbox, or null when the lightbox is closed. Nothing clears it when
    /// ProductModuleId changes, so an open lightbox stays open across parameter updates.
    /// </summary>
    private ReportPreviewDefinition? selectedReport;

    /// <summary>
    /// EditorRequired only produces a design-time warning. At run time an unset parameter reaches
    /// the catalog as the empty string.
    /// </summary>
    [Microsoft.AspNetCore.Components.Parameter, Microsoft.AspNetCore.Components.EditorRequired]
    public string ProductModuleId { get; set; } = string.Empty;

    /// <summary>
    /// Looked up again on every access, so BuildRenderTree reads it once into a local and the total
    /// count and the groupings use the same list.
    /// </summary>
    private System.Collections.Generic.IReadOnlyList<ReportPreviewDefinition> Reports => ReportPreviewCatalog.ForProductModule(ProductModuleId);

    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        var reports = Reports;
        // With no reports the whole gallery section, header included, is omitted. The lightbox
        // block below still runs.
        if (reports.Count > 0)
        {
            builder.OpenElement(0, "section");
            builder.AddAttribute(1, "class", "report-gallery");
            builder.AddAttribute(2, "aria-labelledby", "report-gallery-title");

            builder.OpenElement(3, "header");
            builder.AddMarkupContent(4, "<div><span>Actual report previews</span><h2 id=\"report-gallery-title\">See the reporting depth</h2><p>Open any report to inspect its real first-page layout, parameters, and example data.</p></div>");
            builder.OpenElement(5, "strong");
            // Total across all modules, e.g. 12 reports renders "12 reports".
            builder.AddContent(6, reports.Count);
            builder.AddContent(7, " reports");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(8, "div");
            builder.AddAttribute(9, "class", "gallery-groups");

            // The key is an anonymous type, which compares by value, so reports group only when
            // both ModuleId and ModuleTitle match. GroupBy keeps groups in order of first
            // appearance in the catalog list. The sequence numbers inside these loops are fixed
            // literals that repeat on every iteration, which lets the render diff match elements
            // by position.
            foreach (var module in reports.GroupBy(report => new { report.ModuleId, report.ModuleTitle }))
            {
                // Ties the module section's aria-labelledby to its h3, e.g. ModuleId "fees" gives
                // "report-module-fees".
                var moduleHeadingId = "report-module-" + module.Key.ModuleId;

                builder.OpenElement(10, "section");
                builder.AddAttribute(11, "class", "gallery-module");
                builder.AddAttribute(12, "aria-labelledby", moduleHeadingId);

                builder.OpenElement(13, "header");
                builder.OpenElement(14, "div");
                builder.AddMarkupContent(15, "<span>Reporting component</span>");
                builder.OpenElement(16, "h3");
                builder.AddAttribute(17, "id", moduleHeadingId);
                builder.AddContent(18, module.Key.ModuleTitle);
                builder.CloseElement();
                builder.CloseElement();
                builder.OpenElement(19, "strong");
                builder.AddContent(20, module.Count());
                builder.AddContent(21, " reports");
                builder.CloseElement();
                builder.CloseElement();

                // Categories within a module also keep the order in which they first appear.
                foreach (var category in module.GroupBy(report => report.Category))
                {
                    builder.OpenElement(22, "section");
                    builder.AddAttribute(23, "class", "gallery-group");

                    builder.OpenElement(24, "header");
                    builder.OpenElement(25, "h3");
                    builder.AddContent(26, category.Key);
                    builder.CloseElement();
                    builder.OpenElement(27, "span");
                    builder.AddContent(28, category.Count());
                    builder.AddContent(29, " previews");
                    builder.CloseElement();
                    builder.CloseElement();

                    builder.OpenElement(30, "div");
                    builder.AddAttribute(31, "class", "preview-grid");

                    foreach (var report in category)
                    {
                        builder.OpenElement(32, "button");
                        builder.AddAttribute(33, "type", "button");
                        builder.AddAttribute(34, "class", "preview-card");
                        // The lambda captures the per-iteration foreach variable, so each card
                        // selects its own report. The callback's re-render then makes the lightbox
                        // appear.
                        builder.AddAttribute(35, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, () => { selectedReport = report; }));
                        builder.AddAttribute(36, "aria-label", "View " + report.Name + " preview");

                        builder.OpenElement(37, "span");
                        builder.AddAttribute(38, "class", "preview-image");
                        builder.OpenElement(39, "img");
                        builder.AddAttribute(40, "src", report.ImagePath);
                        builder.AddAttribute(41, "alt", report.Name + " first page");
                        // Lets the browser defer loading thumbnails that are far from the
                        // viewport.
                        builder.AddAttribute(42, "loading", "lazy");
                        builder.CloseElement();
                        builder.CloseElement();

                        builder.OpenElement(43, "span");
                        builder.AddAttribute(44, "class", "preview-copy");
                        builder.OpenElement(45, "strong");
                        builder.AddContent(46, report.Name);
                        builder.CloseElement();
                        builder.OpenElement(47, "small");
                        builder.AddContent(48, report.Purpose);
                        builder.CloseElement();
                        builder.AddMarkupContent(49, "<em>View actual report <i class=\"bi bi-arrows-fullscreen\"></i></em>");
                        builder.CloseElement();

                        builder.CloseElement();
                    }

                    // Closes the preview-grid div and then the category section.
                    builder.CloseElement();
                    builder.CloseElement();
                }

                builder.CloseElement();
            }

            // Closes the gallery-groups div and then the outer gallery section.
            builder.CloseElement();
            builder.CloseElement();
        }

        // Rendered after and outside the gallery section, so it shows even when the report list is
        // empty.
        if (selectedReport is not null)
        {
            builder.OpenElement(50, "div");
            builder.AddAttribute(51, "class", "preview-lightbox");
            builder.AddAttribute(52, "role", "dialog");
            builder.AddAttribute(53, "aria-modal", "true");
            builder.AddAttribute(54, "aria-labelledby", "preview-title");
            // A click on the dimmed overlay itself closes the preview.
            builder.AddAttribute(55, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));

            builder.OpenElement(56, "article");
            // Keeps clicks inside the panel from bubbling to the overlay's onclick. Without it,
            // any click on the image or text would close the lightbox.
            builder.AddEventStopPropagationAttribute(57, "onclick", true);

            builder.OpenElement(58, "header");
            builder.OpenElement(59, "div");
            builder.OpenElement(60, "span");
            builder.AddContent(61, selectedReport.Category);
            builder.CloseElement();
            builder.OpenElement(62, "h2");
            // A fixed id is enough here because this component renders at most one lightbox at a
            // time.
            builder.AddAttribute(63, "id", "preview-title");
            builder.AddContent(64, selectedReport.Name);
            builder.CloseElement();
            builder.OpenElement(65, "p");
            builder.AddContent(66, selectedReport.Purpose);
            builder.CloseElement();
            builder.CloseElement();
            builder.OpenElement(67, "button");
            builder.AddAttribute(68, "type", "button");
            builder.AddAttribute(69, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, Close));
            builder.AddAttribute(70, "aria-label", "Close report preview");
            builder.AddMarkupContent(71, "<i class=\"bi bi-x-lg\"></i>");
            builder.CloseElement();
            builder.CloseElement();

            builder.OpenElement(72, "div");
            builder.AddAttribute(73, "class", "full-preview");
            builder.OpenElement(74, "img");
            builder.AddAttribute(75, "src", selectedReport.ImagePath);
            builder.AddAttribute(76, "alt", selectedReport.Name + " report preview");
            builder.CloseElement();
            builder.CloseElement();

            builder.CloseElement();
            builder.CloseElement();
        }
    }

    /// <summary>
    /// Clearing the selection hides the lightbox on the re-render that follows the event callback.
    /// </summary>
    private void Close() => selectedReport = null;
}
