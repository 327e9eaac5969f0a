/*
 * Renders the public SIS landing page at a fixed route inside the public layout, building the
 * render tree by hand. BuildRenderTree emits the browser title, SEO metadata, a hero header with
 * three navigation links, and then the body text through PublicLongform. Each AddActionLink call
 * claims four consecutive sequence numbers, so callers must leave that range free.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;
using BelbeTro.Web.Client.Components;
using BelbeTro.Web.Client.Layout;

namespace BelbeTro.Web.Client.Pages;

[Route("/sis-systems-for-schools")]
[Layout(typeof(PublicLayout))]
public class SisSystemsForSchools : ComponentBase
{
    /// <summary>
    /// Sequence numbers are fixed literals for each source position because Blazor's diffing
    /// matches frames across renders by them. Gaps such as 14, 17 and 23 are harmless.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        // The title text is a child RenderFragment with its own builder, so its sequence 2 is
        // numbered apart from the outer tree.
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "SIS Systems for Schools | BelbeTros365")));
        builder.CloseComponent();
        builder.AddMarkupContent(3, "\n");

        builder.OpenComponent<SeoHead>(4);
        builder.AddComponentParameter(5, "Title", "SIS Systems for Schools | BelbeTros365");
        builder.AddComponentParameter(6, "Description", "SIS systems for schools keep one student record for admissions, attendance, exams, fees, and parent communication. BelbeTros365 is school SIS software for Pakistan campuses.");
        builder.AddComponentParameter(7, "Keywords", "SIS systems for schools, student information system, school SIS software, school management software, school ERP Pakistan, BelbeTros365");
        builder.AddComponentParameter(8, "CanonicalPath", "/sis-systems-for-schools");
        builder.AddComponentParameter(9, "OpenGraphType", "article");
        builder.CloseComponent();
        builder.AddMarkupContent(10, "\n\n");

        builder.OpenElement(11, "main");
        builder.AddAttribute(12, "class", "sis-page");
        builder.AddAttribute(13, "aria-label", "SIS systems for schools");

        builder.OpenElement(15, "header");
        builder.AddAttribute(16, "class", "sis-hero");
        builder.AddMarkupContent(18, "<p class=\"eyebrow\">Student information system</p>\n        ");
        builder.AddMarkupContent(19, "<h1>SIS systems for schools</h1>\n        ");
        builder.AddMarkupContent(20, "<p>BelbeTros365 is one of the SIS systems for schools that replace scattered registers with a single student information system for admissions, attendance, timetable, exams, fees, payroll, and parent communication.</p>\n        ");

        builder.OpenElement(21, "div");
        builder.AddAttribute(22, "class", "sis-actions");
        // A call starting at 24 uses 24 to 27, so markup resumes at 28. The next links start at 29
        // and 34.
        AddActionLink(builder, 24, "/school-management-software", "Explore the solution tour");
        builder.AddMarkupContent(28, "\n            ");
        AddActionLink(builder, 29, "/pricing", "Compare school SIS pricing");
        builder.AddMarkupContent(33, "\n            ");
        AddActionLink(builder, 34, "/trial-implementer", "Start a 14-day trial");
        // Each Close ends the most recently opened element, first this actions div and then the
        // header, so Open and Close calls must stay paired in this order.
        builder.CloseElement();

        builder.CloseElement();
        builder.AddMarkupContent(38, "\n    ");

        builder.OpenComponent<PublicLongform>(39);
        // Which body text PublicLongform renders is decided inside it from this "sis" value.
        builder.AddComponentParameter(40, "Mode", "sis");
        builder.CloseComponent();

        builder.CloseElement();
    }

    private static void AddActionLink(RenderTreeBuilder builder, int sequence, string href, string text)
    {
        builder.OpenComponent<NavLink>(sequence);
        // NavLink forwards unmatched parameters such as href to its rendered anchor.
        builder.AddComponentParameter(sequence + 1, "href", href);
        builder.AddAttribute(sequence + 2, "ChildContent", (RenderFragment)(content => content.AddContent(sequence + 3, text)));
        builder.CloseComponent();
    }
}
