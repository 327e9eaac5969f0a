/*
 * Renders a long block of public explanatory text about the school management product, placed
 * under a public page and chosen either by the string Mode or by which catalog objects the parent
 * passes in. BuildRenderTree checks five fixed Mode values first. Each of these has hard-coded
 * copy. Otherwise it falls through to a journey walkthrough, a single workflow, a module overview,
 * or finally the full tour. The journey, workflow, module and tour branches build their text from
 * ProductJourney, ProductModule and ProductWorkflow data and from ProductDocumentationCatalog
 * lookups. Every branch opens its own render-tree region, wraps its content in the shared section
 * from OpenSection, and builds navigation through AddLink.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using BelbeTro.Web.Client.Pages;

namespace BelbeTro.Web.Client.Components;

/// <summary>
/// Has no state of its own beyond its parameters, and every helper is static, so each render
/// depends only on the current values of Mode, Journey, Module and Workflow.
/// </summary>
public class PublicLongform : ComponentBase
{
    /// <summary>
    /// When set, and no fixed Mode matched and Journey is null, this selects the module page, or
    /// the workflow page if Workflow is also set.
    /// </summary>
    [Parameter] public ProductModule? Module { get; set; }
    /// <summary>
    /// Used only together with Module. A Workflow supplied without a Module is ignored and the tour
    /// renders instead.
    /// </summary>
    [Parameter] public ProductWorkflow? Workflow { get; set; }
    /// <summary>
    /// Takes priority over Module and Workflow, but not over a matching fixed Mode value.
    /// </summary>
    [Parameter] public ProductJourney? Journey { get; set; }
    /// <summary>
    /// Only "contact", "pricing", "login", "trial" and "sis" are tested, with case-sensitive
    /// ordinal comparison. The default "tour", or any other value such as "Pricing", falls through
    /// to the catalog-driven branches.
    /// </summary>
    [Parameter] public string Mode { get; set; } = "tour";

    /// <summary>
    /// Turns a role list into inline prose. For example, ["Principals", "Teachers"] becomes
    /// "Principals, Teachers", and an empty list becomes the generic phrase so that sentences never
    /// contain a blank.
    /// </summary>
    private static string RoleList(IReadOnlyList<string> roles) => roles.Count == 0 ? "school staff" : string.Join(", ", roles);

    /// <summary>
    /// The checks run in a fixed priority order and each branch returns after rendering, so exactly
    /// one section is emitted per render. Moving the Journey check above the Mode checks would, for
    /// example, let a journey page override the pricing copy.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        if (Mode == "contact")
        {
            RenderContact(builder);
            return;
        }
        if (Mode == "pricing")
        {
            RenderPricing(builder);
            return;
        }
        if (Mode == "login")
        {
            RenderLogin(builder);
            return;
        }
        if (Mode == "trial")
        {
            RenderTrial(builder);
            return;
        }
        if (Mode == "sis")
        {
            RenderSis(builder);
            return;
        }
        // Journey wins even if Module and Workflow are also set, because it is tested first.
        if (Journey is not null)
        {
            RenderJourney(builder, Journey);
            return;
        }
        // Both must be present. Checking Module alone first would make the workflow page
        // unreachable.
        if (Module is not null && Workflow is not null)
        {
            RenderWorkflow(builder, Module, Workflow);
            return;
        }
        if (Module is not null)
        {
            RenderModule(builder, Module);
            return;
        }
        // Reached when Mode is not one of the fixed values and no catalog objects were supplied,
        // or when only Workflow was supplied.
        RenderTour(builder);
    }

    /// <summary>
    /// Opens the section element and leaves it open. Every caller must emit the matching
    /// CloseElement before closing its region. It uses sequence numbers 0 to 2, which is why every
    /// caller's own content starts at 3. The aria-labelledby value points at the id that each
    /// branch gives to its h2 heading.
    /// </summary>
    private static void OpenSection(RenderTreeBuilder builder)
    {
        builder.OpenElement(0, "section");
        builder.AddAttribute(1, "class", "public-longform");
        builder.AddAttribute(2, "aria-labelledby", "longform-title");
    }

    /// <summary>
    /// Emits one NavLink inside its own region, so the inner sequence numbers 0 to 2 do not clash
    /// with the caller's numbers. The caller only has to pass a sequence that is unique within its
    /// own region.
    /// </summary>
    private static void AddLink(RenderTreeBuilder builder, int sequence, string href, string text)
    {
        // Because of this region, the same AddLink call can run many times inside a loop with a
        // fixed sequence value and still produce a well-formed frame tree.
        builder.OpenRegion(sequence);
        builder.OpenComponent<NavLink>(0);
        // NavLink receives href through its captured extra attributes, which is what it compares
        // with the current URL when deciding whether to apply its active class.
        builder.AddComponentParameter(1, "href", href);
        // The link text goes in with AddContent inside a RenderFragment, so it is HTML-encoded.
        // Catalog titles passed here therefore cannot inject markup, unlike the AddMarkupContent
        // strings elsewhere.
        builder.AddAttribute(2, "ChildContent", (RenderFragment)(content => content.AddContent(0, text)));
        builder.CloseComponent();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static text for the contact mode. The only dynamic parts are the NavLink calls in the
    /// evaluation paragraph.
    /// </summary>
    private static void RenderContact(RenderTreeBuilder builder)
    {
        // Each top-level branch uses a different region number (10 to 18). When Mode or the
        // parameters change between renders, the diff sees a different region and replaces the
        // whole subtree. It does not try to pair up frames that happen to share inner sequence
        // numbers.
        builder.OpenRegion(10);
        OpenSection(builder);
        // AddMarkupContent inserts this string as raw HTML. This h2 carries the longform-title id
        // that the section's aria-labelledby refers to, so every branch has to emit a heading with
        // that id.
        builder.AddMarkupContent(3, "<h2 id=\"longform-title\">How schools use BelbeTros365 support</h2>");
        builder.AddMarkupContent(4, "<p>BelbeTros365 is school management software for admissions, attendance, timetable, exams, fee collection, payroll, parent communication, purchasing, and store operations. Brightpath Labs builds and supports the product for schools and colleges that want one student record instead of separate spreadsheets, WhatsApp groups, and paper registers.</p>");
        builder.AddMarkupContent(5, "<p>Use this page when you need a demonstration, an implementation plan, a package recommendation, or help with a campus that is already running BelbeTros365. The same team can walk Core, Standard, and Premium workflows, explain registered-student capacity pricing, and show how a 14-day trial maps onto your academic calendar.</p>");
        builder.AddMarkupContent(6, "<h3>What to expect after you get in touch</h3>");
        builder.AddMarkupContent(7, "<p>A typical first conversation covers campus count, registered-student capacity, the roles that will sign in (management, teachers, accounts, parents, and students), and whether you need on-premises or hosted access. We then point you to the matching pages: the solution tour for workflow screenshots, pricing for Core / Standard / Premium, and the trial journey if you want to practise with demonstration data before a decision.</p>");
        builder.AddMarkupContent(8, "<p>If you already subscribe, include the school name used on the license, the username that cannot sign in, and the module that failed. That lets support reproduce the issue against the same admissions, attendance, fee, or payroll workflow you use every day.</p>");
        builder.AddMarkupContent(9, "<h3>Useful details to include</h3>");
        builder.AddMarkupContent(10, "<ul><li>School or college name, city, and whether you run one campus or several.</li><li>Approximate registered-student capacity and the academic year you want to start on.</li><li>The workflows that matter first: admissions, attendance, exams, fees, payroll, communication, or inventory.</li><li>Whether you want a demonstration, onboarding, or support for a live campus.</li></ul>");
        builder.AddMarkupContent(11, "<h3>Other ways to evaluate the product</h3>");
        // This paragraph is built element by element rather than as one markup string because it
        // interleaves text with NavLink components, which cannot be embedded in raw markup.
        builder.OpenElement(12, "p");
        // Plain text added with AddContent is encoded. Leading and trailing spaces are kept so the
        // words join correctly around each link.
        builder.AddContent(13, "You do not have to wait for a call to see the software. Open the ");
        AddLink(builder, 14, "/school-management-software", "solution tour");
        builder.AddContent(15, " for module and workflow guides, compare ");
        AddLink(builder, 16, "/pricing", "school ERP pricing");
        builder.AddContent(17, " by student capacity, read the ");
        AddLink(builder, 18, "/guide", "User Guide");
        builder.AddContent(19, ", or ");
        AddLink(builder, 20, "/trial-implementer", "start a 14-day trial");
        builder.AddContent(21, ". Phone and email remain the fastest path when you want a walkthrough of your own admission, fee, or timetable process.");
        builder.CloseElement();
        // Raw markup is used here because these are ordinary anchors, not in-app navigation. The
        // external link opens in a new tab, and rel=noopener stops the opened page from getting a
        // reference back to this window.
        builder.AddMarkupContent(22, "<p>Brightpath Labs can be reached by phone at <a href=\"tel:+15550100200\">+1 555 0100 200</a> or email at <a href=\"mailto:support@brightpath-labs.example\">support@brightpath-labs.example</a>. For company background, visit the <a href=\"https://brightpath-labs.example/\" target=\"_blank\" rel=\"noopener\">Brightpath Labs website</a>.</p>");
        // Closes the section opened by OpenSection. It must come before CloseRegion because frames
        // close in reverse order of opening.
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static text for the pricing mode. It is laid out like the contact branch, with markup blocks
    /// first and one link paragraph at the end.
    /// </summary>
    private static void RenderPricing(RenderTreeBuilder builder)
    {
        // Region 11 keeps the pricing subtree distinct from the other branches, even though its
        // inner sequence numbers 3 to 25 overlap theirs.
        builder.OpenRegion(11);
        OpenSection(builder);
        // The heading id again matches the section's aria-labelledby. The remaining headings are
        // h3 and h4 without ids.
        builder.AddMarkupContent(3, "<h2 id=\"longform-title\">How BelbeTros365 school ERP pricing works</h2>");
        builder.AddMarkupContent(4, "<p>BelbeTros365 pricing is built around the workflows a school actually runs and the number of students it registers. Core, Standard, and Premium are sale packages, not marketing labels: each package turns on a defined set of modules such as admissions, attendance, timetable, exams, fees, payroll, communication, and store operations. Monthly price then follows registered-student capacity, with an on-screen PKR equivalent and checkout in USD through Stripe.</p>");
        builder.AddMarkupContent(5, "<p>Use the capacity control on this page to model 50 students or several thousand. The per-student rate stays visible, and the monthly total updates before you enter school details. BelbeTros365 never collects card numbers on this site; Stripe Checkout handles payment, the purchase invoice, and any tax Stripe is configured to calculate.</p>");
        builder.AddMarkupContent(6, "<h3>Choosing Core, Standard, or Premium</h3>");
        builder.AddMarkupContent(7, "<p>Choose Core when a school needs the operational spine: identity, master data, admissions, attendance, and the daily records that replace paper registers. Choose Standard when academic delivery and family communication also have to live in the same student record—timetable, exams, notices, and related teacher workflows. Choose Premium when finance, payroll, purchasing, shop, and store must post into the same governed system as admissions and attendance.</p>");
        builder.AddMarkupContent(8, "<p>If you are unsure, start a 14-day trial and walk the Trial Journey in order. The trial uses demonstration data so admissions officers, teachers, and accountants can click the same screens they will use after subscription. When the package is clear, return here, set capacity, and subscribe. After a verified Stripe payment, the school is prepared for protected license issuance and onboarding.</p>");
        builder.AddMarkupContent(9, "<h3>What the monthly subscription covers</h3>");
        builder.AddMarkupContent(10, "<ul><li>The workflows included in the selected package, with role-specific sign-in for management, teachers, finance, parents, and students.</li><li>Capacity for the registered-student count you enter, which you can revisit with Brightpath Labs if the school grows.</li><li>Guided onboarding against the same module order documented in the User Guide and solution tour.</li></ul>");
        builder.AddMarkupContent(11, "<h3>Pricing questions schools ask</h3>");
        builder.AddMarkupContent(12, "<h4>Is the price per campus or per student?</h4>");
        builder.AddMarkupContent(13, "<p>The public calculator prices by registered-student capacity for the selected package. Multi-campus schools still share one student record; talk to Brightpath Labs if you need a written quotation for several campuses or an unusual mix of modules.</p>");
        builder.AddMarkupContent(14, "<h4>Can we try before paying?</h4>");
        builder.AddMarkupContent(15, "<p>Yes. The trial creates a 14-day school, then the Trial Journey walks 22 Premium modules so you can judge fit before Stripe Checkout. Trial data is for evaluation and should not be used as production school records.</p>");
        builder.AddMarkupContent(16, "<h4>What happens after payment?</h4>");
        builder.AddMarkupContent(17, "<p>Stripe confirms the monthly payment. A verified webhook records the purchase, assigns the package, and prepares customer billing. Signed license issuance stays protected; Brightpath Labs then helps you load campus, academic, and staff master data.</p>");
        // The closing paragraph is the only part that needs NavLink components, so it is the only
        // part built with OpenElement and AddContent.
        builder.OpenElement(18, "p");
        builder.AddContent(19, "Compare workflows in the ");
        AddLink(builder, 20, "/school-management-software", "solution tour");
        builder.AddContent(21, ", read implementation order in the ");
        AddLink(builder, 22, "/guide", "User Guide");
        builder.AddContent(23, ", or ");
        AddLink(builder, 24, "/contact-us", "contact Brightpath Labs");
        builder.AddContent(25, " for a demonstration.");
        builder.CloseElement();
        // Closes the section, then the region, in reverse order of opening.
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static text for the login mode. Its link paragraph has five destinations, so its sequence
    /// numbers run up to 25.
    /// </summary>
    private static void RenderLogin(RenderTreeBuilder builder)
    {
        // Region 12 separates this subtree from the other fixed-mode branches.
        builder.OpenRegion(12);
        OpenSection(builder);
        builder.AddMarkupContent(3, "<h2 id=\"longform-title\">School management software login for licensed campuses</h2>");
        builder.AddMarkupContent(4, "<p>This page is the BelbeTros365 school management software login for schools and colleges that already hold a license. Sign in with the username issued for your campus to open admissions, attendance, timetable, exams, fee collection, payroll, parent communication, purchase, store, and shop on one student information system. The same account model is used by management, teachers, accountants, and other staff roles created for that school.</p>");
        builder.AddMarkupContent(5, "<p>BelbeTros365 is school ERP software developed by Brightpath Labs. Licensed login is separate from the 14-day evaluation trial. Production student, fee, and payroll records must stay on the licensed school login. Trial demonstration data must never be mixed into a live campus.</p>");
        builder.AddMarkupContent(6, "<h3>What you can open after sign-in</h3>");
        builder.AddMarkupContent(7, "<p>After a successful login you land on the dashboard for the role attached to the username. Administrators see campus readiness, master data, and security. Teachers open attendance registers, timetable periods, study materials, and exam mark entry. Finance users open fee invoices, receipts, expenses, general ledger, and payroll. Coordinators publish notices and parent-teacher conversations without sharing private phone numbers. That role split is the point of a student information system: one record, scoped screens.</p>");
        builder.AddMarkupContent(8, "<ul><li>Admissions officers capture inquiries, registrations, and student records without a second spreadsheet.</li><li>Attendance and leave stay on the same learner profile that exams and fees later use.</li><li>Fee collection, expenses, and payroll post into the governed finance area included in the subscribed package.</li><li>Purchase, store, and shop keep stock movements next to the same operational picture as academics.</li></ul>");
        builder.AddMarkupContent(9, "<h3>Who should use licensed school login</h3>");
        builder.AddMarkupContent(10, "<p>Use this school management software login when Brightpath Labs has already prepared the campus license and staff usernames. Principals, admissions heads, accountants, and IT coordinators typically receive the first accounts. Teachers, parents, and students receive credentials only when those modules are in the Core, Standard, or Premium package the school purchased.</p>");
        builder.AddMarkupContent(11, "<p>If you are still comparing student information systems, do not request a production username. Start the 14-day trial, walk the Trial Journey through the 22 Premium modules, then return to pricing when the package and registered-student capacity are clear.</p>");
        builder.AddMarkupContent(12, "<h3>If the username or password fails</h3>");
        builder.AddMarkupContent(13, "<p>Confirm the school name on the license, that the account was not disabled, and that the keyboard is not set to Caps Lock. Contact Brightpath Labs with the school name and username so support can reproduce the issue against the same admissions, attendance, fee, or payroll workflow. Never email the password.</p>");
        // The link paragraph starts at sequence 14 because the markup blocks above use 3 to 13.
        // Within a region the numbers only need to be unique and the same from one render to the
        // next.
        builder.OpenElement(14, "p");
        builder.AddContent(15, "Continue with the ");
        AddLink(builder, 16, "/school-management-software", "solution tour");
        builder.AddContent(17, ", compare ");
        AddLink(builder, 18, "/pricing", "school ERP pricing");
        builder.AddContent(19, ", read the ");
        AddLink(builder, 20, "/guide", "User Guide");
        builder.AddContent(21, ", ");
        AddLink(builder, 22, "/trial-implementer", "start a 14-day trial");
        builder.AddContent(23, ", or ");
        AddLink(builder, 24, "/contact-us", "contact Brightpath Labs");
        builder.AddContent(25, ".");
        builder.CloseElement();
        // Closes the section from OpenSection before the region, as in every branch.
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static text for the trial mode. Its last link points licensed users to the login route
    /// instead of the trial route.
    /// </summary>
    private static void RenderTrial(RenderTreeBuilder builder)
    {
        // Region 13 separates the trial subtree.
        builder.OpenRegion(13);
        OpenSection(builder);
        builder.AddMarkupContent(3, "<h2 id=\"longform-title\">Start a 14-day school management software trial</h2>");
        builder.AddMarkupContent(4, "<p>The BelbeTros365 trial is a 14-day school management software evaluation with demonstration data. Create a trial school, receive an administrator username, and sign in to the Trial Journey. The journey walks 22 Premium modules in a fixed order so admissions, attendance, timetable, exams, fees, payroll, parent communication, purchase, store, and shop can be clicked the same way staff will use them after subscription.</p>");
        builder.AddMarkupContent(5, "<p>No card or bank details are collected on this page. Trial access expires automatically after 14 days. Trial records are for evaluation only and must never be treated as production student, fee, or payroll data. Licensed schools should use the customer school management software login instead.</p>");
        builder.AddMarkupContent(6, "<h3>What the Trial Journey covers</h3>");
        builder.AddMarkupContent(7, "<p>After sign-in, BelbeTros365 opens a guided map rather than an empty dashboard. Excel-oriented setup for campuses, classes, teachers, and students comes first so later attendance and fee screens have realistic rows. You then practise inquiry capture, registration, attendance marking, leave, documents, timetable construction, study materials, exam setup, online assessment, fee invoices, general ledger, expenses, payroll, notices, parent engagement, purchasing, store issue, and shop sales.</p>");
        builder.AddMarkupContent(8, "<ul><li>Management reviewers see whether one student information system can retire parallel registers.</li><li>Teachers try attendance, timetable, and mark entry without touching a live campus.</li><li>Accounts staff walk fee receipts, expenses, and payroll on demonstration figures.</li><li>Coordinators send notices and parent conversations inside the product instead of WhatsApp groups.</li></ul>");
        builder.AddMarkupContent(9, "<h3>How the trial relates to Core, Standard, and Premium</h3>");
        builder.AddMarkupContent(10, "<p>The trial exposes the Premium module set so you can judge fit, then choose a smaller package if the school does not need finance or inventory on day one. Core covers the operational spine: identity, master data, admissions, and attendance. Standard adds academic delivery and family communication. Premium adds finance, payroll, purchasing, shop, and store. Monthly price follows registered-student capacity on the pricing page, with checkout through Stripe.</p>");
        builder.AddMarkupContent(11, "<p>When the 14 days end, subscribe from pricing or contact Brightpath Labs for implementation. Signed license issuance stays protected; onboarding then loads the school’s own campus, academic year, staff, and student master data.</p>");
        builder.AddMarkupContent(12, "<h3>Already have a trial username?</h3>");
        builder.AddMarkupContent(13, "<p>Sign in on this page with the emailed administrator login. The Trial Journey resumes from the last step you reached. If the email did not arrive, check spam or contact Brightpath Labs with the school name used on the trial form.</p>");
        // Link paragraph, following the same interleaved text-and-NavLink pattern as the other
        // fixed modes.
        builder.OpenElement(14, "p");
        builder.AddContent(15, "Review modules in the ");
        AddLink(builder, 16, "/school-management-software", "solution tour");
        builder.AddContent(17, ", compare ");
        AddLink(builder, 18, "/pricing", "Core, Standard, and Premium pricing");
        builder.AddContent(19, ", read the ");
        AddLink(builder, 20, "/guide", "User Guide");
        builder.AddContent(21, ", or ");
        AddLink(builder, 22, "/contact-us", "request a demonstration");
        builder.AddContent(23, ". Licensed customers should open ");
        // The only branch that links to the login route, sending licensed customers away from
        // creating another trial.
        AddLink(builder, 24, "/school-management-software-login", "school management software login");
        builder.AddContent(25, " instead of creating another trial.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Static text for the sis mode. It has one fewer markup block than the login and trial
    /// branches, so its link paragraph starts at 13 rather than 14.
    /// </summary>
    private static void RenderSis(RenderTreeBuilder builder)
    {
        // Region 14 separates the SIS subtree.
        builder.OpenRegion(14);
        OpenSection(builder);
        builder.AddMarkupContent(3, "<h2 id=\"longform-title\">What SIS systems for schools actually do</h2>");
        builder.AddMarkupContent(4, "<p>SIS means student information system. Schools search for SIS systems for schools when they want one place to keep the learner record that admissions created, attendance updates, exams mark, fees invoice, and parents later see. BelbeTros365 is that kind of school SIS: a student information system and school ERP, not a collection of disconnected spreadsheets, WhatsApp groups, and paper registers.</p>");
        builder.AddMarkupContent(5, "<p>A useful SIS does more than store names and roll numbers. It has to move the same student through inquiry, registration, section placement, daily attendance, leave, timetable periods, study materials, exam entries, fee receipts, and family notices without re-typing the profile. That is the operational test when a principal compares SIS systems for schools in Pakistan or similar campus settings.</p>");
        builder.AddMarkupContent(6, "<h3>Records a school SIS has to keep together</h3>");
        builder.AddMarkupContent(7, "<ul><li>Admissions inquiries, registration, and the authoritative student record.</li><li>Attendance, leave, timetable, and classroom allocation for the same learner.</li><li>Exams, online assessment, and result cards that match the enrolled section.</li><li>Fee structures, invoices, receipts, expenses, and payroll when finance is in the package.</li><li>Notices, parent-teacher conversations, purchase, store, and shop when those modules are licensed.</li></ul>");
        builder.AddMarkupContent(8, "<h3>How BelbeTros365 compares as a school SIS</h3>");
        builder.AddMarkupContent(9, "<p>BelbeTros365 is built as SIS systems for schools that also need ERP workflows. Core covers identity, master data, admissions, and attendance. Standard adds academic delivery and family communication. Premium adds fees, general ledger, expenses, payroll, purchasing, shop, and store. Monthly price follows registered-student capacity. Roles stay separate: management, teachers, accountants, parents, and students see scoped screens on the same student information system.</p>");
        builder.AddMarkupContent(10, "<p>Brightpath Labs supports hosted and on-premises campuses. The public solution tour documents each module with screenshots. A 14-day trial walks 22 Premium modules on demonstration data so staff can click the SIS before a purchase. Licensed schools then sign in with production usernames; trial data is never mixed into live student or fee records.</p>");
        builder.AddMarkupContent(11, "<h3>Who should evaluate this student information system</h3>");
        builder.AddMarkupContent(12, "<p>Principals use it to retire parallel registers. Admissions heads need a pipeline that becomes an enrolled student. Teachers need attendance and marks on the same profile. Accounts need fees that can post into a ledger. Families need notices without private teacher phone numbers. If those jobs currently live in separate tools, SIS systems for schools are the category to shortlist, and BelbeTros365 is the product to trial.</p>");
        // Sequence numbers here are shifted by one compared with the login branch. The region
        // isolates them, so the overlap is harmless.
        builder.OpenElement(13, "p");
        builder.AddContent(14, "Continue with the ");
        AddLink(builder, 15, "/school-management-software", "school management software tour");
        builder.AddContent(16, ", compare ");
        AddLink(builder, 17, "/pricing", "SIS and school ERP pricing");
        builder.AddContent(18, ", read the ");
        AddLink(builder, 19, "/guide", "User Guide");
        builder.AddContent(20, ", ");
        AddLink(builder, 21, "/trial-implementer", "start a 14-day trial");
        builder.AddContent(22, ", or ");
        AddLink(builder, 23, "/contact-us", "contact Brightpath Labs");
        builder.AddContent(24, " for a demonstration.");
        builder.CloseElement();
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds a walkthrough page from one journey. Each step is resolved against the catalog, and
    /// every resolved step is rendered as a list item with a link to that workflow's tour page.
    /// </summary>
    private static void RenderJourney(RenderTreeBuilder builder, ProductJourney journey)
    {
        builder.OpenRegion(15);
        OpenSection(builder);
        // The heading is built as an element rather than markup because the journey title is data.
        // Adding it through AddContent encodes it, while the id attribute still satisfies
        // aria-labelledby.
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", "longform-title");
        builder.AddContent(5, $"{journey.Title}: a complete BelbeTros365 walkthrough");
        builder.CloseElement();
        builder.OpenElement(6, "p");
        // No punctuation follows Problem or Outcome in the template, so those catalog strings must
        // carry their own closing punctuation for the sentence to read correctly.
        builder.AddContent(7, $"This guided journey exists because {journey.Problem} The tour is written for {RoleList(journey.Roles)} and takes about {journey.Duration}. When you finish the steps, the intended result is: {journey.Outcome}");
        builder.CloseElement();
        builder.AddMarkupContent(8, "<p>BelbeTros365 keeps the same student, staff, fee, or stock record moving across modules instead of exporting spreadsheets at each hand-off. Follow the steps below in order. Each step opens a workflow page with screenshots, field guidance, and a path into the 14-day trial if you want to practise with demonstration data.</p>");
        builder.AddMarkupContent(9, "<h3>Steps in this journey</h3>");
        builder.OpenElement(10, "ol");
        // The index counts positions in Steps, not rendered items. For example, if the second of
        // three steps cannot be resolved, the list shows items labelled 1. and 3.
        for (var index = 0; index < journey.Steps.Count; index++)
        {
            var step = journey.Steps[index];
            // A step refers to its module and workflow by id and is resolved through the catalog
            // on every render.
            var module = ProductDocumentationCatalog.FindModule(step.ModuleId);
            // The workflow lookup needs the resolved module, so it runs only when the module was
            // found. Otherwise workflow stays null.
            var workflow = module is null ? null : ProductDocumentationCatalog.FindWorkflow(module, step.WorkflowId);
            // A step whose module or workflow id is not in the catalog is left out of the list
            // without any message.
            if (module is null || workflow is null)
            {
                continue;
            }
            // These sequence numbers repeat on every iteration, which is the normal pattern for
            // loops. With no key set, the diff matches list items by position.
            builder.OpenElement(11, "li");
            builder.OpenElement(12, "strong");
            // The ol element already numbers its items in the browser. This text adds the step's
            // own position number to the label as well.
            builder.AddContent(13, $"{index + 1}. {workflow.Title} ({module.Title}).");
            builder.CloseElement();
            builder.AddContent(14, $" {step.Outcome} {workflow.Purpose} ");
            // The link target comes from TourPath with both ids, so journey steps point to the
            // same workflow pages that RenderWorkflow produces.
            AddLink(builder, 15, ProductDocumentationCatalog.TourPath(module.Id, workflow.Id), $"Open the {workflow.Title} guide");
            builder.AddContent(16, ".");
            builder.CloseElement();
        }
        // Closes the ol opened before the loop. It is still emitted, empty, if no step resolves.
        builder.CloseElement();
        builder.AddMarkupContent(17, "<h3>Who should follow this tour</h3>");
        builder.OpenElement(18, "p");
        // RoleList starts this sentence, so with an empty role list the paragraph begins with the
        // lowercase fallback phrase.
        builder.AddContent(19, $"{RoleList(journey.Roles)} typically own the decisions in this sequence. Principals use it to see whether the school can retire parallel registers. Coordinators use it to brief staff before onboarding. If your school is comparing student information systems, complete this journey first, then open pricing for Core, Standard, and Premium or start a trial and repeat the same path with live forms.");
        builder.CloseElement();
        builder.OpenElement(20, "p");
        // The footer links are separated by middle dots added as encoded text between the NavLink
        // regions.
        AddLink(builder, 21, "/school-management-software", "All guided journeys");
        builder.AddContent(22, " · ");
        AddLink(builder, 23, "/guide", "User Guide");
        builder.AddContent(24, " · ");
        AddLink(builder, 25, "/pricing", "Pricing");
        builder.AddContent(26, " · ");
        AddLink(builder, 27, "/contact-us", "Contact Brightpath Labs");
        builder.CloseElement();
        // Closes the section, then the region.
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds one workflow page. It combines module and workflow fields into prose, lists the
    /// workflow's benefits, and links to every other workflow in the same module.
    /// </summary>
    private static void RenderWorkflow(RenderTreeBuilder builder, ProductModule module, ProductWorkflow workflow)
    {
        builder.OpenRegion(16);
        OpenSection(builder);
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", "longform-title");
        // Title text goes through AddContent, so catalog titles are encoded rather than treated as
        // markup.
        builder.AddContent(5, $"{workflow.Title} in BelbeTros365 {module.Title}");
        builder.CloseElement();
        builder.OpenElement(6, "p");
        // The text after "so" is Outcome verbatim, so module outcomes need to read as a clause
        // that completes that sentence.
        builder.AddContent(7, $"{workflow.Title} is a {module.Title} workflow in the {module.Category} area of BelbeTros365 school management software. {workflow.Purpose} Schools use it so {module.Outcome}");
        builder.CloseElement();
        builder.OpenElement(8, "p");
        builder.AddContent(9, $"{module.Summary} The people who typically work here are {RoleList(module.Roles)}. The rest of the module stays one click away, so an inquiry, register, invoice, or stock movement does not have to be re-typed into another product.");
        builder.CloseElement();
        builder.AddMarkupContent(10, "<h3>What this workflow changes</h3>");
        builder.OpenElement(11, "ul");
        // Each benefit gets the same explanatory sentence appended. The benefit text needs its own
        // closing punctuation before that sentence.
        foreach (var benefit in workflow.Benefits)
        {
            builder.OpenElement(12, "li");
            builder.AddContent(13, $"{benefit} This sits inside {module.Title} rather than a separate spreadsheet, which keeps the audit trail on the same student, staff, or item record.");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.OpenElement(14, "h3");
        builder.AddContent(15, $"How it fits the rest of {module.Title}");
        builder.CloseElement();
        builder.OpenElement(16, "p");
        builder.AddContent(17, $"Open these related {module.Title} guides when you want the step before or after {workflow.Title}:");
        builder.CloseElement();
        builder.OpenElement(18, "ul");
        // Lists the module's other workflows by excluding the current one by Id. If the module has
        // only this workflow, the heading and intro still render above an empty list.
        foreach (var related in module.Workflows.Where(item => item.Id != workflow.Id))
        {
            builder.OpenElement(19, "li");
            // Each related link comes from TourPath with the module id and the related workflow's
            // id, which is the same path scheme used by journeys and module pages.
            AddLink(builder, 20, ProductDocumentationCatalog.TourPath(module.Id, related.Id), related.Title);
            // Appends a spaced dash and the related workflow's purpose after its link.
            builder.AddContent(21, $" — {related.Purpose}");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(22, "<h3>How schools evaluate this screen</h3>");
        builder.OpenElement(23, "p");
        builder.AddContent(24, $"During a demonstration or trial, {RoleList(module.Roles)} should complete one realistic example: a new inquiry, a section register, a fee receipt, a notice, or a stock issue, depending on the module. Then confirm that the same record appears on the dashboard, the related report, and the next workflow. That is the test of a school ERP: one operational picture instead of parallel files.");
        builder.CloseElement();
        builder.AddMarkupContent(25, "<p>Brightpath Labs can walk this exact screen against your admission, attendance, exam, or fee process. You can also start a 14-day trial and use the matching live form after sign-in.</p>");
        builder.OpenElement(26, "p");
        // Passing null as the workflow id gives the module-level tour path. It is the same call
        // the tour listing makes for each module's link.
        AddLink(builder, 27, ProductDocumentationCatalog.TourPath(module.Id, null), $"All {module.Title} workflows");
        builder.AddContent(28, " · ");
        AddLink(builder, 29, "/trial-implementer", "Start a trial");
        builder.AddContent(30, " · ");
        AddLink(builder, 31, "/pricing", "View pricing");
        builder.AddContent(32, " · ");
        AddLink(builder, 33, "/contact-us", "Request a demonstration");
        builder.CloseElement();
        // Closes the section, then the region.
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// Builds one module page. It describes the module, then gives one list item per workflow with
    /// a tour link, the workflow's purpose and its joined benefits.
    /// </summary>
    private static void RenderModule(RenderTreeBuilder builder, ProductModule module)
    {
        builder.OpenRegion(17);
        OpenSection(builder);
        builder.OpenElement(3, "h2");
        builder.AddAttribute(4, "id", "longform-title");
        // The heading is data-driven and encoded, and it carries the id the section's
        // aria-labelledby expects.
        builder.AddContent(5, $"{module.Title} school management workflows in BelbeTros365");
        builder.CloseElement();
        builder.OpenElement(6, "p");
        builder.AddContent(7, $"{module.Title} is a {module.Category} area of BelbeTros365, the school management system developed by Brightpath Labs. {module.Summary} The operational result schools expect is: {module.Outcome}");
        builder.CloseElement();
        builder.OpenElement(8, "p");
        // RoleList opens this sentence. An empty role list starts it with the fallback phrase.
        builder.AddContent(9, $"{RoleList(module.Roles)} share this workspace with scoped permissions. Teachers, admissions officers, accountants, and administrators do not all see the same buttons; they see the records their role is allowed to change. That keeps a student, fee, or stock item consistent from the first capture through reporting.");
        builder.CloseElement();
        builder.OpenElement(10, "h3");
        builder.AddContent(11, $"Workflows documented in {module.Title}");
        builder.CloseElement();
        builder.OpenElement(12, "ul");
        // Every workflow in the module is listed, in catalog order, with no filtering. This
        // differs from the workflow page, which excludes the current one.
        foreach (var workflow in module.Workflows)
        {
            builder.OpenElement(13, "li");
            AddLink(builder, 14, ProductDocumentationCatalog.TourPath(module.Id, workflow.Id), workflow.Title);
            // Benefits are joined with semicolons inside one sentence. For example, ["Fewer
            // forms", "One record"] produces "Useful because Fewer forms; One record.", and an
            // empty list leaves just "Useful because ." after the purpose.
            builder.AddContent(15, $" — {workflow.Purpose} Useful because {string.Join("; ", workflow.Benefits)}.");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(16, "<h3>When a school should open this module first</h3>");
        builder.OpenElement(17, "p");
        // Summary is dropped in after "matches", so its text has to read naturally in that
        // position and end with its own punctuation.
        builder.AddContent(18, $"Start here if your current pain matches {module.Summary} If the school is still deciding a package, look at whether Core, Standard, or Premium includes {module.Title}, then walk the Trial Journey so staff can click the same screens. Implementation usually loads master data first (campus, academic year, grades, and staff), then this module, then the reports principals use in weekly meetings.");
        builder.CloseElement();
        builder.OpenElement(19, "p");
        builder.AddContent(20, "Continue with the ");
        AddLink(builder, 21, "/school-management-software", "full solution tour");
        builder.AddContent(22, ", compare ");
        AddLink(builder, 23, "/pricing", "BelbeTros365 pricing");
        builder.AddContent(24, ", or ");
        AddLink(builder, 25, "/contact-us", "contact Brightpath Labs");
        // The closing sentence repeats the module title so the demonstration invitation names the
        // module.
        builder.AddContent(26, $" for a demonstration built around your {module.Title} process.");
        builder.CloseElement();
        // Closes the section, then the region.
        builder.CloseElement();
        builder.CloseRegion();
    }

    /// <summary>
    /// The fallback tour page. It lists every catalog journey and every catalog module with a link,
    /// a short data summary, and a final row of general links.
    /// </summary>
    private static void RenderTour(RenderTreeBuilder builder)
    {
        // Region 18 is the last of the region numbers used by the branches.
        builder.OpenRegion(18);
        OpenSection(builder);
        builder.AddMarkupContent(3, "<h2 id=\"longform-title\">School management software modules in BelbeTros365</h2>");
        builder.AddMarkupContent(4, "<p>This solution tour is the public documentation for BelbeTros365 school ERP and SIS systems for schools: admissions, attendance, leave, timetable, study materials, exams, online assessment, fees, general ledger, expenses, payroll, communication, notices, parent engagement, purchase, store, shop, master data, and security. Each module page states the operational problem and the result. Each workflow page shows the interface, the fields, and the related BelbeTros365 screens that continue the same record.</p>");
        builder.AddMarkupContent(5, "<p>Use a guided journey when you want a start-to-finish story, such as student intake or fee-to-ledger control. Use a module page when you already know the department—admissions, academics, finance, or stores—and need the list of workflows that department will run after go-live.</p>");
        builder.AddMarkupContent(6, "<h3>Guided journeys</h3>");
        builder.OpenElement(7, "ul");
        // Journeys are listed in catalog order. Each journey's link path is built here by string
        // concatenation rather than through TourPath.
        foreach (var journey in ProductDocumentationCatalog.Journeys)
        {
            builder.OpenElement(8, "li");
            AddLink(builder, 9, "/tour/journeys/" + journey.Id, journey.Title);
            // Steps.Count counts every step, including any that RenderJourney would skip because
            // they do not resolve. The count shown here can therefore be higher than the number of
            // items on the journey page.
            builder.AddContent(10, $" ({journey.Duration}, {journey.Steps.Count} steps). {journey.Problem} The outcome is: {journey.Outcome} Written for {RoleList(journey.Roles)}.");
            builder.CloseElement();
        }
        builder.CloseElement();
        builder.AddMarkupContent(11, "<h3>Solution areas</h3>");
        builder.OpenElement(12, "ul");
        // Modules are listed in catalog order, each linked to its module-level page through
        // TourPath with a null workflow id.
        foreach (var module in ProductDocumentationCatalog.Modules)
        {
            builder.OpenElement(13, "li");
            AddLink(builder, 14, ProductDocumentationCatalog.TourPath(module.Id, null), module.Title);
            // Workflows.Count here matches the number of items that RenderModule lists, because
            // that page does not filter.
            builder.AddContent(15, $" ({module.Category}, {module.Workflows.Count} workflows). {module.Summary} {module.Outcome}");
            builder.CloseElement();
        }
        builder.CloseElement();
        // The closing paragraph is the only place that links to the SIS route, joining the
        // fixed-mode pages to the tour.
        builder.OpenElement(16, "p");
        builder.AddContent(17, "When you are ready to try the product, read ");
        AddLink(builder, 18, "/sis-systems-for-schools", "SIS systems for schools");
        builder.AddContent(19, ", ");
        AddLink(builder, 20, "/trial-implementer", "start a 14-day trial");
        builder.AddContent(21, ", compare ");
        AddLink(builder, 22, "/pricing", "Core, Standard, and Premium pricing");
        builder.AddContent(23, ", read the ");
        AddLink(builder, 24, "/guide", "User Guide");
        builder.AddContent(25, ", or ");
        AddLink(builder, 26, "/contact-us", "contact Brightpath Labs");
        builder.AddContent(27, ".");
        builder.CloseElement();
        // Closes the section from OpenSection, then the region that isolates this branch from the
        // others.
        builder.CloseElement();
        builder.CloseRegion();
    }
}
