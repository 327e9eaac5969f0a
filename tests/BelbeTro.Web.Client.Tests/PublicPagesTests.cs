/*
 * Tests for the public pages an anonymous visitor sees: product tour, user guide, contact,
 * pricing, modules marketplace, purchase lookup and downloads. Anonymous makes every stored-auth
 * read return null, so no page has a session. Some tests answer every request with 503 and assert
 * that none was made, proving the page renders from built-in content. Others stub the pricing,
 * marketplace and billing routes, drive the checkout flow and check two things. One is the
 * navigation target through BunitNavigationManager history. The other is the JSON body the page
 * posted.
 */
using System.Net;
using System.Text.Json;
using BelbeTro.Licensing.Contracts;
using BelbeTro.Shared.Contracts;
using BelbeTro.Web.Client.Pages;
using Bunit.TestDoubles;
using Microsoft.AspNetCore.Components;
using Microsoft.Extensions.DependencyInjection;

namespace BelbeTro.Web.Client.Tests;

public sealed class PublicPagesTests
{
    /// <summary>
    /// A 503 with no body, used as the answer for every route a test does not expect.
    /// </summary>
    private static HttpResponseMessage Unavailable() => new(HttpStatusCode.ServiceUnavailable);

    private static HttpResponseMessage Ok<T>(T data) => ClientTestContext.Json(HttpStatusCode.OK, new ApiEnvelope<T>(data, ""));

    private static ClientTestContext Anonymous(Func<HttpRequestMessage, string?, HttpResponseMessage> answer)
    {
        var context = new ClientTestContext(answer);
        // The predicate matches any key, so the session and every other stored value read as
        // absent.
        context.JSInterop.Setup<string?>("belbeTroAuth.get", _ => true).SetResult(null);
        return context;
    }

    [Fact]
    public void Tour_resolves_the_module_slug_and_workflow_and_reports_unknown_ones()
    {
        // Every call would fail, so titles can only come from the tour's built-in catalog. The
        // request check at the end confirms nothing was fetched.
        using var context = Anonymous((_, _) => Unavailable());

        // A module slug plus a workflow id resolves to that workflow's guide title.
        var workflow = context.Render<ProductTour>(p => p.Add(x => x.ModuleId, "academic-operations").Add(x => x.WorkflowId, "ALLOCATION"));
        Assert.Equal("Teacher subject allocation", workflow.Find("h1").TextContent.Trim());

        // Given only a module id, the page shows the module's own title.
        var module = context.Render<ProductTour>(p => p.Add(x => x.ModuleId, "academics"));
        Assert.Equal("Academic Operations", module.Find("h1").TextContent.Trim());

        // A known module with an unknown workflow and an unknown module give two different
        // not-found headings.
        Assert.Equal("Workflow guide not found", context.Render<ProductTour>(p => p.Add(x => x.ModuleId, "academics").Add(x => x.WorkflowId, "nope")).Find("h1").TextContent.Trim());
        Assert.Equal("Module not found", context.Render<ProductTour>(p => p.Add(x => x.ModuleId, "nope")).Find("h1").TextContent.Trim());
        Assert.Empty(context.Handler.Requests);
    }

    [Fact]
    public void Guide_and_contact_pages_render_offline()
    {
        using var context = Anonymous((_, _) => Unavailable());

        // The comparison ignores case, so any capitalisation of the guide heading passes.
        Assert.Contains("user guide", context.Render<UserGuide>().Find("h1").TextContent, StringComparison.OrdinalIgnoreCase);
        Assert.NotEmpty(context.Render<ContactUs>().Find("h1").TextContent);
        Assert.Empty(context.Handler.Requests);
    }

    [Fact]
    public void Pricing_converts_the_PKR_total_to_USD_and_opens_the_checkout_the_billing_service_returns()
    {
        // Plan id 4 is checked in the checkout body below. 300 is the per-student PKR price the
        // estimate comment multiplies.
        var plan = new PublicPricingPlanResponse(4, "STANDARD", "Standard", "All daily workflows", 300m, 1.07m,
            [new PublicPricingFeatureResponse("FEES", "Fees", null)]);
        using var context = Anonymous((request, _) => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/licensing/packages/public-pricing" => Ok(new PublicPricingCatalogResponse(280m, "PKR per USD", [plan])),
            "/api/v1/billing/stripe/checkout" => Ok(new CreateStripeCheckoutResponse(Guid.NewGuid(), "http://127.0.0.1:5090/?checkout=cancelled")),
            _ => Unavailable()
        });
        // The bUnit navigation manager records every navigation, so the test can read where
        // checkout sent the browser.
        var navigation = context.Services.GetRequiredService<BunitNavigationManager>();

        var page = context.Render<Pricing>();
        // 300 PKR x 500 students = 150,000 PKR; / 280 = 535.714... USD.
        page.WaitForAssertion(() => Assert.Equal("USD 535.71", page.Find(".estimate strong").TextContent.Trim()));
        // Opens the checkout form. Its four inputs are filled in order by the loop below.
        page.Find(".subscribe-button").Click();
        string[] values = ["Green Valley", "Amna", "amna@example.org", "0300"];
        for (var i = 0; i < values.Length; i++)
        {
            // Input raises the input event, so each field's binding updates before the checkout
            // button is clicked.
            page.FindAll(".checkout-form input")[i].Input(values[i]);
        }

        page.Find(".checkout-primary").Click();

        // The page navigates to whatever checkout URL the billing response returned, not to a URL
        // of its own.
        page.WaitForAssertion(() => Assert.Equal("http://127.0.0.1:5090/?checkout=cancelled", navigation.History.First().Uri));
        var post = Assert.Single(context.Handler.Requests, r => r.Method == HttpMethod.Post);
        using var body = JsonDocument.Parse(post.Body!);
        Assert.Equal(4, body.RootElement.GetProperty("salePackageId").GetInt64());
        // 500 is the student capacity the estimate used, and the checkout request sends it along.
        Assert.Equal(500, body.RootElement.GetProperty("studentCapacity").GetInt32());
    }

    [Fact]
    public void Pricing_shows_its_unavailable_message_when_the_server_fails()
    {
        // Every request returns 500, so the pricing load fails and the page must show its error
        // state instead of plans.
        using var context = Anonymous((_, _) => new HttpResponseMessage(HttpStatusCode.InternalServerError));

        var page = context.Render<Pricing>();

        page.WaitForAssertion(() => Assert.Contains("Pricing is temporarily unavailable", page.Find(".pricing-state.error").TextContent));
    }

    [Fact]
    public void Marketplace_quotes_the_selection_marks_required_lines_and_starts_module_checkout()
    {
        // FEES depends on ACCOUNTING, which is not in the catalog itself. It reaches the page only
        // through the quote.
        var catalog = new MarketplaceCatalogResponse(10m, "USD", [
            new MarketplaceModulePriceResponse("CORE", "Core", null, "Base", true, false, 1, 0m, []),
            new MarketplaceModulePriceResponse("FEES", "Fees", null, "Finance", false, true, 2, 12m, ["ACCOUNTING"])]);
        // The quote decides what is displayed. Its lines total 20, and only the ACCOUNTING line
        // has its last flag set, which the page renders as "(auto)".
        var quote = new MarketplaceQuoteResponse(["CORE", "MASTER_DATA", "FEES", "ACCOUNTING"], [
            new MarketplaceQuoteLine("FEES", "Fees", 12m, true, false),
            new MarketplaceQuoteLine("ACCOUNTING", "Accounting", 8m, true, true)], 2, 20m);
        using var context = Anonymous((request, _) => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/licensing/marketplace/catalog" => Ok(catalog),
            "/api/v1/licensing/marketplace/quote" => Ok(quote),
            "/api/v1/billing/stripe/checkout-modules" => Ok(new CreateStripeCheckoutResponse(Guid.NewGuid(), "http://127.0.0.1:5090/?checkout=cancelled")),
            _ => Unavailable()
        });
        var navigation = context.Services.GetRequiredService<BunitNavigationManager>();

        var page = context.Render<ModulesMarketplace>();
        // The grand total comes from the quote response, 20 formatted to two decimals, not from
        // summing catalog prices.
        page.WaitForAssertion(() => Assert.Equal("USD 20.00", page.Find(".quote-total .grand").TextContent.Trim()));
        Assert.Contains("Accounting (auto)", page.Find(".quote-panel ul").TextContent);
        Assert.DoesNotContain("Fees (auto)", page.Find(".quote-panel ul").TextContent);

        // The panel button opens the checkout dialog, and the dialog's own button sends the module
        // checkout request.
        page.Find(".quote-panel .subscribe-button").Click();
        page.Find(".checkout-dialog .subscribe-button").Click();

        page.WaitForAssertion(() => Assert.EndsWith("?checkout=cancelled", navigation.History.First().Uri));
        var checkout = Assert.Single(context.Handler.Requests, r => r.Url.EndsWith("/checkout-modules"));
        using var body = JsonDocument.Parse(checkout.Body!);
        // The checkout body includes ACCOUNTING, a module added by the quote rather than chosen
        // from the catalog.
        Assert.Contains("ACCOUNTING", body.RootElement.GetProperty("componentKeys").EnumerateArray().Select(k => k.GetString()));
    }

    [Fact]
    public void Purchases_looks_up_the_order_from_the_address_and_reports_an_unpaid_order()
    {
        var orderId = Guid.NewGuid();
        using var context = Anonymous((request, _) => request.RequestUri!.AbsolutePath == $"/api/v1/licensing/marketplace/purchases/{orderId}"
            ? Ok(new MarketplacePurchaseStatusResponse(orderId, "CheckoutCreated", "Subscription", "Local", null, null, null, null, "Pending", null, ["FEES"], null))
            : Unavailable());
        // Navigating before render puts order_id and email in the address, so the page reads its
        // lookup parameters from the query string on load.
        context.Services.GetRequiredService<NavigationManager>().NavigateTo($"/modules/purchases?order_id={orderId}&email=a%40b.org");

        var page = context.Render<ModulePurchases>();

        page.WaitForAssertion(() => Assert.Contains("license is not issued yet", page.Find(".purchase-result").TextContent));
        // The email is passed on to the status lookup as a query parameter and stays URL-encoded.
        // The order id becomes a path segment.
        Assert.EndsWith($"/purchases/{orderId}?email=a%40b.org", Assert.Single(context.Handler.Requests).Url);
    }

    [Fact]
    public void Downloads_shows_the_installer_details_and_the_cloud_pack_reason()
    {
        using var context = Anonymous((request, _) => request.RequestUri!.AbsolutePath switch
        {
            "/api/v1/licensing/marketplace/installer" => Ok(new MarketplaceSharedInstallerInfo(true, "2.4", "Setup.exe", 1_572_864, null, "http://127.0.0.1:5080/dl", "Run Setup.exe as administrator.")),
            "/api/v1/licensing/marketplace/cloud-pack" => Ok(new MarketplaceSharedInstallerInfo(false, null, null, null, null, null, "No cloud pack has been published.")),
            _ => Unavailable()
        });

        var page = context.Render<ModuleDownloads>();

        page.WaitForAssertion(() => Assert.Contains("Run Setup.exe as administrator.", page.Find("#windows").TextContent));
        // 1,572,864 bytes divided by 1,048,576 is exactly 1.5, shown in MB.
        Assert.Contains("1.5 MB", page.Find("#windows").TextContent);
        Assert.Equal("http://127.0.0.1:5080/dl", page.Find("#windows a.subscribe-button").GetAttribute("href"));
        // When the cloud pack is unavailable, the server's message is shown as an error status
        // instead of a download link.
        Assert.Equal("No cloud pack has been published.", page.Find("#cloud-pack .status-msg.error").TextContent.Trim());
    }
}
