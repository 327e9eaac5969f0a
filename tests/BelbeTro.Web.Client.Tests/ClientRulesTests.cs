/*
 * Pins down the client-side rules with no page rendered, apart from one test that goes through the
 * API client's sidebar-menu call. The route access matrix decides by role or by permission key.
 * The sidebar menu reader has to cope with every payload shape the server may return. The form
 * permission catalog maps a route to a form and falls back to the nearest bound parent route. The
 * help catalog and the voice-command helper turn routes and spoken plans into concrete values.
 */
using System.Net;
using System.Text;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Tests;

/// <summary>
/// The client-side rules the shell and pages rest on: route access, the sidebar menu payload, the
/// form permission catalog and voice-command plans.
/// </summary>
public sealed class ClientRulesTests
{
    /// <summary>
    /// Each row gives a route, one role, an optional permission key and the expected outcome. Admin
    /// alone opens school-profile but not leads or broadcast entry. A Teacher holding the
    /// broadcast-create key does open broadcast entry. A Student holding the message-use key is
    /// still kept out of parent engagement.
    /// </summary>
    [Theory]
    [InlineData("/settings/school-profile", "Admin", null, true)]
    [InlineData("/settings/leads", "Admin", null, false)]
    [InlineData("/communication/broadcasts/entry", "Admin", null, false)]
    [InlineData("/communication/broadcasts/entry", "Teacher", "Communication.Broadcast.Create", true)]
    [InlineData("/parent-engagement", "Parent", null, true)]
    [InlineData("/parent-engagement", "Student", "Communication.Message.Use", false)]
    public void Role_access_matrix_opens_routes_by_role_or_permission_key(string route, string role, string? permission, bool allowed)
    {
        // A null permission becomes an empty key list, so only the role can grant access in those
        // rows.
        Assert.Equal(allowed, RoleAccessMatrix.CanAccessRoute(route, [role], permission is null ? [] : [permission]));
    }

    /// <summary>
    /// The menu can arrive as a JSON string inside settingValue or as a direct array with
    /// PascalCase keys, where the entry without an id is dropped. An object with no menu yields an
    /// empty list. An HTML sign-in page yields null, shown here as -1.
    /// </summary>
    [Theory]
    [InlineData("""{"data":{"settingValue":"[{\"id\":\"fees\",\"menuName\":\"Fees\",\"route\":\"/fees\"}]"}}""", 1)]
    [InlineData("""{"data":[{"Id":"fees","MenuName":"Fees"},{"menuName":"no id"}]}""", 1)]
    [InlineData("""{"data":{"other":1}}""", 0)]
    [InlineData("<html>Sign in</html>", -1)]
    public async Task Sidebar_menu_payload_is_read_from_each_stored_shape(string payload, int expected)
    {
        using var context = new ClientTestContext((_, _) => new HttpResponseMessage(HttpStatusCode.OK) { Content = new StringContent(payload, Encoding.UTF8, "application/json") });
        // No stored session is returned, so the call goes out without a saved sign-in.
        context.JSInterop.Setup<string?>("belbeTroAuth.get", _ => true).SetResult(null);

        var entries = await context.Services.GetRequiredService<BelbeTroApiClient>().GetSidebarMenuAsync();

        // A null result maps to -1, which keeps "not a menu at all" apart from "an empty menu".
        Assert.Equal(expected, entries?.Count ?? -1);
        if (expected == 1) Assert.Equal("fees", entries![0].Id);
    }

    [Fact]
    public void Form_permission_catalog_resolves_a_route_or_its_longest_bound_parent()
    {
        // A leading space, mixed case, a trailing slash and a query string are all tolerated on
        // the way to the Purchase Orders form.
        Assert.Equal("Purchase Orders", FormPermissionCatalog.Resolve(null, " Purchase/Orders/?tab=1")!.FormName);
        Assert.Equal("/purchase", FormPermissionCatalog.Resolve(null, "/purchase/unknown-view")!.Route);
        Assert.Contains("Purchase.Manage", FormPermissionCatalog.PermissionKeysForForm(null, "/purchase/orders"));
        // "/purchase-old" only shares leading text with "/purchase" and is not a child path, so
        // nothing resolves.
        Assert.Null(FormPermissionCatalog.Resolve(null, "/purchase-old"));
    }

    [Fact]
    public void Contextual_help_answers_leave_routes_as_leave_and_a_leave_certificate_as_a_document()
    {
        Assert.Equal("Student leave requests", ContextualHelpCatalog.Resolve("student-leave/records").Title);
        var certificate = ContextualHelpCatalog.Resolve("documents/student-leave-certificate");
        // The leave-certificate route contains "student-leave" yet resolves under Documents, not
        // under leave.
        Assert.Equal(("Documents", "Student Leave Certificate"), (certificate.Module, certificate.Title));
    }

    [Fact]
    public void Voice_command_plan_sets_clears_and_requests_save_in_order()
    {
        var values = new Dictionary<string, string> { ["subject"] = "old", ["body"] = "old" };
        // Each setter writes back into the dictionary, so the test can read the final field
        // values.
        var setters = values.Keys.ToDictionary(key => key, key => (Action<string>)(value => values[key] = value));
        // The plan runs clear, then a single set, then a batch holding a key with no setter, then
        // save. The unknown key must not stop the rest of the plan.
        var plan = new VoiceCommandInterpretResponse("p1", [], [
            new VoiceCommandAction("clear_fields"),
            new VoiceCommandAction("set_field", FieldKey: "subject", Value: "Sports day"),
            new VoiceCommandAction("set_fields", Values: new Dictionary<string, string> { ["body"] = "Friday", ["unknown"] = "x" }),
            new VoiceCommandAction("save")], 0.9, [], true);

        VoiceCommandFormHelper.ApplyPlan(plan, setters, out var saveRequested);

        Assert.True(saveRequested);
        Assert.Equal(("Sports day", "Friday"), (values["subject"], values["body"]));
        // "2" matches an option id directly.
        Assert.Equal(2, VoiceCommandFormHelper.ResolveOptionId([(1, "Grade 10A"), (2, "Grade 9")], "2"));
        // "grade 10" picks the exact label (id 2) over "Grade 10A", even though both start with
        // it.
        Assert.Equal(2, VoiceCommandFormHelper.ResolveOptionId([(1, "Grade 10A"), (2, "Grade 10")], "grade 10"));
        // A bare prefix that matches several labels settles on the first option, id 1.
        Assert.Equal(1, VoiceCommandFormHelper.ResolveOptionId([(1, "Grade 10A"), (2, "Grade 10")], "grade"));
        // "12" matches no id or label, so the supplied fallback 7 comes back.
        Assert.Equal(7, VoiceCommandFormHelper.ResolveOptionId([(1, "Grade 10A")], "12", fallback: 7));
    }
}
