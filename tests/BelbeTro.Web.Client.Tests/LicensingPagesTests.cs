/*
 * Tests for the licensing admin pages: package catalog, customer directory, component activation
 * and trial leads. Each test renders a page with bUnit inside a context from SuperAdmin, whose
 * answer delegate maps each request's method and path to a canned envelope response. The test then
 * clicks controls, waits for the rendered message, and reads the JSON bodies that context.Handler
 * recorded. This checks both what the page shows and what it sent. Any request the delegate does
 * not expect gets 503, so a wrong route shows up as a failure message rather than fake data.
 */
using System.Net;
using System.Text.Json;
using BelbeTro.Identity.Trials;
using BelbeTro.Licensing.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Web.Client.Pages;

namespace BelbeTro.Web.Client.Tests;

public sealed class LicensingPagesTests
{
    /// <summary>
    /// Wraps the payload in an ApiEnvelope with an empty message and hands it to
    /// ClientTestContext.Json as a 200 response, the shape every stubbed success here uses.
    /// </summary>
    private static HttpResponseMessage Ok<T>(T data) => ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<T>(data, ""));

    /// <summary>
    /// Builds a refusal envelope that carries the reason in its message, with false as its third
    /// argument. The tests assert that the page shows exactly this message text.
    /// </summary>
    private static HttpResponseMessage Refused(HttpStatusCode status, string message) => ClientTestContext.Json(status, new ApiEnvelope<string>("error", message, false));

    /// <summary>
    /// Starts every licensing test as a signed-in SuperAdmin, so the admin pages load instead of
    /// asking for a login.
    /// </summary>
    private static ClientTestContext SuperAdmin(Func<HttpRequestMessage, string?, HttpResponseMessage> answer)
    {
        var context = new ClientTestContext(answer);
        // Web defaults serialize with camelCase names, so the stored session has the same JSON
        // shape the client reads back from browser storage.
        var session = JsonSerializer.Serialize(ClientTestContext.Session("Root", "SuperAdmin"), new JsonSerializerOptions(JsonSerializerDefaults.Web));
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.session").SetResult(session);
        // The administrator slot returns null, so the page sees only the SuperAdmin session
        // itself.
        context.JSInterop.Setup<string?>("belbeTroAuth.get", "belbetro.auth.administrator").SetResult(null);
        // Every browser confirm prompt is answered true, so delete buttons go past the prompt and
        // actually send their DELETE request.
        context.JSInterop.Setup<bool>("confirm", _ => true).SetResult(true);
        return context;
    }

    [Fact]
    public void Package_catalog_saves_in_the_server_shape_and_shows_the_server_refusals()
    {
        // Id 3 matches the DELETE route in the stub below, so the delete button on this package's
        // row reaches that case.
        var package = new SalePackageResponse(3, "STD", "Standard", "Daily workflows", "Active", 4, DateTime.UtcNow);
        using var context = SuperAdmin((request, _) => (request.Method.Method, request.RequestUri!.AbsolutePath) switch
        {
            ("GET", "/api/v1/licensing/packages/catalog") => Ok(new PackageCatalogResponse([], [package])),
            ("POST", "/api/v1/licensing/packages") => Refused(HttpStatusCode.BadRequest, "Package code is required."),
            ("DELETE", "/api/v1/licensing/packages/3") => Refused(HttpStatusCode.Conflict, "Package is assigned to a customer."),
            _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        });

        var page = context.Render<PackageCatalog>();
        // Saving the untouched form posts a package with no code, and the stub refuses it with a
        // 400 whose message must appear in the error banner.
        page.WaitForElement("button.primary").Click();
        page.WaitForAssertion(() => Assert.Equal("Package code is required.", page.Find(".license-message.error").TextContent.Trim()));
        // Deleting package 3 gets a 409. The same error banner must now show the new reason,
        // replacing the earlier one.
        page.Find("button.danger").Click();
        page.WaitForAssertion(() => Assert.Equal("Package is assigned to a customer.", page.Find(".license-message.error").TextContent.Trim()));

        // EndsWith matches only the save POST, not the catalog GET or the DELETE of package 3.
        // Single therefore also proves that exactly one save was sent.
        using var body = JsonDocument.Parse(context.Handler.Requests.Single(r => r.Url.EndsWith("/licensing/packages")).Body!);
        // Even for an empty form, the body carries assignmentId as an explicit null and
        // componentKeys as an array, not as missing properties.
        Assert.Equal(JsonValueKind.Null, body.RootElement.GetProperty("assignmentId").ValueKind);
        Assert.Equal(JsonValueKind.Array, body.RootElement.GetProperty("componentKeys").ValueKind);
    }

    [Fact]
    public void Customer_directory_shows_the_servers_reason_when_a_delete_is_refused()
    {
        // Id 9 matches the DELETE route below. The confirm stub lets the delete go through to the
        // 409 refusal.
        var customer = new SaleCustomerResponse(9, "GV", "Green Valley", null, null, null, null, null, false, true);
        using var context = SuperAdmin((request, _) => (request.Method.Method, request.RequestUri!.AbsolutePath) switch
        {
            ("GET", "/api/v1/licensing/customers/directory") => Ok(new CustomerDirectoryResponse([customer])),
            ("DELETE", "/api/v1/licensing/customers/9") => Refused(HttpStatusCode.Conflict, "Customer has package assignments."),
            _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        });

        var page = context.Render<CustomerDirectory>();
        page.WaitForElement("button.danger").Click();

        page.WaitForAssertion(() => Assert.Equal("Customer has package assignments.", page.Find(".license-message.error").TextContent.Trim()));
    }

    [Fact]
    public void Activation_posts_the_trimmed_key_and_reloads_the_licence_state()
    {
        var state = new LicenseStateResponse(true, "Green Valley", "", false, [], [], []);
        using var context = SuperAdmin((request, _) => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/licensing/state" => Ok(state),
            "/api/v1/licensing/activate" => Ok(new LicenseActivationResponse("FEES", "Fees", "Green Valley", "Active", DateTime.UtcNow)),
            _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        });

        var page = context.Render<ComponentActivation>();
        // The installation id and key are typed with surrounding spaces, so the body checks below
        // prove the page trims both before posting.
        page.WaitForElement(".activation-panel input").Change(" INST-1 ");
        page.Find(".activation-panel textarea").Change(" KEY-FEES ");
        page.Find(".activation-panel button.primary").Click();

        // The success text joins the component name and the customer name from the activation
        // response.
        page.WaitForAssertion(() => Assert.Equal("Fees activated for Green Valley.", page.Find(".license-message.success").TextContent.Trim()));
        using var body = JsonDocument.Parse(context.Handler.Requests.Single(r => r.Url.EndsWith("/licensing/activate")).Body!);
        Assert.Equal("KEY-FEES", body.RootElement.GetProperty("componentLicenseKey").GetString());
        Assert.Equal("INST-1", body.RootElement.GetProperty("installationId").GetString());
        // Two state requests: one when the page first loads, and one after activation succeeds and
        // the page reloads the licence state.
        Assert.Equal(2, context.Handler.Requests.Count(r => r.Url.EndsWith("/licensing/state")));
    }

    [Fact]
    public void Leads_extends_a_trial_by_the_chosen_days_and_reports_success()
    {
        var now = DateTime.UtcNow;
        // Lead id 5 matches the extend route. The trial expires three days from now before any
        // extension.
        var lead = new TrialLeadResponse(5, "Green Valley", "gv", "Amna", "amna@example.org", null, "Active", "admin@gv", now, now.AddDays(3), 0, now, "InProgress", 20, null, 60, null, null);
        using var context = SuperAdmin((request, _) => (request.Method.Method, request.RequestUri!.AbsolutePath) switch
        {
            ("GET", "/api/v1/trial-leads") => Ok(new[] { lead }),
            ("POST", "/api/v1/trial-leads/5/extend") => Ok(lead with { TrialExpiresAt = now.AddDays(33), ExtensionCount = 1 }),
            _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        });

        var page = context.Render<LeadsInfo>();
        // Picking 30 in the card's select sets how many days the extend button asks for.
        page.WaitForElement(".lead-card select").Change("30");
        page.Find(".lead-card button").Click();

        page.WaitForAssertion(() => Assert.Equal("Green Valley's trial was extended by 30 days.", page.Find(".message.success").TextContent.Trim()));
        // The extend call is the only POST in this run, so Single selects its body directly.
        using var body = JsonDocument.Parse(context.Handler.Requests.Single(r => r.Method == HttpMethod.Post).Body!);
        Assert.Equal(30, body.RootElement.GetProperty("extensionDays").GetInt32());
    }

    [Fact]
    public void Package_catalog_saves_a_new_package_with_the_core_components_preselected()
    {
        // CORE and FEES differ only in their boolean flag and order. With an untouched form, only
        // CORE must end up in componentKeys.
        var core = new LicenseComponentResponse(1, "CORE", "Core", null, true, 1, []);
        var fees = new LicenseComponentResponse(2, "FEES", "Fees", null, false, 2, []);
        using var context = SuperAdmin((request, _) => (request.Method.Method, request.RequestUri!.AbsolutePath) switch
        {
            ("GET", "/api/v1/licensing/packages/catalog") => Ok(new PackageCatalogResponse([core, fees], [])),
            ("POST", "/api/v1/licensing/packages") => Ok(8L),
            _ => new HttpResponseMessage(HttpStatusCode.ServiceUnavailable)
        });

        var page = context.Render<PackageCatalog>();
        page.WaitForElement("button.primary").Click();

        // Waits until the POST has been recorded. Parsing straight after the click could run
        // before the asynchronous save sends it.
        page.WaitForAssertion(() => Assert.Contains(context.Handler.Requests, r => r.Url.EndsWith("/licensing/packages")));
        using var body = JsonDocument.Parse(context.Handler.Requests.Single(r => r.Url.EndsWith("/licensing/packages")).Body!);
        Assert.Equal(["CORE"], body.RootElement.GetProperty("componentKeys").EnumerateArray().Select(key => key.GetString()));
    }
}
