/*
 * Renders the public contact page by building the render tree by hand: a browser title, an SEO
 * head component, then a main element holding two fixed HTML blocks and a shared long-form
 * component. One title constant feeds both the browser title and the SEO component, so the two
 * cannot drift apart. The HTML blocks are inserted as raw markup, not built as separate elements,
 * so any edit to them must stay valid HTML on its own.
 */
using BelbeTro.Web.Client.Components;
using BelbeTro.Web.Client.Layout;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// The route matches the canonical path given to the SEO component below, so changing one means
/// changing the other.
/// </summary>
[Layout(typeof(PublicLayout))]
[Route("/contact-us")]
public class ContactUs : ComponentBase
{
    private const string PageTitleText = "Contact School ERP Support | BelbeTros365";

    /// <summary>
    /// The hero header with the page heading and one outbound link, emitted verbatim as a single
    /// markup frame.
    /// </summary>
    private const string HeroMarkup =
        "<header class=\"contact-hero\"><p class=\"eyebrow\">School ERP contact</p>\n" +
        "        <h1>Contact BelbeTros365 school management support</h1>\n" +
        "        <p>Request a school management software demonstration, discuss implementation, or get support for an existing BelbeTros365 campus.</p>\n" +
        "        <a href=\"https://bluepeak.example/\" target=\"_blank\" rel=\"noopener\">Visit the Bluepeak Softworks parent-company website <i class=\"bi bi-box-arrow-up-right\"></i></a></header>\n\n    ";

    /// <summary>
    /// Three contact cards for direct details, postal address and profiles; every external link
    /// opens in a new tab with noopener set.
    /// </summary>
    private const string ChannelsMarkup =
        "<section class=\"contact-grid\" aria-label=\"Contact channels\"><article class=\"contact-card primary-card\"><h2>Direct Details</h2>\n" +
        "            <ul><li><span class=\"label\">Company</span>\n" +
        "                    <strong>Bluepeak Softworks</strong></li>\n" +
        "                <li><span class=\"label\">Phone</span>\n" +
        "                    <a href=\"tel:+10000000000\">+1 000 0000000</a></li>\n" +
        "                <li><span class=\"label\">Email</span>\n" +
        "                    <a href=\"mailto:support@bluepeak.example\">support@bluepeak.example</a></li></ul></article>\n\n" +
        "        <article class=\"contact-card\"><h2>Address</h2>\n" +
        "            <address>\n" +
        "                100 Example Street Suite 1<br>\n" +
        "                Springfield, ST 00000<br>\n" +
        "                United States\n" +
        "            </address>\n" +
        "            <a class=\"link-btn\" href=\"https://maps.google.com/?q=100+Example+Street+Suite+1+Springfield+ST+00000\" target=\"_blank\" rel=\"noopener noreferrer\">Open in Maps</a></article>\n\n" +
        "        <article class=\"contact-card\"><h2>Professional Profiles</h2>\n" +
        "            <div class=\"social-links\"><a href=\"https://www.linkedin.com/in/example-profile\" target=\"_blank\" rel=\"noopener noreferrer\"><i class=\"bi bi-linkedin\" aria-hidden=\"true\"></i>\n" +
        "                    <span>LinkedIn</span></a>\n" +
        "                <a href=\"https://x.com/ExampleProfile\" target=\"_blank\" rel=\"noopener noreferrer\"><i class=\"bi bi-twitter-x\" aria-hidden=\"true\"></i>\n" +
        "                    <span>X</span></a></div></article></section>\n\n    ";

    /// <summary>
    /// Sequence numbers are fixed constants that rise in source order so Blazor's diff can match
    /// frames between renders; a new frame needs a unique number that keeps that order.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // PageTitle takes its text as child content, so the title is written inside a fragment
        // that has its own sequence number.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, PageTitleText)));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");

        builder.OpenComponent<SeoHead>(4);
        builder.AddComponentParameter(5, "Title", PageTitleText);
        builder.AddComponentParameter(6, "Description", "Contact Bluepeak Softworks for a BelbeTros365 school management software demo, school ERP pricing, implementation planning, onboarding and support in Pakistan.");
        builder.AddComponentParameter(7, "Keywords", "BelbeTros365 demo, school ERP support Pakistan, school management software contact, Bluepeak Softworks");
        builder.AddComponentParameter(8, "CanonicalPath", "/contact-us");
        builder.CloseComponent();
        builder.AddMarkupContent(9, "\n\n");

        // The main element stays open across both markup blocks and the long-form component,
        // making all three its children, and the final CloseElement pairs with this open.
        builder.OpenElement(10, "main");
        builder.AddAttribute(11, "class", "contact-shell");
        builder.AddAttribute(12, "aria-label", "Contact Bluepeak Softworks");
        builder.AddMarkupContent(14, HeroMarkup);
        builder.AddMarkupContent(15, ChannelsMarkup);

        builder.OpenComponent<PublicLongform>(16);
        // The shared long-form component receives the string "contact" as its Mode parameter.
        builder.AddComponentParameter(17, "Mode", "contact");
        builder.CloseComponent();
        builder.CloseElement();
    }
}
