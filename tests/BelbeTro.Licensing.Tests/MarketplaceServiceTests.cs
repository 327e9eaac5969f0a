using BelbeTro.Api.Services;
using BelbeTro.Licensing.Application;
using BelbeTro.Licensing.Contracts;
using BelbeTro.Stubs.Stripe;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting.Internal;

namespace BelbeTro.Licensing.Tests;

public sealed class MarketplaceServiceTests
{
    /// <summary>
    /// LEAVE needs ATTENDANCE, which needs MASTER_DATA, so picking LEAVE pulls in a two-step chain.
    /// </summary>
    private static readonly LicenseComponentResponse[] Catalog =
    [
        new(1, "CORE", "Core", null, true, 1, []),
        new(2, "MASTER_DATA", "Master data", null, false, 2, []),
        new(3, "ATTENDANCE", "Attendance", null, false, 3, [new("MASTER_DATA", "Master data", "")]),
        new(4, "LEAVE", "Leave", null, false, 4, [new("ATTENDANCE", "Attendance", "")]),
        new(5, "FEES", "Fees", null, false, 5, []),
    ];

    /// <summary>
    /// Collects every package the service asks the fake to save.
    /// </summary>
    private readonly List<SaveSalePackageRequest> _savedPackages = [];
    /// <summary>
    /// Default monthly price per billable module. Every database price is 0, so quotes are expected
    /// to use this value.
    /// </summary>
    private readonly IConfiguration _configuration = new ConfigurationBuilder()
        .AddInMemoryCollection(new Dictionary<string, string?> { ["Marketplace:DefaultMonthlyPriceUsd"] = "1.25" })
        .Build();
    private readonly MarketplaceService _service;

    public MarketplaceServiceTests()
    {
        // Validation runs the real static dependency rule over this catalog. Saving records the
        // request and returns id 42.
        ILicensingService licensing = FakeLicensing.Create(new()
        {
            ["GetPackageCatalogAsync"] = _ => Task.FromResult(new PackageCatalogResponse(Catalog, [])),
            ["ValidatePackageAsync"] = args => Task.FromResult(LicensingService.ValidateSelection((IReadOnlyCollection<string>)args[0]!, Catalog)),
            ["SavePackageAsync"] = args => { _savedPackages.Add((SaveSalePackageRequest)args[0]!); return Task.FromResult(42L); },
        });
        _service = new MarketplaceService(_configuration, licensing, new StandInStripeBillingService(_configuration), new NoPriceTableDatabase(), new HostingEnvironment { ContentRootPath = Path.GetTempPath() });
    }

    [Fact]
    public async Task A_quote_adds_dependencies_and_the_free_foundation_and_prices_only_billable_modules()
    {
        // " leave " is trimmed and matched without regard to case.
        MarketplaceQuoteResponse quote = await _service.QuoteAsync(new MarketplaceQuoteRequest([" leave "]), default);

        Assert.Equal(["CORE", "MASTER_DATA", "ATTENDANCE", "LEAVE"], quote.ResolvedComponentKeys);
        Assert.Equal(["CORE", "MASTER_DATA", "ATTENDANCE"], quote.Lines.Where(line => line.IsRequired).Select(line => line.ComponentKey));
        // Only ATTENDANCE and LEAVE are billed: 2 × 1.25 = 2.50. CORE and MASTER_DATA are quoted
        // at 0.
        Assert.Equal(2, quote.BillableModuleCount);
        Assert.Equal(2.50m, quote.TotalMonthlyUsd);
        Assert.Equal(0m, quote.Lines.Single(line => line.ComponentKey == "MASTER_DATA").MonthlyPriceUsd);
        // An unknown module is refused, not silently dropped.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _service.QuoteAsync(new MarketplaceQuoteRequest(["GHOST"]), default));
    }

    [Fact]
    public async Task Module_checkout_saves_the_quoted_package_and_opens_an_unpaid_order()
    {
        CreateStripeCheckoutResponse checkout = await _service.CreateCheckoutAsync(
            new CreateMarketplaceCheckoutRequest(["FEES"], "Green School", "Ann", "ann@example.test", "123", "cloud"), default);

        SaveSalePackageRequest saved = Assert.Single(_savedPackages);
        // A null assignment id means a new package is saved.
        Assert.Null(saved.AssignmentId);
        // FEES has no dependencies, yet CORE and MASTER_DATA are still included in the saved
        // package.
        Assert.Equal(["CORE", "MASTER_DATA", "FEES"], saved.ComponentKeys);
        Assert.EndsWith("/modules?checkout=cancelled", checkout.CheckoutUrl);
        // A selection of only MASTER_DATA, with "Local" in place of "cloud", is refused before any
        // checkout opens.
        await Assert.ThrowsAsync<InvalidOperationException>(() => _service.CreateCheckoutAsync(
            new CreateMarketplaceCheckoutRequest(["MASTER_DATA"], "Green School", "Ann", "ann@example.test", "123", "Local"), default));
    }
}
