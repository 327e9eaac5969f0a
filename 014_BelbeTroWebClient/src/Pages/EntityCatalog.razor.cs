/*
 * Renders a Blazor page that lists database tables, shows how each one gets its data and which
 * application page (if any) edits it, and adds a detail panel for one table chosen by the route
 * key. A built-in list of coverage definitions is shown until the live table list is fetched
 * through the API client, either after the first render or on Refresh. Fetched names are matched
 * case-insensitively to those definitions, and names with no definition become unclassified
 * entries. Counts, rows and the detail panel are all derived on each render from the same Entities
 * list, with routes looked up by one shared switch on table name. The header and counts always
 * render, but the detail panel and table need an authenticated session that the route-access
 * matrix allows.
 */
using System.Linq;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Routing;
using Microsoft.AspNetCore.Components.Web;

namespace BelbeTro.Web.Client.Pages;

/// <summary>
/// The second route binds the hyphenated form of a table name, so "/entity/core-student" selects
/// "core.student"; both routes reach this same component.
/// </summary>
[Route("/entity-catalog")]
[Route("/entity/{EntityKey}")]
public class EntityCatalog : ComponentBase
{
    /// <summary>
    /// Attribute name added with no value to every element built in code, so that scoped styles
    /// match; the literal markup strings below repeat the same attribute inline and must stay in
    /// step with this value.
    /// </summary>
    private const string ScopeId = "b-d2hxm58ptd";

    /// <summary>
    /// Built-in coverage list: table name, whether the application writes it at runtime, and
    /// IsClassified, which every entry here sets to true. It is shown whenever the live list is
    /// empty, and it is the lookup source that gives live table names their classification.
    /// </summary>
    private static readonly IReadOnlyList<EntityInfo> CoverageDefinitions =

    [
        new("academic.certificateissue", false, true),
        new("academic.certificatetemplate", false, true),
        new("academic.classsubject", false, true),
        new("academic.classteacherassignment", false, true),
        new("academic.exam", true, true),
        new("academic.examgradescale", true, true),
        new("academic.exammark", true, true),
        new("academic.examterm", true, true),
        new("academic.homeworkassignment", false, true),
        new("academic.lessonplan", true, true),
        new("academic.lessonplanstandard", true, true),
        new("academic.curriculumstandard", true, true),
        new("academic.onlineclasssession", false, true),
        new("academic.reportcard", false, true),
        new("academic.studymaterial", true, true),
        new("academic.subject", true, true),
        new("academic.subjectteacherassignment", false, true),
        new("academic.timetable", true, true),
        new("academic.timetableslot", true, true),
        new("admin.auditlog", false, true),
        new("admin.documentsequence", false, true),
        new("admin.systemsetting", true, true),
        new("attendance.attendancealertlog", false, true),
        new("attendance.attendancedevice", false, true),
        new("attendance.attendancesession", true, true),
        new("attendance.staffattendance", false, true),
        new("attendance.studentattendance", true, true),
        new("communication.emailmessage", false, true),
        new("communication.leaverequest", true, true),
        new("communication.leavetype", true, true),
        new("communication.notificationqueue", false, true),
        new("communication.notificationtemplate", false, true),
        new("communication.parentrequest", false, true),
        new("communication.publicmessagereply", true, true),
        new("communication.publicmessagethread", true, true),
        new("communication.smsmessage", false, true),
        new("communication.staffleaveentitlement", true, true),
        new("content.galleryitem", true, true),
        new("content.mediaasset", true, true),
        new("content.noticeboardpost", true, true),
        new("content.websitesetting", true, true),
        new("core.academicyear", true, true),
        new("core.admissionrequest", true, true),
        new("core.campus", true, true),
        new("core.gradelevel", true, true),
        new("core.parent", true, true),
        new("core.parentstudent", true, true),
        new("core.person", true, true),
        new("core.section", true, true),
        new("core.staff", true, true),
        new("core.staffdesignation", true, true),
        new("core.student", true, true),
        new("core.studentenrollment", true, true),
        new("core.studentinquiry", true, true),
        new("core.studentpromotion", true, true),
        new("core.studenttransfer", true, true),
        new("core.transportationroute", true, true),
        new("finance.expensecategory", true, true),
        new("finance.expensetransaction", true, true),
        new("finance.familyaccount", false, true),
        new("finance.familyaccountmember", false, true),
        new("finance.familyledgerentry", false, true),
        new("finance.feeconcession", false, true),
        new("finance.feehead", true, true),
        new("finance.feeinvoice", true, true),
        new("finance.feeinvoiceline", true, true),
        new("finance.feepayment", true, true),
        new("finance.feepaymentallocation", true, true),
        new("finance.feestructure", true, true),
        new("finance.loanaccount", false, true),
        new("finance.loaninstallment", false, true),
        new("finance.staffsalaryslip", false, true),
        new("finance.studentfeeaccount", true, true),
        new("inventory.category", true, true),
        new("inventory.product", true, true),
        new("inventory.purchaseorder", true, true),
        new("inventory.purchaseorderline", true, true),
        new("inventory.saleinvoice", true, true),
        new("inventory.saleinvoiceline", true, true),
        new("inventory.stockbatch", true, true),
        new("inventory.stockmovement", true, true),
        new("inventory.supplier", true, true),
        new("inventory.warehouse", true, true),
        new("security.approle", true, true),
        new("security.appuser", true, true),
        new("security.appuserrole", true, true),
        new("security.passwordresettoken", false, true),
        new("security.permission", true, true),
        new("security.refreshtoken", true, true),
        new("security.rolepermission", true, true),
        new("security.userpermission", true, true)
    ];

    /// <summary>
    /// Set before the first await in OnAfterRenderAsync, so the one-time API initialization and
    /// load run at most once per component instance.
    /// </summary>
    private bool initialized;
    /// <summary>
    /// True only while RefreshAsync is awaiting; it disables the Refresh button, spins the icon and
    /// swaps the button text.
    /// </summary>
    private bool isRefreshing;
    /// <summary>
    /// Non-empty only after a failed load; while it is set, the render shows it instead of the
    /// refreshed-at message. Only RefreshAsync clears it.
    /// </summary>
    private string? loadError;
    /// <summary>
    /// Stored in UTC on each successful load and converted to local time only for display; null
    /// means no live list has loaded yet.
    /// </summary>
    private DateTime? lastRefreshedAt;

    /// <summary>
    /// Raw route segment; it is matched against EntityInfo.Key, not the dotted table name.
    /// </summary>
    [Parameter]
    public string? EntityKey { get; set; }

    [Inject]
    private BelbeTroApiClient ApiClient { get; set; } = default!;

    [Inject]
    private NavigationManager Navigation { get; set; } = default!;

    /// <summary>
    /// Empty until a live load succeeds; a failed load leaves the previous contents in place.
    /// </summary>
    private IReadOnlyList<EntityInfo> entities = Array.Empty<EntityInfo>();

    private bool IsReady => ApiClient.IsAuthenticated;
    /// <summary>
    /// A missing session passes null roles to the access matrix, whose answer decides whether the
    /// catalog table renders.
    /// </summary>
    private bool HasAccess => RoleAccessMatrix.CanAccessRoute("/entity-catalog", ApiClient.Session?.Roles);
    /// <summary>
    /// A live result with zero tables also falls back to the built-in definitions, because only a
    /// non-empty array replaces them.
    /// </summary>
    private IReadOnlyList<EntityInfo> Entities => entities.Count > 0 ? entities : CoverageDefinitions;
    /// <summary>
    /// A blank key means no detail panel. Otherwise the search runs over the list currently shown,
    /// so after a live load a definition whose table is absent from the database no longer
    /// resolves. Example: key "FINANCE-FEEHEAD" matches Key "finance-feehead" ignoring case.
    /// </summary>
    private EntityInfo? SelectedEntity => string.IsNullOrWhiteSpace(EntityKey)
        ? null
        : Entities.FirstOrDefault(e => string.Equals(e.Key, EntityKey, StringComparison.OrdinalIgnoreCase));

    /// <summary>
    /// Sequence numbers are fixed per source position so the renderer can diff successive renders;
    /// each builder call keeps its own constant number, and the local AddKpi helper gets its own
    /// numbering through a region.
    /// </summary>
    protected override void BuildRenderTree(RenderTreeBuilder builder)
    {
        builder.OpenComponent<PageTitle>(0);
        builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "Entity Catalog")));
        builder.CloseComponent();

        builder.OpenElement(3, "div");
        builder.AddAttribute(4, "class", "catalog-shell");
        builder.AddAttribute(5, ScopeId);

        builder.OpenElement(6, "section");
        builder.AddAttribute(7, "class", "panel head");
        builder.AddAttribute(8, ScopeId);

        builder.OpenElement(9, "div");
        builder.AddAttribute(10, "class", "head-copy");
        builder.AddAttribute(11, ScopeId);
        // Static heading markup is emitted as one literal string; it is not diffed element by
        // element, so the scope attribute is written inside it by hand.
        builder.AddMarkupContent(12, "<div b-d2hxm58ptd><div class=\"eyebrow\" b-d2hxm58ptd>Database Coverage</div>\n                <h1 b-d2hxm58ptd>Entity Catalog</h1>\n                <p b-d2hxm58ptd>See which tables receive data from the application GUI and which remain seed-only.</p></div>\n            ");

        builder.OpenElement(13, "button");
        builder.AddAttribute(14, "class", "refresh");
        builder.AddAttribute(15, "type", "button");
        builder.AddAttribute(16, "title", "Reload tables from the database");
        // The callback is bound to this component, so the component re-renders when RefreshAsync
        // first yields, showing the disabled button and "Refreshing...", and again when it
        // completes.
        builder.AddAttribute(17, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, RefreshAsync));
        builder.AddAttribute(18, "disabled", isRefreshing);
        builder.AddAttribute(19, ScopeId);
        builder.OpenElement(20, "i");
        // When not refreshing, concatenating null leaves the class string with a trailing space
        // and no spin class.
        builder.AddAttribute(21, "class", "bi bi-arrow-clockwise " + (isRefreshing ? "spin" : null));
        builder.AddAttribute(22, "aria-hidden", "true");
        builder.AddAttribute(23, ScopeId);
        builder.CloseElement();
        builder.AddMarkupContent(24, "\n                ");
        builder.AddContent(25, isRefreshing ? "Refreshing..." : "Refresh");
        builder.CloseElement();

        builder.CloseElement();

        builder.OpenElement(26, "div");
        builder.AddAttribute(27, "class", "kpis");
        builder.AddAttribute(28, ScopeId);
        // Every count is recomputed from Entities on each render, so before the live load they
        // describe the built-in definitions.
        AddKpi(29, "Total", Entities.Count);
        AddKpi(30, "GUI Linked", Entities.Count(e => e.HasGuiLink));
        // A table is API Only when it is classified, written at runtime and has no route in
        // GetRoute.
        AddKpi(31, "API Only", Entities.Count(e => e.IsClassified && e.HasRuntimeWrite && !e.HasGuiLink));
        // This count ignores the GUI link. For example, "academic.certificateissue" has no runtime
        // write but does have a route, so it is counted both here and under GUI Linked, and the
        // counts need not add up to Total.
        AddKpi(32, "Seeded / No App Source", Entities.Count(e => e.IsClassified && !e.HasRuntimeWrite));
        // Only tables that came from the live list without a matching definition are unclassified;
        // every built-in definition is classified.
        AddKpi(33, "Unclassified", Entities.Count(e => !e.IsClassified));
        builder.CloseElement();

        builder.CloseElement();

        // Access gates are checked in order: sign-in first, then route access. Only after both
        // pass do the messages, detail panel and table render.
        if (!IsReady)
        {
            builder.AddMarkupContent(34, "<section class=\"panel\" b-d2hxm58ptd><p b-d2hxm58ptd>Sign in from dashboard to view entity catalog.</p></section>");
        }
        else if (!HasAccess)
        {
            builder.AddMarkupContent(35, "<section class=\"panel\" b-d2hxm58ptd><p b-d2hxm58ptd>You do not have access to Entity Catalog.</p></section>");
        }
        else
        {
            // A load error hides the refreshed-at line, even when an earlier load succeeded and
            // its data is still shown.
            if (!string.IsNullOrWhiteSpace(loadError))
            {
                builder.OpenElement(36, "section");
                builder.AddAttribute(37, "class", "catalog-message error");
                builder.AddAttribute(38, "role", "alert");
                builder.AddAttribute(39, ScopeId);
                builder.AddContent(40, loadError);
                builder.CloseElement();
            }
            else if (lastRefreshedAt.HasValue)
            {
                builder.OpenElement(41, "div");
                builder.AddAttribute(42, "class", "catalog-message");
                builder.AddAttribute(43, ScopeId);
                builder.AddContent(44, "Live database schema refreshed at ");
                // The "g" format gives the short date plus short time of the current culture.
                builder.AddContent(45, lastRefreshedAt.Value.ToLocalTime().ToString("g"));
                builder.AddContent(46, ".");
                builder.CloseElement();
            }

            // Read once so the lookup is not repeated for each later use in this block.
            var selected = SelectedEntity;
            if (selected is not null)
            {
                // Looked up by the entity's stored table name; matched definitions keep their
                // lowercase names, so the case-sensitive switch in GetRoute can find them.
                var selectedRoute = GetRoute(selected.TableName);

                builder.OpenElement(47, "section");
                builder.AddAttribute(48, "class", "panel detail");
                builder.AddAttribute(49, ScopeId);

                builder.OpenElement(50, "div");
                builder.AddAttribute(51, "class", "detail-head");
                builder.AddAttribute(52, ScopeId);
                builder.OpenElement(53, "h3");
                builder.AddAttribute(54, ScopeId);
                builder.AddContent(55, selected.TableName);
                builder.CloseElement();
                builder.AddMarkupContent(56, "\n                    ");
                builder.OpenElement(57, "button");
                builder.AddAttribute(58, "class", "ghost");
                builder.AddAttribute(59, "onclick", EventCallback.Factory.Create<MouseEventArgs>(this, BackToList));
                builder.AddAttribute(60, ScopeId);
                builder.AddContent(61, "Back to list");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(62, "p");
                builder.AddAttribute(63, ScopeId);
                builder.AddContent(64, "Input source: ");
                builder.AddContent(65, selected.SourceLabel);
                builder.CloseElement();

                // A null or blank route shows the explanatory text instead of a link; GetRoute
                // returns null for every table it has no page for.
                if (!string.IsNullOrWhiteSpace(selectedRoute))
                {
                    builder.OpenComponent<NavLink>(66);
                    builder.AddComponentParameter(67, "class", "primary");
                    builder.AddComponentParameter(68, "href", selectedRoute);
                    builder.AddAttribute(69, "ChildContent", (RenderFragment)(link => link.AddContent(70, "Open related page")));
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(71, "<p b-d2hxm58ptd>No dedicated runtime page exists yet for this entity in the current UI split.</p>");
                }

                builder.CloseElement();
            }

            builder.OpenElement(72, "section");
            builder.AddAttribute(73, "class", "panel table-wrap");
            builder.AddAttribute(74, ScopeId);
            builder.OpenElement(75, "table");
            builder.AddAttribute(76, ScopeId);
            builder.AddMarkupContent(77, "<thead b-d2hxm58ptd><tr b-d2hxm58ptd><th b-d2hxm58ptd>Table</th>\n                        <th b-d2hxm58ptd>GUI Linked</th>\n                        <th b-d2hxm58ptd>Data Source</th>\n                        <th b-d2hxm58ptd>Application Page</th>\n                        <th b-d2hxm58ptd>Action</th></tr></thead>\n                ");
            builder.OpenElement(78, "tbody");
            builder.AddAttribute(79, ScopeId);

            // Each row calls GetRoute directly, then again through HasGuiLink and SourceLabel;
            // these are pure switch lookups with no caching.
            foreach (var entity in Entities)
            {
                var route = GetRoute(entity.TableName);

                builder.OpenElement(80, "tr");
                builder.AddAttribute(81, ScopeId);

                builder.OpenElement(82, "td");
                builder.AddAttribute(83, ScopeId);
                builder.AddContent(84, entity.TableName);
                builder.CloseElement();

                builder.OpenElement(85, "td");
                builder.AddAttribute(86, ScopeId);
                builder.OpenElement(87, "span");
                // Adds the class "linked" or "seeded", based only on whether a route exists, not
                // on HasRuntimeWrite.
                builder.AddAttribute(88, "class", "coverage " + (entity.HasGuiLink ? "linked" : "seeded"));
                builder.AddAttribute(89, ScopeId);
                builder.AddContent(90, entity.HasGuiLink ? "Yes" : "No");
                builder.CloseElement();
                builder.CloseElement();

                builder.OpenElement(91, "td");
                builder.AddAttribute(92, ScopeId);
                builder.AddContent(93, entity.SourceLabel);
                builder.CloseElement();

                builder.OpenElement(94, "td");
                builder.AddAttribute(95, ScopeId);
                if (!string.IsNullOrWhiteSpace(route))
                {
                    builder.OpenComponent<NavLink>(96);
                    builder.AddComponentParameter(97, "href", route);
                    builder.AddAttribute(98, "ChildContent", (RenderFragment)(link => link.AddContent(99, "Linked")));
                    builder.CloseComponent();
                }
                else
                {
                    builder.AddMarkupContent(100, "<span b-d2hxm58ptd>Not linked yet</span>");
                }
                builder.CloseElement();

                builder.OpenElement(101, "td");
                builder.AddAttribute(102, ScopeId);
                builder.OpenComponent<NavLink>(103);
                // The hyphenated Key is used so the link lands on the "/entity/{EntityKey}" route
                // and SelectedEntity can find the row again, e.g. "/entity/inventory-stockbatch".
                builder.AddComponentParameter(104, "href", "/entity/" + entity.Key);
                builder.AddAttribute(105, "ChildContent", (RenderFragment)(link => link.AddContent(106, "Open")));
                builder.CloseComponent();
                builder.CloseElement();

                builder.CloseElement();
            }

            builder.CloseElement();
            builder.CloseElement();
            builder.CloseElement();
        }

        builder.CloseElement();

        // Wraps each card in its own region so the inner sequence numbers 0 to 7 can repeat for
        // every call without clashing with the outer numbers or with each other.
        void AddKpi(int sequence, string label, int value)
        {
            builder.OpenRegion(sequence);
            builder.OpenElement(0, "article");
            builder.AddAttribute(1, ScopeId);
            builder.OpenElement(2, "span");
            builder.AddAttribute(3, ScopeId);
            builder.AddContent(4, label);
            builder.CloseElement();
            builder.OpenElement(5, "strong");
            builder.AddAttribute(6, ScopeId);
            builder.AddContent(7, value);
            builder.CloseElement();
            builder.CloseElement();
            builder.CloseRegion();
        }
    }

    /// <summary>
    /// Runs once, after the first render, so that first render shows the built-in definitions and
    /// whatever state the API client had before initialization. The explicit StateHasChanged at the
    /// end then shows the result, because Blazor does not re-render after this method on its own.
    /// </summary>
    protected override async Task OnAfterRenderAsync(bool firstRender)
    {
        if (!firstRender || initialized)
        {
            return;
        }

        initialized = true;
        // Must finish before the authentication and access checks below, which read the client's
        // session.
        await ApiClient.InitializeAsync();

        // The live list is requested only for a signed-in user with access; otherwise the page
        // keeps the built-in definitions.
        if (ApiClient.IsAuthenticated && HasAccess)
        {
            await LoadDatabaseTablesAsync();
        }

        StateHasChanged();
    }

    /// <summary>
    /// Clears the selection by navigating to the list route, where EntityKey is not supplied, so
    /// SelectedEntity becomes null and the detail panel disappears.
    /// </summary>
    private void BackToList()
    {
        Navigation.NavigateTo("/entity-catalog");
    }

    /// <summary>
    /// Clears any earlier error first, so a successful reload shows the refreshed-at line again.
    /// The load itself sets a new error if it fails.
    /// </summary>
    private async Task RefreshAsync()
    {
        isRefreshing = true;
        loadError = null;
        await LoadDatabaseTablesAsync();
        isRefreshing = false;
    }

    /// <summary>
    /// Replaces entities with the live table list mapped onto the coverage definitions, or records
    /// an error and leaves entities and lastRefreshedAt unchanged.
    /// </summary>
    private async Task LoadDatabaseTablesAsync()
    {
        var databaseTables = await ApiClient.GetDatabaseTablesAsync();
        // A null result is the failure signal from the API client. The page then keeps its current
        // list, which is the built-in definitions if no earlier load succeeded.
        if (databaseTables is null)
        {
            loadError = "The live database table list could not be loaded. Showing the built-in coverage definitions.";
            return;
        }

        // Keyed case-insensitively by table name, so a live name such as "Core.Student" still
        // picks up the "core.student" definition.
        var definitions = CoverageDefinitions.ToDictionary(entity => entity.TableName, StringComparer.OrdinalIgnoreCase);
        // Duplicates are removed ignoring case (the first spelling is kept), the result is sorted
        // ignoring case, and each name is replaced by its definition when one exists. Example:
        // ["zz.extra", "Core.Student", "core.student"] becomes the core.student definition, then
        // an unclassified "zz.extra" with no runtime write.
        entities = databaseTables
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(tableName => tableName, StringComparer.OrdinalIgnoreCase)
            .Select(tableName => definitions.TryGetValue(tableName, out var entity)
                ? entity
                : new EntityInfo(tableName, false, IsClassified: false))
            .ToArray();
        // Recorded only on success; the render shows it only while loadError is empty.
        lastRefreshedAt = DateTime.UtcNow;
    }

    /// <summary>
    /// Exact, case-sensitive match on the dotted table name. The explicit null arms behave the same
    /// as the default arm, so any name not listed, or listed in another case, has no page. A
    /// non-null result also drives HasGuiLink.
    /// </summary>
    private static string? GetRoute(string tableName) => tableName switch
    {
        "academic.certificateissue" => "/documents/certificates",
        "academic.certificatetemplate" => "/documents/certificates",
        "academic.identitycardtemplate" => "/documents/identity-cards/design",
        "academic.classsubject" => null,
        "academic.classteacherassignment" => null,
        "academic.exam" => "/exams/manage/schedule",
        "academic.examgradescale" => "/exams/grading",
        "academic.exammark" => "/exams/manage/marks",
        "academic.examterm" => "/exams/entry",
        "academic.homeworkassignment" => null,
        "academic.lessonplan" => "/lesson-planner/entry",
        "academic.lessonplanstandard" => null,
        "academic.curriculumstandard" => "/lesson-planner/entry",
        "academic.onlineclasssession" => null,
        "academic.reportcard" => null,
        "academic.studymaterial" => "/study/entry",
        "academic.subject" => "/master-data/subject",
        "academic.subjectteacherassignment" => null,
        "academic.timetable" => "/timetable/entry?tab=timetable",
        "academic.timetableslot" => "/timetable/entry?tab=slot",
        "admin.auditlog" => null,
        "admin.documentsequence" => null,
        "admin.systemsetting" => "/settings",
        "attendance.attendancealertlog" => null,
        "attendance.attendancedevice" => null,
        "attendance.attendancesession" => "/attendance/entry",
        "attendance.staffattendance" => null,
        "attendance.studentattendance" => "/attendance/records",
        "communication.emailmessage" => null,
        "communication.leaverequest" => "/leave/entry",
        "communication.leavetype" => "/staff-leave/setup",
        "communication.notificationqueue" => null,
        "communication.notificationtemplate" => null,
        "communication.parentrequest" => null,
        "communication.publicmessagereply" => "/communication/messages",
        "communication.publicmessagethread" => "/communication/messages",
        "communication.smsmessage" => null,
        "communication.staffleaveentitlement" => "/staff-leave/setup",
        "content.galleryitem" => null,
        "content.mediaasset" => null,
        "content.noticeboardpost" => "/notices/entry",
        "content.websitesetting" => null,
        "core.academicyear" => "/master-data/academic-year",
        "core.admissionrequest" => "/student-admin/inquiry",
        "core.campus" => "/master-data/campus",
        "core.gradelevel" => "/master-data/grade-level",
        "core.parent" => "/student-admin/parent",
        "core.parentstudent" => "/student-admin/parent",
        "core.person" => "/student-admin/onboarding",
        "core.section" => "/master-data/section",
        "core.staff" => "/master-data/staff",
        "core.staffdesignation" => "/master-data/staff-designation",
        "core.student" => "/student-admin/onboarding",
        "core.studentenrollment" => "/student-admin/onboarding",
        "core.studentinquiry" => "/student-admin/inquiry",
        "core.studentpromotion" => "/student-admin/promotion",
        "core.studenttransfer" => "/student-admin/transfer",
        "core.transportationroute" => null,
        "finance.expensecategory" => "/finance/expenses/entry",
        "finance.expensetransaction" => "/finance/expenses/entry",
        "finance.familyaccount" => null,
        "finance.familyaccountmember" => null,
        "finance.familyledgerentry" => null,
        "finance.feeconcession" => null,
        "finance.feehead" => "/fees/setup",
        "finance.feeinvoice" => "/fees/records",
        "finance.feeinvoiceline" => "/fees/records",
        "finance.feepayment" => "/fees/entry",
        "finance.feepaymentallocation" => "/fees/entry",
        "finance.feestructure" => "/fees/setup",
        "finance.loanaccount" => null,
        "finance.loaninstallment" => null,
        "finance.staffsalaryslip" => null,
        "finance.studentfeeaccount" => "/fees/records",
        "inventory.category" => "/master-data/category",
        "inventory.product" => "/store/stock",
        "inventory.purchaseorder" => "/purchase/orders",
        "inventory.purchaseorderline" => "/purchase/orders",
        "inventory.saleinvoice" => "/shop/sales",
        "inventory.saleinvoiceline" => "/shop/sales",
        "inventory.stockbatch" => "/store/stock",
        "inventory.stockmovement" => "/store/stock",
        "inventory.supplier" => "/master-data/supplier",
        "inventory.warehouse" => "/master-data/warehouse",
        "security.approle" => "/security/identity-setup",
        "security.appuser" => "/security/identity-setup",
        "security.appuserrole" => "/security/identity-setup",
        "security.passwordresettoken" => null,
        "security.permission" => "/security/user-permissions",
        "security.refreshtoken" => "/security/identity-setup",
        "security.rolepermission" => "/security/user-permissions",
        "security.userpermission" => "/security/user-permissions",
        _ => null
    };

    /// <summary>
    /// Positional record whose derived properties are computed on each access from TableName and
    /// the two flags; IsClassified defaults to true, so only the live-load path creates
    /// unclassified entries.
    /// </summary>
    private sealed record EntityInfo(string TableName, bool HasRuntimeWrite, bool IsClassified = true)
    {
        /// <summary>
        /// Dots become hyphens, so "finance.feeinvoice" gives the route key "finance-feeinvoice".
        /// </summary>
        public string Key => TableName.Replace(".", "-", StringComparison.Ordinal);
        /// <summary>
        /// Computed through GetRoute, so even an unclassified table counts as GUI linked if its
        /// exact name appears there with a route.
        /// </summary>
        public bool HasGuiLink => !string.IsNullOrWhiteSpace(GetRoute(TableName));
        /// <summary>
        /// IsClassified is checked first, so an unclassified table gets the unmapped label even
        /// when it has a route. Classified tables then prefer the GUI label over the runtime-write
        /// flag: "core.campus" gives the GUI label, "finance.loanaccount" gives the seed-only
        /// label.
        /// </summary>
        public string SourceLabel => IsClassified
            ? HasGuiLink
                ? "Application GUI / API"
                : HasRuntimeWrite
                    ? "API write path; GUI not linked"
                    : "Seed SQL only; no application data source"
            : "Unclassified; application source not mapped";
    }
}
