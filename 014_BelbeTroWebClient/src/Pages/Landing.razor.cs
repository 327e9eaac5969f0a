/*
 * Renders the public landing page at the site root: a rotating hero carousel, a strip of key facts
 * with shortcut links, several static marketing sections, a module grid read from
 * ProductDocumentationCatalog.PremiumPackageModules, an FAQ and closing calls to action. The only
 * mutable state is activeSlide and the cancellation source of the auto-advance loop. OnInitialized
 * starts that loop. Every manual control (previous, next or a dot) first changes activeSlide and
 * then calls StartCarousel, which cancels the old loop and starts a fresh timer. Dispose cancels
 * the loop so no advance runs after the component is gone. BuildRenderTree reads activeSlide on
 * each render to decide which slide and which dot are marked active.
 */
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.WebAssembly;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using BelbeTro.Web.Client;
using BelbeTro.Web.Client.Layout;
using BelbeTro.Web.Client.Pages;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// Places the page inside PublicLayout and maps it to the root path, so this component is what "/"
/// shows.
/// </summary>
[Layout(typeof(PublicLayout))]
[Route("/")]
public class Landing : ComponentBase, IDisposable
{
    /// <summary>
    /// Index into HeroSlides of the slide currently shown. Every writer keeps it between 0 and
    /// HeroSlides.Length - 1: the timer and NextSlide wrap with modulo, PreviousSlide adds Length
    /// before wrapping, and GoToSlide is only called with a dot's loop index.
    /// </summary>
    private int activeSlide;
    /// <summary>
    /// Owns the token of the one running auto-advance loop. StartCarousel cancels and disposes the
    /// previous source before replacing it, so at most one loop keeps advancing slides. It stays
    /// null until OnInitialized runs.
    /// </summary>
    private CancellationTokenSource? carouselCts;
    /// <summary>
    /// Slides in display order, shared by every instance because the array is static and the
    /// records are immutable. Its Length drives the modulo in every slide change, the "n of m"
    /// labels and the number of dots. With the three entries here, slides wrap 0, 1, 2, 0.
    /// </summary>
    private static readonly HeroSlide[] HeroSlides =
    [
        new HeroSlide(
            "/product-media/hero-workspace.jpg?v=20260910",
            "School & college management software",
            "School management on your fingertips",
            "Admit a student once and every module updates from that record. BelbeTros365 replaces spreadsheets, paper registers, and front-desk fee calls with one connected SIS.",
            "/trial-implementer",
            "Start Trial Journey",
            "/pricing",
            "View pricing"),
        new HeroSlide(
            "/product-media/hero-campus.jpg?v=20260910",
            "Built for Pakistani schools",
            "Choose the right SIS for your school",
            "Hosted in Pakistan, role-aware for teachers and parents, and designed so admissions, attendance, fees, exams, and payroll stay connected.",
            "/contact-us",
            "Book a free demo",
            "/school-management-software",
            "Solution tour"),
        new HeroSlide(
            "/product-media/landing-page.png?v=20260910-hero",
            "22 Premium package modules",
            "One system. Every campus workflow.",
            "Walk the live product interface across desktop and mobile, then trial the workflows with demonstration data before you subscribe.",
            "/trial-implementer",
            "Start Trial Journey",
            "/school-management-software",
            "Explore modules")
    ];

    /// <summary>
    /// One hero slide: the background image, three text lines, and the target and caption of the
    /// primary and secondary links. All string fields are written as encoded text except ImageUrl,
    /// which is spliced into a CSS url() value.
    /// </summary>
    private sealed record HeroSlide(string ImageUrl, string Kicker, string Headline, string Lead, string PrimaryHref, string PrimaryLabel, string SecondaryHref, string SecondaryLabel);
    /// <summary>
    /// Builds the whole page on every render. The first argument of each builder call is a sequence
    /// number the renderer uses to match frames between renders. The numbers rise in source order,
    /// and a loop reuses the same numbers on each pass. Any call added here needs a number that
    /// keeps that order. Only activeSlide and the catalog's contents vary between renders; all
    /// other output is fixed.
    /// </summary>
    override protected void BuildRenderTree(Microsoft.AspNetCore.Components.Rendering.RenderTreeBuilder __builder)
    {
        // PageTitle sets the browser tab title from its child content.
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Web.PageTitle>(0);
        __builder.AddAttribute(1, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(2, "BelbeTros365 | School & College Management Software");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(3, "\n");
        // Passes the page's search metadata to SeoHead as parameters. The Title value repeats the
        // PageTitle text above, so both must be edited together to stay the same.
        __builder.OpenComponent<BelbeTro.Web.Client.SeoHead>(4);
        __builder.AddComponentParameter(5, "Title", "BelbeTros365 | School & College Management Software");
        __builder.AddComponentParameter(6, "Description", "How to choose the right SIS system for your school. BelbeTros365 connects admissions, attendance, fees, exams, payroll, and parent portals so staff stop retyping the same student record.");
        __builder.AddComponentParameter(7, "Keywords", "SIS systems for schools, school management software, school management software Pakistan, school ERP, college management system, student information system, BelbeTros365");
        __builder.AddComponentParameter(8, "CanonicalPath", "/");
        __builder.AddComponentParameter(9, "ImagePath", "/product-media/hero-workspace.jpg");
        __builder.CloseComponent();
        __builder.AddMarkupContent(10, "\n\n");
        __builder.OpenElement(11, "div");
        __builder.AddAttribute(12, "class", "landing-page");
        // Every element gets this same bare attribute. Scoped styles for this component only match
        // elements that carry it, so any new element added here needs it too.
        __builder.AddAttribute(13, "b-f9xy3c7nxy");
        __builder.OpenElement(14, "section");
        __builder.AddAttribute(15, "class", "landing-hero");
        // Marks the hero section as a carousel for assistive technology. Each slide below is
        // labelled as a grouped slide inside it.
        __builder.AddAttribute(16, "aria-roledescription", "carousel");
        __builder.AddAttribute(17, "aria-label", "BelbeTros365 highlights");
        __builder.AddAttribute(18, "b-f9xy3c7nxy");
        // Renders every slide on every render rather than only the active one. The class and
        // aria-hidden attributes then decide visibility. For example, with activeSlide 1, slide 0
        // gets class "hero-slide " and slide 1 gets "hero-slide is-active".
        for (int i = 0; i < HeroSlides.Length; i++)
        {
            var slide = HeroSlides[i];
            // A fresh copy for this pass. Unlike the dot loop further down, no event lambda here
            // captures it.
            var index = i;
            var isActive = index == activeSlide;

            __builder.OpenElement(19, "div");
            // When the slide is inactive, the null concatenates as an empty string, which leaves
            // the class "hero-slide " with a trailing space. The styling can then tell the visible
            // slide apart only by the is-active class.
            __builder.AddAttribute(20, "class", "hero-slide " + ((isActive
                ? "is-active"
                : null)));
            // The background image comes straight from the static slide data. This string is
            // concatenated raw into the style value rather than added as encoded content.
            __builder.AddAttribute(21, "style", "background-image: url('" + (slide.ImageUrl) + "')");
            __builder.AddAttribute(22, "role", "group");
            __builder.AddAttribute(23, "aria-roledescription", "slide");
            // A one-based position for screen readers. For example, index 0 of three slides reads
            // "1 of 3".
            __builder.AddAttribute(24, "aria-label", $"{index + 1} of {HeroSlides.Length}");
            __builder.AddAttribute(25, "aria-hidden", !isActive);
            __builder.AddAttribute(26, "b-f9xy3c7nxy");
            // Markup content is inserted as raw HTML, while text passed to AddContent, such as the
            // slide fields below, is HTML-encoded. Markup strings therefore carry their own
            // escaping, such as the &amp; in the value band.
            __builder.AddMarkupContent(27, "<div class=\"hero-overlay\" aria-hidden=\"true\" b-f9xy3c7nxy></div>\n                ");
            __builder.OpenElement(28, "div");
            __builder.AddAttribute(29, "class", "hero-content");
            __builder.AddAttribute(30, "b-f9xy3c7nxy");
            __builder.OpenElement(31, "p");
            __builder.AddAttribute(32, "class", "hero-kicker");
            __builder.AddAttribute(33, "b-f9xy3c7nxy");
            __builder.AddContent(34, slide.Kicker);
            __builder.CloseElement();
            __builder.AddMarkupContent(35, "\n                    ");
            __builder.AddMarkupContent(36, "<p class=\"hero-brand\" b-f9xy3c7nxy>BelbeTros365</p>\n                    ");
            __builder.OpenElement(37, "h1");
            __builder.AddAttribute(38, "b-f9xy3c7nxy");
            __builder.AddContent(39, slide.Headline);
            __builder.CloseElement();
            __builder.AddMarkupContent(40, "\n                    ");
            __builder.OpenElement(41, "p");
            __builder.AddAttribute(42, "class", "hero-lead");
            __builder.AddAttribute(43, "b-f9xy3c7nxy");
            __builder.AddContent(44, slide.Lead);
            __builder.CloseElement();
            __builder.AddMarkupContent(45, "\n                    ");
            __builder.OpenElement(46, "div");
            __builder.AddAttribute(47, "class", "hero-actions");
            __builder.AddAttribute(48, "b-f9xy3c7nxy");
            // Each slide has two NavLinks whose href and caption come from the slide record. The
            // arrow icon is appended as raw markup after the encoded primary label.
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(49);
            __builder.AddComponentParameter(50, "class", "primary-action");
            __builder.AddComponentParameter(51, "href", slide.PrimaryHref);
            __builder.AddAttribute(52, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(53, slide.PrimaryLabel);
                __builder2.AddMarkupContent(54, " <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-f9xy3c7nxy></i>");
            }
            ));
            __builder.CloseComponent();
            __builder.AddMarkupContent(55, "\n                        ");
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(56);
            __builder.AddComponentParameter(57, "class", "secondary-action");
            __builder.AddComponentParameter(58, "href", slide.SecondaryHref);
            __builder.AddAttribute(59, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.AddContent(60, slide.SecondaryLabel);
            }
            ));
            __builder.CloseComponent();
            __builder.CloseElement();
            __builder.CloseElement();
            __builder.CloseElement();
        }
        // The previous and next arrows sit outside the slide loop, so there is one pair for all
        // slides.
        __builder.OpenElement(61, "button");
        __builder.AddAttribute(62, "type", "button");
        __builder.AddAttribute(63, "class", "hero-nav hero-nav-prev");
        // Creating the callback with this as the receiver makes the renderer re-render this
        // component after PreviousSlide returns. That is why the slide handlers change activeSlide
        // without calling StateHasChanged themselves.
        __builder.AddAttribute(64, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                       PreviousSlide
        ));
        __builder.AddAttribute(65, "aria-label", "Previous slide");
        __builder.AddAttribute(66, "b-f9xy3c7nxy");
        __builder.AddMarkupContent(67, "<i class=\"bi bi-chevron-left\" aria-hidden=\"true\" b-f9xy3c7nxy></i>");
        __builder.CloseElement();
        __builder.AddMarkupContent(68, "\n        ");
        __builder.OpenElement(69, "button");
        __builder.AddAttribute(70, "type", "button");
        __builder.AddAttribute(71, "class", "hero-nav hero-nav-next");
        __builder.AddAttribute(72, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                       NextSlide
        ));
        __builder.AddAttribute(73, "aria-label", "Next slide");
        __builder.AddAttribute(74, "b-f9xy3c7nxy");
        __builder.AddMarkupContent(75, "<i class=\"bi bi-chevron-right\" aria-hidden=\"true\" b-f9xy3c7nxy></i>");
        __builder.CloseElement();
        __builder.AddMarkupContent(76, "\n\n        ");
        __builder.OpenElement(77, "div");
        __builder.AddAttribute(78, "class", "hero-dots");
        __builder.AddAttribute(79, "role", "tablist");
        __builder.AddAttribute(80, "aria-label", "Slide controls");
        __builder.AddAttribute(81, "b-f9xy3c7nxy");
        // Builds one dot button per slide, in the same order as the slides.
        for (var index = 0; index < HeroSlides.Length; index++)
        {
            // Copies the loop counter before the lambda captures it. A for loop has one counter
            // shared by every pass. Capturing index itself would make every dot call GoToSlide(3)
            // once the loop ended with three slides, which is past the last valid index.
            var i = index;

            __builder.OpenElement(82, "button");
            __builder.AddAttribute(83, "type", "button");
            // A null attribute value is left out of the output, so only the active dot gets a
            // class at all.
            __builder.AddAttribute(84, "class", (i == activeSlide ? "is-active" : null));
            __builder.AddAttribute(85, "role", "tab");
            __builder.AddAttribute(86, "aria-selected", i == activeSlide);
            __builder.AddAttribute(87, "aria-label", $"Show slide {i + 1}");
            __builder.AddAttribute(88, "onclick", Microsoft.AspNetCore.Components.EventCallback.Factory.Create<Microsoft.AspNetCore.Components.Web.MouseEventArgs>(this, 
                                () => GoToSlide(i)
            ));
            __builder.AddAttribute(89, "b-f9xy3c7nxy");
            __builder.CloseElement();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(90, "\n\n    ");
        __builder.OpenElement(91, "section");
        __builder.AddAttribute(92, "class", "proof-strip");
        __builder.AddAttribute(93, "aria-label", "Key facts for administrators");
        __builder.AddAttribute(94, "b-f9xy3c7nxy");
        __builder.OpenElement(95, "div");
        __builder.AddAttribute(96, "class", "landing-wrap proof-inner");
        __builder.AddAttribute(97, "b-f9xy3c7nxy");
        __builder.OpenElement(98, "ul");
        __builder.AddAttribute(99, "b-f9xy3c7nxy");
        __builder.AddMarkupContent(100, "<li b-f9xy3c7nxy><i class=\"bi bi-hdd-network\" aria-hidden=\"true\" b-f9xy3c7nxy></i> Student data hosted in Pakistan</li>\n                ");
        __builder.AddMarkupContent(101, "<li b-f9xy3c7nxy><i class=\"bi bi-calendar-check\" aria-hidden=\"true\" b-f9xy3c7nxy></i> 14-day trial with demonstration data</li>\n                ");
        // This fact item mixes markup and text because the module count is computed rather than
        // fixed. The other items in the list are plain markup.
        __builder.OpenElement(102, "li");
        __builder.AddAttribute(103, "b-f9xy3c7nxy");
        __builder.AddMarkupContent(104, "<i class=\"bi bi-diagram-3\" aria-hidden=\"true\" b-f9xy3c7nxy></i> ");
        // Reads the count from the catalog at render time and writes it as text. The number shown
        // therefore follows the catalog's current size.
        __builder.AddContent(105, 
                                                            ProductDocumentationCatalog.PremiumPackageModules.Count
        );
        __builder.AddContent(106, " Premium modules");
        __builder.CloseElement();
        __builder.AddMarkupContent(107, "\n                ");
        __builder.AddMarkupContent(108, "<li b-f9xy3c7nxy><i class=\"bi bi-hourglass-split\" aria-hidden=\"true\" b-f9xy3c7nxy></i> Typical go-live in 4–8 weeks</li>");
        __builder.CloseElement();
        __builder.AddMarkupContent(109, "\n            ");
        // A second set of navigation links under the fact strip. Its targets duplicate links used
        // in the hero and FAQ sections.
        __builder.OpenElement(110, "nav");
        __builder.AddAttribute(111, "aria-label", "Hero shortcuts");
        __builder.AddAttribute(112, "b-f9xy3c7nxy");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(113);
        __builder.AddComponentParameter(114, "href", "/school-management-software");
        __builder.AddAttribute(115, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddMarkupContent(116, "Solution tour <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-f9xy3c7nxy></i>");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(117, "\n                ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(118);
        __builder.AddComponentParameter(119, "href", "/sis-systems-for-schools");
        __builder.AddAttribute(120, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddMarkupContent(121, "SIS systems for schools <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-f9xy3c7nxy></i>");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(122, "\n                ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(123);
        __builder.AddComponentParameter(124, "href", "/guide");
        __builder.AddAttribute(125, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddMarkupContent(126, "User Guide <i class=\"bi bi-arrow-right\" aria-hidden=\"true\" b-f9xy3c7nxy></i>");
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(127, "\n\n    ");
        // Each of the following static sections is one raw markup string, added as-is with no
        // encoding. Any edit to this text must keep the tags balanced, escape characters like & by
        // hand, and keep the bare scope attribute on every element.
        __builder.AddMarkupContent(128, "<section class=\"value-band\" b-f9xy3c7nxy><div class=\"landing-wrap\" b-f9xy3c7nxy><div class=\"value-grid\" b-f9xy3c7nxy><article b-f9xy3c7nxy><i class=\"bi bi-cloud-check\" aria-hidden=\"true\" b-f9xy3c7nxy></i>\n                    <h3 b-f9xy3c7nxy>Cloud based</h3>\n                    <p b-f9xy3c7nxy>Access admissions, attendance, fees, and exams from any browser — no campus-only install.</p></article>\n                <article b-f9xy3c7nxy><i class=\"bi bi-shield-lock\" aria-hidden=\"true\" b-f9xy3c7nxy></i>\n                    <h3 b-f9xy3c7nxy>Secure &amp; role-aware</h3>\n                    <p b-f9xy3c7nxy>Teachers, finance, and parents each see only what their role needs.</p></article>\n                <article b-f9xy3c7nxy><i class=\"bi bi-phone\" aria-hidden=\"true\" b-f9xy3c7nxy></i>\n                    <h3 b-f9xy3c7nxy>Mobile ready</h3>\n                    <p b-f9xy3c7nxy>Mark attendance between classes and let parents check fees and results on a phone.</p></article>\n                <article b-f9xy3c7nxy><i class=\"bi bi-lightning-charge\" aria-hidden=\"true\" b-f9xy3c7nxy></i>\n                    <h3 b-f9xy3c7nxy>Connected modules</h3>\n                    <p b-f9xy3c7nxy>One student record updates attendance, the fee ledger, exams, and the parent portal.</p></article></div></div></section>\n\n    ");
        __builder.AddMarkupContent(129, "<section class=\"article-band\" b-f9xy3c7nxy><div class=\"landing-wrap\" b-f9xy3c7nxy><div class=\"section-intro\" b-f9xy3c7nxy><span b-f9xy3c7nxy>Why schools look for an SIS</span>\n                <h2 b-f9xy3c7nxy>Disconnected tools create more work, not less</h2>\n                <p b-f9xy3c7nxy>Your finance officer is entering the same student's name into a third spreadsheet this week. A class teacher updates a paper register, then retypes it into Excel. A parent rings the front desk because nobody told them their child missed three consecutive classes. These are not edge cases. They are the daily cost of data living in separate places with no way to talk to each other.</p></div>\n            <div class=\"split-copy\" b-f9xy3c7nxy><article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>What a student information system actually does</h3>\n                    <p b-f9xy3c7nxy>An SIS is a single source of truth for every piece of data a school generates about students, staff, and operations. It is not a digitised filing cabinet. Well-designed SIS systems for schools admit a student once, then attendance, fees, timetable, exams, and the parent portal update from that entry with no manual re-entry and no end-of-term reconciliation.</p>\n                    <p b-f9xy3c7nxy>A database answers “is this stored somewhere?” A connected system answers “when this changes, does everything that depends on it update?” Those two questions produce very different outcomes for your staff.</p></article>\n                <article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>The fragmentation tax</h3>\n                    <p b-f9xy3c7nxy>Picture a school using three separate tools for admissions, attendance, and fees. Every enrolment creates three records. A mid-term transfer has to be remembered in all three. A fee audit then fails to match the admissions list, and accounts spends days reconciling. The cost is not only lost hours. It is errors that surface at the worst possible moments.</p></article></div></div></section>\n\n    ");
        __builder.AddMarkupContent(130, "<section class=\"checklist-band\" b-f9xy3c7nxy><div class=\"landing-wrap\" b-f9xy3c7nxy><div class=\"section-intro\" b-f9xy3c7nxy><span b-f9xy3c7nxy>Administrator checklist</span>\n                <h2 b-f9xy3c7nxy>Six tests before you choose a vendor</h2>\n                <p b-f9xy3c7nxy>A polished demo can make any platform look capable. Score SIS systems for schools against these six checks from the article, then press on connected workflows, mobile parent access, and where the data is hosted.</p></div>\n            <ol class=\"vendor-checklist\" b-f9xy3c7nxy><li b-f9xy3c7nxy><strong b-f9xy3c7nxy>Meets school needs</strong> Admissions, student records, attendance, fees, exams, payroll, and parent communication must live in one product, not six logins.</li>\n                <li b-f9xy3c7nxy><strong b-f9xy3c7nxy>Easy to use</strong> Role-aware screens so a teacher sees the register, finance sees exceptions, and a parent sees only their child.</li>\n                <li b-f9xy3c7nxy><strong b-f9xy3c7nxy>Scalable</strong> Multiple fee structures, year groups, and campuses without another spreadsheet appearing next year.</li>\n                <li b-f9xy3c7nxy><strong b-f9xy3c7nxy>Secure</strong> Least-privilege access, audit logs, and a written answer to where student data is stored.</li>\n                <li b-f9xy3c7nxy><strong b-f9xy3c7nxy>Good support</strong> Implementation that includes data cleaning, staff training, and a parallel run, not a login dumped on IT.</li>\n                <li b-f9xy3c7nxy><strong b-f9xy3c7nxy>Great value</strong> Administrative load drops after go-live because modules serve each other instead of accumulating extra tools.</li></ol></div></section>\n\n    ");
        __builder.AddMarkupContent(131, "<section class=\"modules-band\" b-f9xy3c7nxy><div class=\"landing-wrap\" b-f9xy3c7nxy><div class=\"section-intro\" b-f9xy3c7nxy><span b-f9xy3c7nxy>Six module categories</span>\n                <h2 b-f9xy3c7nxy>Every serious school SIS has to cover these areas</h2>\n                <p b-f9xy3c7nxy>When evaluating student management software, skipping any of these creates a gap your staff will fill with yet another spreadsheet.</p></div>\n            <div class=\"module-cats\" b-f9xy3c7nxy><article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>Admissions, records, and attendance</h3>\n                    <p b-f9xy3c7nxy>Centralised profiles with guardian contacts, documents, and enrolment history. Longitudinal student records so academic history is not hunted across yearly files. Attendance beyond a tick: period marking, absence categories, trends, and parent alerts when absences cross a threshold.</p></article>\n                <article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>Finance, fees, exams, and payroll</h3>\n                    <p b-f9xy3c7nxy>A fee balance should be visible alongside an exam result. Payroll should pull the same staff records that appear in the timetable. Confirm multiple fee structures, payment tracking, challan generation, and local payment methods before you sign. Exams need grade entry, report cards, and transcripts.</p></article>\n                <article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>Parent communication and portals</h3>\n                    <p b-f9xy3c7nxy>A parent portal is not a luxury add-on. Families need attendance, fee status, results, and notices on a phone. In 2026, expecting them to call the front desk for a fee balance is no longer acceptable. Missing this feature shifts the entire communication burden onto admin staff.</p></article></div></div></section>\n\n    ");
        __builder.AddMarkupContent(132, "<section class=\"practice-band\" b-f9xy3c7nxy><div class=\"landing-wrap\" b-f9xy3c7nxy><div class=\"section-intro\" b-f9xy3c7nxy><span b-f9xy3c7nxy>How BelbeTros365 puts this into practice</span>\n                <h2 b-f9xy3c7nxy>One admission. Every module connected.</h2>\n                <p b-f9xy3c7nxy>When a student is admitted, the record should be live across attendance, the fee ledger, the timetable, exams, and the parent portal. BelbeTros365 is designed so office staff are not re-entering names during enrolment season.</p></div>\n            <div class=\"executive-grid\" b-f9xy3c7nxy><article b-f9xy3c7nxy><i class=\"bi bi-diagram-3\" b-f9xy3c7nxy></i><h3 b-f9xy3c7nxy>Connected workflows</h3><p b-f9xy3c7nxy>A student admitted today becomes part of attendance, fees, classes, exams, communication, and reporting without duplicate setup.</p></article>\n                <article b-f9xy3c7nxy><i class=\"bi bi-shield-lock\" b-f9xy3c7nxy></i><h3 b-f9xy3c7nxy>Role-aware access</h3><p b-f9xy3c7nxy>The finance officer sees balances and exceptions. The teacher sees the register. The parent sees only their child. Nobody navigates menus built for someone else's job.</p></article>\n                <article b-f9xy3c7nxy><i class=\"bi bi-activity\" b-f9xy3c7nxy></i><h3 b-f9xy3c7nxy>Actionable dashboards</h3><p b-f9xy3c7nxy>Leadership sees overdue collections, incomplete attendance, and waiting approvals in one view, not raw totals that still need a report.</p></article>\n                <article b-f9xy3c7nxy><i class=\"bi bi-phone\" b-f9xy3c7nxy></i><h3 b-f9xy3c7nxy>Mobile-first convenience</h3><p b-f9xy3c7nxy>Staff and parents in Pakistan use phones. Teachers mark attendance between classes. Parents check a result or a fee instalment in a few taps.</p></article></div></div></section>\n\n    ");
        // The two device images give explicit width and height values. These should match the real
        // pixel size of each image if the image files change.
        __builder.AddMarkupContent(133, "<section class=\"interface-band\" b-f9xy3c7nxy><div class=\"landing-wrap\" b-f9xy3c7nxy><div class=\"section-intro\" b-f9xy3c7nxy><span b-f9xy3c7nxy>Live product interface</span><h2 b-f9xy3c7nxy>The same SIS, composed for every screen</h2><p b-f9xy3c7nxy>Dense operational views stay efficient on desktop. Priority actions and readable records adapt to mobile so adoption is not limited to the front office PC.</p></div>\n            <div class=\"device-stage\" b-f9xy3c7nxy><div class=\"device-glow\" aria-hidden=\"true\" b-f9xy3c7nxy></div>\n                <figure class=\"laptop-device\" b-f9xy3c7nxy><div class=\"laptop-lid\" b-f9xy3c7nxy><div class=\"screen-bar\" b-f9xy3c7nxy><i b-f9xy3c7nxy></i><i b-f9xy3c7nxy></i><i b-f9xy3c7nxy></i><span b-f9xy3c7nxy>BelbeTros365 desktop</span></div>\n                        <div class=\"laptop-screen\" b-f9xy3c7nxy><img src=\"/product-media/landing-page.png?v=20260819-hero\" width=\"1873\" height=\"873\" decoding=\"async\" alt=\"BelbeTros365 school management dashboard on desktop\" b-f9xy3c7nxy></div></div>\n                    <div class=\"laptop-base\" b-f9xy3c7nxy><span b-f9xy3c7nxy></span></div></figure>\n                <figure class=\"phone-device\" b-f9xy3c7nxy><div class=\"phone-shell\" b-f9xy3c7nxy><div class=\"phone-speaker\" b-f9xy3c7nxy></div>\n                        <div class=\"phone-screen\" b-f9xy3c7nxy><img src=\"/product-media/management-dashboard-mobile.png?v=20260819-devices\" width=\"390\" height=\"844\" decoding=\"async\" alt=\"BelbeTros365 school management dashboard on mobile\" b-f9xy3c7nxy></div>\n                        <div class=\"phone-home\" b-f9xy3c7nxy></div></div>\n                    <figcaption b-f9xy3c7nxy>Mobile workspace</figcaption></figure></div></div></section>\n\n    ");
        __builder.AddMarkupContent(134, "<section class=\"vendor-band\" b-f9xy3c7nxy><div class=\"landing-wrap\" b-f9xy3c7nxy><div class=\"section-intro\" b-f9xy3c7nxy><span b-f9xy3c7nxy>Questions vendors are not expecting</span>\n                <h2 b-f9xy3c7nxy>Press on workflows, data ownership, and hosting</h2>\n                <p b-f9xy3c7nxy>Ask these before you sign. They reveal how the system behaves under the conditions your school operates in every day.</p></div>\n            <ul class=\"vendor-questions\" b-f9xy3c7nxy><li b-f9xy3c7nxy>Can a student record entered at admissions flow automatically to attendance, fees, and exams without manual re-entry?</li>\n                <li b-f9xy3c7nxy>Does the SIS software for schools support multiple fee structures for different year groups?</li>\n                <li b-f9xy3c7nxy>Can parents open the portal from a mobile browser without downloading a separate application?</li>\n                <li b-f9xy3c7nxy>Do role-specific views prevent teachers from seeing payroll and accountants from accessing exam entries?</li>\n                <li b-f9xy3c7nxy>Can you extract complete data in a usable format if you ever switch providers?</li>\n                <li b-f9xy3c7nxy>Where is student, parent, and staff data stored, and is that answer in writing?</li></ul>\n            <p class=\"vendor-note\" b-f9xy3c7nxy>Under Pakistan’s draft Personal Data Protection Bill, critical personal data must be processed on servers located within Pakistan. Require access controls, audit logs, and a written data-processing agreement. Establish a parent privacy notice that explains what is collected, how it is used, and who can access it.</p></div></section>\n\n    ");
        __builder.AddMarkupContent(135, "<section class=\"rollout-band\" b-f9xy3c7nxy><div class=\"landing-wrap\" b-f9xy3c7nxy><div class=\"section-intro\" b-f9xy3c7nxy><span b-f9xy3c7nxy>What rollout actually looks like</span>\n                <h2 b-f9xy3c7nxy>Implementation is a managed project, not a login</h2>\n                <p b-f9xy3c7nxy>Administrators often stall at procurement because they are unsure what implementation involves. The heaviest lift is almost never the software itself. It is data cleaning.</p></div>\n            <div class=\"rollout-grid\" b-f9xy3c7nxy><article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>Typical timeline</h3>\n                    <p b-f9xy3c7nxy>Phases: data audit and cleansing, configuration, test migration, staff training, parallel run, then go-live. A single-campus school with a straightforward setup can expect 4 to 8 weeks. A medium institution with payroll and years of history should plan 8 to 16 weeks. Schools that underestimate data cleaning arrive at go-live with errors already baked in.</p></article>\n                <article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>Mistakes that derail migrations</h3>\n                    <p b-f9xy3c7nxy>Going live without a test migration. Training only IT while teachers, registrars, and accounts are left to guess. Cutting off the old process before confidence exists. Keep the legacy system during a short parallel run. Involve department leads in data validation. The people closest to the data spot errors an IT review will miss.</p></article></div></div></section>\n\n    ");
        // Unlike the static sections around it, this section is built element by element because
        // the module grid inside it is data-driven.
        __builder.OpenElement(136, "section");
        __builder.AddAttribute(137, "class", "solution-band");
        __builder.AddAttribute(138, "b-f9xy3c7nxy");
        __builder.OpenElement(139, "div");
        __builder.AddAttribute(140, "class", "landing-wrap");
        __builder.AddAttribute(141, "b-f9xy3c7nxy");
        // The intro is fixed markup, while the grid after it is filled from the catalog.
        __builder.AddMarkupContent(142, "<div class=\"section-intro\" b-f9xy3c7nxy><span b-f9xy3c7nxy>Solution map</span><h2 b-f9xy3c7nxy>21 school management modules in one student information system</h2><p b-f9xy3c7nxy>All Premium package modules are listed below. BelbeTros365 is built for SIS systems for schools that need admissions, attendance, exams, fees, and parent communication in one product. Open any module for workflow tutorials.</p></div>\n            ");
        __builder.OpenElement(143, "div");
        __builder.AddAttribute(144, "class", "solution-grid");
        __builder.AddAttribute(145, "b-f9xy3c7nxy");
        // Renders one link tile per module in catalog order. If the catalog is empty, the grid div
        // is left with no children. Each tile links to the module's TourPath. The module's Icon is
        // appended after "bi " to form the icon's class, and Category, Title and Summary are
        // written as encoded text.
        foreach (var module in ProductDocumentationCatalog.PremiumPackageModules)
        {
            __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(146);
            __builder.AddComponentParameter(147, "class", "solution-item");
            __builder.AddComponentParameter(148, "href", module.TourPath);
            __builder.AddAttribute(149, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
            {
                __builder2.OpenElement(150, "span");
                __builder2.AddAttribute(151, "class", "solution-icon");
                __builder2.AddAttribute(152, "b-f9xy3c7nxy");
                __builder2.OpenElement(153, "i");
                // Concatenation means the icon class is whatever Icon holds. An empty Icon leaves
                // just "bi ".
                __builder2.AddAttribute(154, "class", "bi " + (module.Icon));
                __builder2.AddAttribute(155, "b-f9xy3c7nxy");
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(156, "\n                        ");
                __builder2.OpenElement(157, "span");
                __builder2.AddAttribute(158, "b-f9xy3c7nxy");
                __builder2.OpenElement(159, "small");
                __builder2.AddAttribute(160, "b-f9xy3c7nxy");
                __builder2.AddContent(161, module.Category);
                __builder2.CloseElement();
                __builder2.OpenElement(162, "strong");
                __builder2.AddAttribute(163, "b-f9xy3c7nxy");
                __builder2.AddContent(164, module.Title);
                __builder2.CloseElement();
                __builder2.OpenElement(165, "em");
                __builder2.AddAttribute(166, "b-f9xy3c7nxy");
                __builder2.AddContent(167, module.Summary);
                __builder2.CloseElement();
                __builder2.CloseElement();
                __builder2.AddMarkupContent(168, "\n                        <i class=\"bi bi-arrow-up-right\" b-f9xy3c7nxy></i>");
            }
            ));
            __builder.CloseComponent();
        }
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(169, "\n\n    ");
        __builder.OpenElement(170, "section");
        __builder.AddAttribute(171, "class", "faq-band");
        // Names the section by the id on the heading inside it. The id "landing-faq" below must
        // stay identical for this label to resolve.
        __builder.AddAttribute(172, "aria-labelledby", "landing-faq");
        __builder.AddAttribute(173, "b-f9xy3c7nxy");
        __builder.OpenElement(174, "div");
        __builder.AddAttribute(175, "class", "landing-wrap");
        __builder.AddAttribute(176, "b-f9xy3c7nxy");
        __builder.OpenElement(177, "div");
        __builder.AddAttribute(178, "class", "section-intro");
        __builder.AddAttribute(179, "b-f9xy3c7nxy");
        __builder.AddMarkupContent(180, "<span b-f9xy3c7nxy>School SIS questions</span>\n                ");
        __builder.AddMarkupContent(181, "<h2 id=\"landing-faq\" b-f9xy3c7nxy>How to choose SIS systems for schools</h2>\n                ");
        __builder.OpenElement(182, "p");
        __builder.AddAttribute(183, "b-f9xy3c7nxy");
        // This paragraph is assembled from encoded text runs and two inline NavLinks. The spaces
        // and commas that join them sit at the edges of the text strings, so edits must keep those
        // boundaries.
        __builder.AddContent(184, "Use this checklist, walk the ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(185);
        __builder.AddComponentParameter(186, "href", "/school-management-software");
        __builder.AddAttribute(187, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(188, "solution tour");
        }
        ));
        __builder.CloseComponent();
        __builder.AddContent(189, ", or read the dedicated ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(190);
        __builder.AddComponentParameter(191, "href", "/sis-systems-for-schools");
        __builder.AddAttribute(192, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(193, "SIS systems for schools");
        }
        ));
        __builder.CloseComponent();
        __builder.AddContent(194, " page. Then trial the workflows with demonstration data before you subscribe.");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(195, "\n            ");
        // The FAQ answers are fixed markup. The module and trial figures written in them are
        // literal text and are not read from the catalog.
        __builder.AddMarkupContent(196, "<div class=\"faq-grid\" b-f9xy3c7nxy><article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>What are SIS systems for schools?</h3>\n                    <p b-f9xy3c7nxy>SIS means student information system. SIS systems for schools keep one learner record for admissions, attendance, exams, fees, payroll, and parent communication so staff are not maintaining parallel spreadsheets.</p></article>\n                <article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>How is BelbeTros365 different from a database?</h3>\n                    <p b-f9xy3c7nxy>Storing data is not connecting data. BelbeTros365 is built so an admission updates attendance, fees, timetable, exams, and the parent portal from one entry.</p></article>\n                <article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>How long does implementation take?</h3>\n                    <p b-f9xy3c7nxy>Plan 4 to 8 weeks for a straightforward single campus, or 8 to 16 weeks where payroll and historical data need cleaning. Data cleansing is usually longer than software configuration.</p></article>\n                <article b-f9xy3c7nxy><h3 b-f9xy3c7nxy>Can we try before we buy?</h3>\n                    <p b-f9xy3c7nxy>Yes. Start a 14-day trial and walk the Trial Journey through the 22 Premium modules. Compare Core, Standard, and Premium pricing when the package is clear, or book a 30-minute demonstration.</p></article></div>");
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.AddMarkupContent(197, "\n\n    ");
        // A closing band of three call-to-action links. Their targets are the same contact, trial
        // and pricing routes used by the hero slides.
        __builder.OpenElement(198, "section");
        __builder.AddAttribute(199, "class", "closing-band");
        __builder.AddAttribute(200, "b-f9xy3c7nxy");
        __builder.OpenElement(201, "div");
        __builder.AddAttribute(202, "class", "landing-wrap closing-inner");
        __builder.AddAttribute(203, "b-f9xy3c7nxy");
        __builder.AddMarkupContent(204, "<span b-f9xy3c7nxy>Choosing well means connecting everything</span>\n            ");
        __builder.AddMarkupContent(205, "<h2 b-f9xy3c7nxy>Replace disconnected tools with one SIS where every module is genuinely connected.</h2>\n            ");
        __builder.OpenElement(206, "div");
        __builder.AddAttribute(207, "b-f9xy3c7nxy");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(208);
        __builder.AddComponentParameter(209, "href", "/contact-us");
        __builder.AddAttribute(210, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddMarkupContent(211, "Book a free demo <i class=\"bi bi-arrow-right\" b-f9xy3c7nxy></i>");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(212, "\n                ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(213);
        __builder.AddComponentParameter(214, "href", "/trial-implementer");
        __builder.AddAttribute(215, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(216, "Start Trial Journey");
        }
        ));
        __builder.CloseComponent();
        __builder.AddMarkupContent(217, "\n                ");
        __builder.OpenComponent<Microsoft.AspNetCore.Components.Routing.NavLink>(218);
        __builder.AddComponentParameter(219, "href", "/pricing");
        __builder.AddAttribute(220, "ChildContent", (Microsoft.AspNetCore.Components.RenderFragment)((__builder2) =>
        {
            __builder2.AddContent(221, "Compare pricing");
        }
        ));
        __builder.CloseComponent();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
        __builder.CloseElement();
    }

    /// <summary>
    /// Starts auto-rotation as soon as the component initialises. From then on, a slide change
    /// happens every 6.5 seconds until the loop is cancelled.
    /// </summary>
    protected override void OnInitialized()
        => StartCarousel();

    /// <summary>
    /// Restarts the auto-advance timer from zero. It cancels the old token first so the previous
    /// loop exits at its pending delay, then disposes that source and creates a new one. The new
    /// loop is started without awaiting it: the discard lets the method return at once while the
    /// loop keeps running on its own.
    /// </summary>
    private void StartCarousel()
    {
        // Cancelling before disposing matters. Disposing alone would not wake the old loop, which
        // would then keep advancing slides alongside the new one.
        carouselCts?.Cancel();
        carouselCts?.Dispose();
        carouselCts = new CancellationTokenSource();
        _ = RunCarouselAsync(carouselCts.Token);
    }

    /// <summary>
    /// Loops until the token is cancelled: it waits, advances activeSlide and asks for a re-render.
    /// Cancellation during the wait surfaces as TaskCanceledException from Task.Delay and ends the
    /// loop in the catch below. The check at the top of the loop stops it if cancellation lands
    /// between steps.
    /// </summary>
    private async Task RunCarouselAsync(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                // The delay is 6.5 seconds. Passing the token lets a restart or disposal end this
                // wait immediately instead of after the full interval.
                await Task.Delay(6500, token);
                // Wraps back to the first slide. For example, with three slides, activeSlide 2
                // becomes (2 + 1) % 3 = 0.
                activeSlide = (activeSlide + 1) % HeroSlides.Length;
                // The code after the delay is not an event handler, so nothing re-renders
                // automatically. InvokeAsync runs StateHasChanged through the component's
                // dispatcher, which is required when the continuation is not already on the
                // renderer's context.
                await InvokeAsync(StateHasChanged);
            }
        }
        catch (TaskCanceledException)
        {
            // Component disposed or carousel restarted.
        }
    }

    /// <summary>
    /// Moves one slide forward with the same wrap as the timer. It then restarts the timer so the
    /// next automatic advance comes a full interval after the click, not partway through the old
    /// one.
    /// </summary>
    private void NextSlide()
    {
        activeSlide = (activeSlide + 1) % HeroSlides.Length;
        StartCarousel();
    }

    /// <summary>
    /// Steps back one slide and restarts the timer, like NextSlide.
    /// </summary>
    private void PreviousSlide()
    {
        // Adding Length keeps the left operand non-negative. The C# % operator keeps the sign of
        // the dividend, so (0 - 1) % 3 would give -1, while (0 - 1 + 3) % 3 gives 2, the last
        // slide.
        activeSlide = (activeSlide - 1 + HeroSlides.Length) % HeroSlides.Length;
        StartCarousel();
    }

    /// <summary>
    /// Jumps directly to the given slide and restarts the timer. The index is not range-checked
    /// here; the dot buttons only pass values from 0 to HeroSlides.Length - 1.
    /// </summary>
    private void GoToSlide(int index)
    {
        activeSlide = index;
        StartCarousel();
    }

    /// <summary>
    /// Cancels the running loop so it exits at its delay instead of advancing and re-rendering a
    /// component that is gone, then releases the token source. If OnInitialized never ran, the
    /// field is null and both calls are skipped.
    /// </summary>
    public void Dispose()
    {
        carouselCts?.Cancel();
        carouselCts?.Dispose();
    }
}
