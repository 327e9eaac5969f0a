/*
 * Renders the shell, hub, attendance, inventory, settings and security pages against a recording
 * HTTP handler and asserts on both the markup and the requests sent. SignedIn and BodyOf come in
 * through the static import of CommunicationPagesTests. SignedIn takes a map from a path, or from
 * "METHOD path" when a verb matters, to a response object, plus the signed-in role. BodyOf parses
 * the recorded JSON body of a matching request. Tests wait for the asynchronous loads with
 * WaitForAssertion before reading markup. One test builds its own handler so it can change a
 * response between calls.
 */
using System.Net;
using System.Text.Json;
using BelbeTro.AdminSettings.Contracts;
using BelbeTro.Attendance.Contracts;
using BelbeTro.Identity.Contracts;
using BelbeTro.Inventory.Contracts;
using BelbeTro.Reporting.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Web.Client.Components;
using BelbeTro.Web.Client.Layout;
using BelbeTro.Web.Client.Pages;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;
using static BelbeTro.Web.Client.Tests.CommunicationPagesTests;

namespace BelbeTro.Web.Client.Tests;

/// <summary>
/// Shell and hubs, attendance, inventory, settings and security pages through the real
/// BelbeTroApiClient over a recording handler, with a signed-in session in AuthStore.
/// </summary>
public sealed class OperationsPagesTests
{
    /// <summary>
    /// A parent group with no route and one child linked through parentMenuId, so the sidebar has
    /// to nest the child under the group.
    /// </summary>
    private static readonly object[] Menu =
    [
        new { id = "settings", menuName = "Settings", icon = "bi-gear", sortOrder = 1 },
        new { id = "school-profile", menuName = "School Profile", parentMenuId = "settings", route = "/settings/school-profile", sortOrder = 1 }
    ];

    [Fact]
    public void Shell_builds_the_sidebar_from_the_server_menu_and_shows_the_unread_notice_count()
    {
        // The unread count of 3 comes from its own endpoint, separate from the notice list, which
        // is left empty.
        using var context = SignedIn(new() { ["/api/v1/navigation/sidebar"] = Menu, ["/api/v1/notices/unread-count"] = 3, ["/api/v1/notices"] = Array.Empty<object>() }, "SuperAdmin");

        // The layout renders a Body fragment, so a placeholder is supplied.
        var layout = context.Render<MainLayout>(p => p.Add(x => x.Body, (RenderFragment)(b => b.AddContent(0, "Page"))));

        layout.WaitForAssertion(() => Assert.Contains("School Profile", layout.Find(".app-sidebar").TextContent));
        layout.WaitForAssertion(() => Assert.Contains("3", layout.Find(".notice-count").TextContent));
    }

    [Fact]
    public void Student_home_shows_the_students_own_dashboard_request()
    {
        using var context = SignedIn(new(), "Student");

        var home = context.Render<Home>();

        // With the Student role, Home asks for the student's own dashboard rather than an admin
        // one.
        home.WaitForAssertion(() => Assert.Contains(context.Handler.Requests, r => r.Url.EndsWith("/api/v1/students/self/dashboard")));
    }

    [Fact]
    public void Student_home_drops_the_signed_out_students_dashboard_before_the_next_student_loads()
    {
        // Counts dashboard calls so that only the first one succeeds.
        var dashboardReads = 0;
        var first = new StudentDashboardResponse(1, "First Student", "S-1", "1", "Main Campus", "Grade 5", "A", 0, 0, null, null, [], [], [], [], []);
        // The first dashboard read returns student S-1 and every later read throws. Login answers
        // with a second student (UserId 8), and any other path gets 503.
        using var context = new ClientTestContext((request, _) => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/students/self/dashboard" when dashboardReads++ == 0 => ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<StudentDashboardResponse>(first, "OK")),
            "/api/v1/students/self/dashboard" => throw new HttpRequestException("offline"),
            "/api/v1/auth/login" => ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<AuthResponse>(ClientTestContext.Session("Second Student", "Student") with { UserId = 8 }, "OK")),
            _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        });
        // The first student's session is served from browser storage through JS interop, so the
        // page starts already signed in.
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(JsonSerializer.Serialize(ClientTestContext.Session("First Student", "Student"), new JsonSerializerOptions(JsonSerializerDefaults.Web)));
        var home = context.Render<Home>();
        home.WaitForAssertion(() => Assert.Contains("ID S-1", home.Markup));

        // Log out, then sign in as the second student through the login form that replaces the
        // dashboard.
        home.FindAll("button").First(b => b.TextContent.Contains("Log out")).Click();
        home.WaitForAssertion(() => home.Find("#login-username").Change("second"));
        home.Find("#login-password").Change("secret");
        home.Find("form").Submit();

        // The second student's dashboard load fails with an error notice.
        home.WaitForAssertion(() => Assert.Contains("could not be refreshed", home.Markup));
        // The first student's code must be gone rather than left on screen beside the error.
        Assert.DoesNotContain("S-1", home.Markup);
    }

    [Fact]
    public void Master_data_hub_links_every_register_of_the_catalog()
    {
        using var context = SignedIn(new(), "Admin");

        var hub = context.Render<MasterDataDashboard>();

        // Both the set and the order of the links must match the catalog.
        hub.WaitForAssertion(() => Assert.Equal(
            MasterDataCatalog.Tables.Select(table => $"/master-data/{table.Key}"),
            hub.FindAll("a.module-link").Select(link => link.GetAttribute("href"))));
    }

    [Fact]
    public void Attendance_position_loads_the_crosstab_for_today_and_shows_each_section()
    {
        var today = DateOnly.FromDateTime(DateTime.Today);
        using var context = SignedIn(new()
        {
            ["/api/v1/attendance/marking-options"] = new[] { new AttendanceSectionFilterOptionResponse(3, "Main Campus", 5, "Grade 5", 51, "A") },
            ["/api/v1/attendance/crosstab"] = new AttendanceCrosstabResponse(today, today, ["Present", "Absent"],
                [new AttendanceCrosstabRowResponse(3, "Main Campus", 5, "Grade 5", 51, "A", 30, 28, [new("Present", 26), new("Absent", 2)])])
        }, "SuperAdmin");

        var page = context.Render<Pages.Attendance>();

        page.WaitForAssertion(() => Assert.Contains("Grade 5", page.Find("table").TextContent));
        // Single also asserts that the crosstab was fetched only once, with a start date of today.
        var request = Assert.Single(context.Handler.Requests, r => r.Url.Contains("/api/v1/attendance/crosstab"));
        Assert.Contains($"startDate={today:yyyy-MM-dd}", request.Url);
    }

    [Fact]
    public void Purchase_orders_view_creates_an_order_for_the_picked_supplier_line()
    {
        // Supplier 8, store 12 (whose option carries 3 as its third value) and item 20.
        var options = new PurchaseOperationOptionsResponse([new(8, "ABC Supplies")], [new(12, "Main Store", 3)], [new(20, "Notebook")]);
        var created = new PurchaseOrderSummaryResponse(1, "PO-1", "ABC Supplies", "Main Campus", "Main Store", "Store", DateTime.Today, "Draft", 500m, null, "Notebook", 8, 12, 20, 10m, 50m, null, 0m);
        using var context = SignedIn(new()
        {
            ["/api/v1/purchase-management/options"] = options,
            ["GET /api/v1/purchase-management/orders"] = Array.Empty<object>(),
            ["POST /api/v1/purchase-management/orders"] = created
        }, "Admin");

        var workspace = context.Render<InventoryOperationsWorkspace>(p => p.Add(x => x.Module, "purchase").Add(x => x.View, "orders"));
        // Waits for all four selects, which shows the options have loaded. Only the first three
        // are set below.
        workspace.WaitForAssertion(() => Assert.Equal(4, workspace.FindAll("select").Count));
        workspace.FindAll("select")[0].Change("8");
        workspace.FindAll("select")[1].Change("12");
        workspace.FindAll("select")[2].Change("20");
        // Quantity 10 and unit cost 50 give 10 × 50 = 500, the total echoed by the created order.
        workspace.Find("input[type=number]").Change("10");
        workspace.FindAll("input[type=number]")[1].Change("50");
        workspace.FindAll("button").Single(b => b.TextContent == "Create Order").Click();

        workspace.WaitForAssertion(() => Assert.Contains("PO-1 created as a draft", workspace.Markup));
        var body = BodyOf(context, HttpMethod.Post, "/purchase-management/orders");
        // campusId 3 is not chosen in any select; it matches the third value of store 12's option.
        Assert.Equal(3, body.GetProperty("campusId").GetInt64());
        Assert.Equal(8, body.GetProperty("supplierId").GetInt64());
        Assert.Equal(500m, body.GetProperty("quantity").GetDecimal() * body.GetProperty("unitCost").GetDecimal());
    }

    [Fact]
    public void School_profile_saves_the_school_name_as_a_brand_setting()
    {
        // The existing name "Old School" must appear in the organization input before it is
        // edited.
        using var context = SignedIn(new() { ["/api/v1/branding"] = new SchoolBrandingResponse("Old School", ContactName: "Sara", Email: "office@school.pk", Phone: "03001234567"), ["POST /api/v1/settings"] = new { } }, "Admin");

        var page = context.Render<SchoolProfileSettings>();
        page.WaitForAssertion(() => Assert.Equal("Old School", page.Find("input[autocomplete=organization]").GetAttribute("value")));
        page.Find("input[autocomplete=organization]").Input("New School");
        page.Find("form").Submit();

        page.WaitForAssertion(() => Assert.Contains(context.Handler.Requests, r => r.Method == HttpMethod.Post && r.Body!.Contains("Brand.Name")));
        // Finds the settings post that carries the Brand.Name key and reads the new value from it.
        var body = JsonDocument.Parse(context.Handler.Requests.First(r => r.Body?.Contains("Brand.Name") == true).Body!).RootElement;
        Assert.Equal("New School", body.GetProperty("settingValue").GetString());
    }

    [Fact]
    public void Student_code_settings_are_saved_as_the_generation_setting()
    {
        using var context = SignedIn(new() { ["POST /api/v1/settings"] = new { } }, "Admin");

        var page = context.Render<StudentCodeSettings>();
        page.WaitForAssertion(() => Assert.NotEmpty(page.FindAll("button[type=submit], button.primary")));
        // Saves with the page defaults. Only the key and value type of the posted setting are
        // checked.
        page.FindAll("button[type=submit], button.primary").First().Click();

        page.WaitForAssertion(() => Assert.Contains("Student code configuration saved.", page.Markup));
        var body = BodyOf(context, HttpMethod.Post, "/api/v1/settings");
        Assert.Equal("StudentCode.Generation", body.GetProperty("settingKey").GetString());
        Assert.Equal("Json", body.GetProperty("valueType").GetString());
    }

    [Fact]
    public void Application_forms_fall_back_to_the_built_in_catalog_and_save_it_as_a_setting()
    {
        using var context = SignedIn(new() { ["POST /api/v1/settings"] = new { } }, "Admin");

        var page = context.Render<ApplicationModules>();
        // No stored catalog is mapped, so the table shows one row per entry of the built-in
        // default catalog.
        page.WaitForAssertion(() => Assert.Equal(ApplicationFormCatalog.CreateDefault().Count, page.FindAll("tbody tr").Count));
        page.FindAll("button.primary").Single().Click();

        page.WaitForAssertion(() => Assert.Contains("Application form catalog saved.", page.Markup));
        var body = BodyOf(context, HttpMethod.Post, "/api/v1/settings");
        Assert.Equal("Application.FormCatalog", body.GetProperty("settingKey").GetString());
        // The saved value is the serialized catalog, which includes the school-profile route.
        Assert.Contains("/settings/school-profile", body.GetProperty("settingValue").GetString());
    }

    [Fact]
    public void Entity_catalog_lists_the_database_tables()
    {
        using var context = SignedIn(new() { ["/api/v1/schema/tables"] = new[] { "academic.Subject", "core.Campus" } }, "SuperAdmin");

        var page = context.Render<EntityCatalog>();

        // The check expects "core.campus" in lower case, although the server returned
        // "core.Campus".
        page.WaitForAssertion(() => Assert.Contains("core.campus", page.Find("tbody").TextContent));
    }

    [Fact]
    public void Master_data_entry_forwards_to_the_register_of_its_table()
    {
        using var context = SignedIn(new(), "Admin");
        var navigation = context.Services.GetRequiredService<NavigationManager>();

        context.Render<MasterDataEntry>(p => p.Add(x => x.TableKey, "subject"));

        // The forward has already happened when Render returns, with no waiting needed.
        Assert.Equal($"{navigation.BaseUri}master-data/subject", navigation.Uri);
    }

    [Fact]
    public void Role_management_lists_the_roles_from_security_admin()
    {
        using var context = SignedIn(new() { ["/api/v1/security-admin/roles"] = new[] { new RoleDetailResponse(4, "Accountant", "Fees desk", false, 6, 2) } }, "SuperAdmin");

        var page = context.Render<SecurityRoleManagement>();

        page.WaitForAssertion(() => Assert.Contains("Accountant", page.Markup));
    }

    [Fact]
    public void Role_management_loads_the_permissions_of_a_role_opened_in_the_editor()
    {
        using var context = SignedIn(new()
        {
            ["/api/v1/security-admin/roles"] = new[] { new RoleDetailResponse(1, "Admin", "School admin", true, 9, 1), new RoleDetailResponse(4, "Accountant", "Fees desk", false, 6, 2) },
            ["/api/v1/security-admin/roles/1/permissions"] = Array.Empty<object>(),
            ["/api/v1/security-admin/roles/4/permissions"] = Array.Empty<object>()
        }, "SuperAdmin");
        var page = context.Render<SecurityRoleManagement>();
        // The first role's permissions load without any click.
        page.WaitForAssertion(() => Assert.Contains(context.Handler.Requests, r => r.Url.EndsWith("/security-admin/roles/1/permissions")));

        // Opening Accountant in the editor must fetch role 4's permissions next.
        page.FindAll(".role-list li").Single(li => li.TextContent.Contains("Accountant")).QuerySelector("button.icon-btn")!.Click();

        page.WaitForAssertion(() => Assert.Contains(context.Handler.Requests, r => r.Url.EndsWith("/security-admin/roles/4/permissions")));
    }
}
